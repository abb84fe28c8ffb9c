namespace SelroVan.Rules
{
    /// <summary>How far one character sees this moment, and whether the room is dark to them.</summary>
    public struct Sightline
    {
        /// <summary>The sight radius, in world units.</summary>
        public float Radius;

        /// <summary>Whether the character stands in a dark room.</summary>
        public bool InDarkness;
    }
}
