namespace SelroVan.UI
{
    /// <summary>
    /// Per-session wiring for a client-side UI component.
    ///
    /// `BeginSession` rebinds what belongs to one session, such as a network message handler,
    /// and resets the component's session state.
    /// </summary>
    public interface IClientSession
    {
        void BeginSession();
    }
}
