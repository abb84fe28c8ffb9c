namespace SelroVan.Rules
{
    /// <summary>One character's line of the who listing.</summary>
    public sealed class WhoEntry
    {
        public string Name;

        /// <summary>The character's title; empty for none.</summary>
        public string Title;

        public Kingdom Kingdom;

        public int Level;

        /// <summary>Whether the character is staff.</summary>
        public bool IsStaff;

        /// <summary>The class's short who name; empty for an unknown class.</summary>
        public string ClassLabel;

        /// <summary>The race's short who name, or the staff label in its place.</summary>
        public string RaceLabel;
    }
}
