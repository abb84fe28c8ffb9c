namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// What a ban is laid on. Saved with each ban as a number; None marks a word that names
    /// neither, and no ban is kept with it.
    /// </summary>
    public enum BanSubject
    {
        None = 0,
        /// <summary>One account, by name.</summary>
        Account = 1,
        /// <summary>An address, or a range of them by mask.</summary>
        Address = 2,
    }
}
