using System.Collections.Generic;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// What a staff verb came to: the lines for the operator, the character it acts on and,
    /// when that character is to be told something, the line for them.
    /// </summary>
    public struct StaffResult
    {
        public StaffOutcome Outcome;
        public List<string> Said;
        public Character Target;

        /// <summary>Null when the target is told nothing.</summary>
        public string ToldTarget;
    }
}
