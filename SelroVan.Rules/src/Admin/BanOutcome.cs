namespace SelroVan.Rules.Admin
{
    /// <summary>What a ban or allow came to (<see cref="BanResult"/>).</summary>
    public enum BanOutcome
    {
        /// <summary>Nothing changed; the lines say why.</summary>
        Refused = 0,
        /// <summary>The bans in force were listed.</summary>
        Listed = 1,
        /// <summary>A ban was set; the caller puts it into force.</summary>
        Set = 2,
        /// <summary>A ban was lifted; the caller takes it out of force.</summary>
        Lifted = 3,
    }
}
