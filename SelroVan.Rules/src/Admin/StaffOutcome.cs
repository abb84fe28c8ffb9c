namespace SelroVan.Rules.Admin
{
    /// <summary>What a staff verb came to (<see cref="StaffResult"/>).</summary>
    public enum StaffOutcome
    {
        /// <summary>Nothing was done; the lines say why.</summary>
        Refused = 0,
        /// <summary>Done in the rules; the caller only reports it.</summary>
        Done = 1,
        /// <summary>The caller must disconnect the target.</summary>
        Eject = 2,
        /// <summary>The caller must slay the target.</summary>
        Kill = 3,
    }
}
