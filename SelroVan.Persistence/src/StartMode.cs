namespace SelroVan.Persistence
{
    /// <summary>
    /// Which of the three pipes to boot and run.
    /// </summary>
    public enum StartMode
    {
        /// <summary>
        /// Zero is the default for an unset field, so it means no pipe was chosen.
        /// </summary>
        None = 0,
        Server = 1,
        Client = 2,
        Host = 3,
    }
}
