namespace SelroVan.Rules
{
    /// <summary>
    /// How a character goes about a fight; saved with the character as an int. The values are the
    /// slots of the client's strategy bar (flee, defend, engage, assault).
    /// </summary>
    public enum Strategy
    {
        /// <summary>Look for a way out.</summary>
        Flee = 0,

        /// <summary>Hold back and guard.</summary>
        Defend = 1,

        /// <summary>Meet the enemy head on: every character's strategy until it chooses another.</summary>
        Engage = 2,

        /// <summary>Press the attack.</summary>
        Assault = 3,
    }
}
