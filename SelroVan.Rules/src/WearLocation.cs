namespace SelroVan.Rules
{
    /// <summary>
    /// The twenty places an item can be worn, numbered as the equipment list prints them
    /// (<c>ItemListing</c>'s where-names), so a slot number indexes that table; an item worn
    /// nowhere is <see cref="None"/>.
    /// </summary>
    public enum WearLocation
    {
        None = -1,
        Light = 0,
        FingerLeft = 1,
        FingerRight = 2,
        /// <summary>The first of the two neck slots.</summary>
        Neck1 = 3,
        /// <summary>The second of the two neck slots.</summary>
        Neck2 = 4,
        /// <summary>The torso.</summary>
        Body = 5,
        Head = 6,
        Legs = 7,
        Feet = 8,
        Hands = 9,
        Arms = 10,
        Shield = 11,
        /// <summary>About the body: cloaks and the like.</summary>
        About = 12,
        Waist = 13,
        WristLeft = 14,
        WristRight = 15,
        /// <summary>The main-hand weapon.</summary>
        Wield = 16,
        Hold = 17,
        /// <summary>Floating nearby.</summary>
        Float = 18,
        /// <summary>The off-hand weapon of a dual wielder.</summary>
        Secondary = 19,
    }
}
