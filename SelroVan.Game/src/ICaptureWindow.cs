namespace SelroVan.Game
{
    /// <summary>A window that can be opened for a capture, under a name.</summary>
    public interface ICaptureWindow
    {
        /// <summary>
        /// The name a capture asks for to pick this window.
        /// </summary>
        string CaptureName { get; }

        void OpenForCapture();
    }
}
