namespace SelroVan.Rules.Items
{
    /// <summary>
    /// Why an item cannot be worn, wielded or held; <see cref="None"/> means it can (and, from
    /// <c>Equipment.Wear</c>, that it now is). <c>Equipment.Describe</c> words each one.
    /// </summary>
    public enum WearError
    {
        None = 0,
        /// <summary>The wearer is not carrying it.</summary>
        NotHeld = 1,
        CannotBeWornThere = 2,
        LevelTooHigh = 3,
        /// <summary>Made for another class group.</summary>
        WrongClass = 4,
        WrongKingdom = 5,
        TooHeavyToWield = 6,
        /// <summary>A two-handed weapon with a shield worn.</summary>
        NeedsTwoHands = 7,
        /// <summary>A shield while dual wielding.</summary>
        ShieldWithTwoWeapons = 8,
        SlotOccupied = 9,
        /// <summary>A second weapon while a shield is worn or something held.</summary>
        OffHandNeedsBothHandsFree = 10,
        TooHeavyForOffHand = 11,
    }
}
