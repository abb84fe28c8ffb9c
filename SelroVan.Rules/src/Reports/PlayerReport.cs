namespace SelroVan.Rules.Reports
{
    /// <summary>One filed report: what was said, by whom, where and when.</summary>
    public sealed class PlayerReport
    {
        /// <summary>The stored number; 0 until the store has kept it.</summary>
        public long Id;

        public ReportKind Kind;

        /// <summary>The filing character's name.</summary>
        public string Character = "";

        public string Account = "";
        public int Level;
        public string ClassName = "";
        public string RaceName = "";
        public Kingdom Kingdom;

        /// <summary>Where the character stood.</summary>
        public float X;
        public float Y;

        /// <summary>The build of the server it was filed on.</summary>
        public string Build = "";

        /// <summary>What the player wrote.</summary>
        public string Body = "";

        /// <summary>When, as round-trip text.</summary>
        public string Filed = "";
    }
}
