namespace SelroVan.Rules.Items;

using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;

/// <summary>The <c>dual</c> verb: wields a carried weapon in the off-hand, for a character who
/// knows <c>dual wield</c> (<see cref="Knows"/>). The placement itself goes through
/// <see cref="Equipment.CanWieldOffHand"/> and <see cref="Equipment.Wear"/>; the actor gets a
/// status line and the room an echo (<see cref="Wielded"/>/<see cref="WieldedToRoom"/>).</summary>
public static class DualWieldVerb
{
    /// <summary>The skill's own name.</summary>
    public const string SkillName = "dual wield";

    /// <summary>The refusal for a character who does not know the skill.</summary>
    public const string NotYourStyle = "Why not use a shield instead?";

    /// <summary>`dual` with no item named.</summary>
    public const string WhichWeapon = "Wear which weapon in your off-hand?";

    /// <summary>Nothing in the actor's inventory answers the name.</summary>
    public const string NotCarried = "You have no such thing in your inventory.";

    /// <summary>The item carries no wield wear bit — a piece of armour, or a trinket.</summary>
    public const string CannotWield = "You can't wield that!";

    /// <summary>The refusal when the off-hand is not free.</summary>
    public const string HandsFull = "You cannot use a secondary weapon while using a shield or holding an item";

    /// <summary>The refusal when the weapon is too heavy for the off-hand.</summary>
    public const string TooHeavy = "This weapon is too heavy to be used as a secondary weapon by you.";

    /// <summary>The wearer's own status line once the off-hand is held; <c>{0}</c> is the
    /// weapon.</summary>
    public const string Wielded = "You wield {0} in your off-hand.";

    /// <summary>The room's own echo at the same moment; <c>{0}</c> is the wielder, <c>{1}</c>
    /// the weapon.</summary>
    public const string WieldedToRoom = "{0} wields {1} in their off-hand.";

    /// <summary>The verb by name — <c>who</c>'s own off-hand wield of a weapon they carry, found
    /// by <paramref name="argument"/>.</summary>
    public static Result Dual(Character who, string argument)
    {
        // The same list is placed in the result and filled in place, so every early return carries
        // the lines added so far.
        var to = new List<string>();
        var result = new Result { ToActor = to };
        // A null actor gets an empty result: no lines, no room echo, not wielded.
        if (who == null) return result;

        // The skill is checked before the argument, so someone without it is refused even when
        // they name no weapon.
        if (!Knows(who)) { to.Add(NotYourStyle); return result; }
        if (string.IsNullOrWhiteSpace(argument)) { to.Add(WhichWeapon); return result; }

        // Only the actor's own inventory is searched by name; a weapon on the ground or already
        // worn is not found here.
        var weapon = ItemVerbs.Find(who, argument);
        if (weapon == null) { to.Add(NotCarried); return result; }
        return DualItem(who, weapon);
    }

    /// <summary>The verb with its item already resolved, put through
    /// <see cref="Equipment.Wear"/> into the secondary slot.</summary>
    public static Result DualItem(Character who, Item? weapon)
    {
        // This builds its own result, so a call through Dual returns this result and not the one
        // Dual made.
        var to = new List<string>();
        var result = new Result { ToActor = to };
        // Null input gives an empty result with no refusal line.
        if (who == null || weapon == null) return result;

        // The skill is checked again because this method can also be called directly with an item
        // already resolved.
        if (!Knows(who)) { to.Add(NotYourStyle); return result; }
        // A weapon with no template counts as unwieldable rather than failing on a null template.
        if (weapon.Template == null || (weapon.Template.WearFlags & WearFlags.Wield) == 0)
        { to.Add(CannotWield); return result; }

        // Name the off-hand refusals in this verb's own words before wearing.
        WearError check = Equipment.CanWieldOffHand(who, weapon.Template);
        // These two off-hand refusals get this verb's own wording; any other CanWieldOffHand
        // result falls through to Wear.
        if (check == WearError.OffHandNeedsBothHandsFree)
        { to.Add(HandsFull); return result; }
        if (check == WearError.TooHeavyForOffHand)
        { to.Add(TooHeavy); return result; }

        // Wear makes the final decision, and any refusal it gives is shown in Equipment's own
        // wording.
        WearError refused = Equipment.Wear(who, weapon, WearLocation.Secondary);
        if (refused != WearError.None)
        { to.Add(Equipment.Describe(refused)); return result; }

        // The weapon is put into the line by string.Format, so its text is whatever the item's
        // ToString returns.
        to.Add(string.Format(Wielded, weapon));
        // The room echo is set only on success, so it stays null for every refusal.
        result.ToRoom = string.Format(WieldedToRoom, who.Name, weapon);
        result.Wielded = true;
        return result;
    }

    /// <summary>Whether <c>who</c> knows this style at all: an NPC always, a player with any
    /// skill in <c>dual wield</c>.</summary>
    public static bool Knows(Character who)
    {
        // A null character counts as not knowing the skill.
        if (who == null) return false;
        // NPCs are never checked for the skill.
        if (who.IsNpc) return true;
        // Any skill value above zero is enough; the percentage does not matter here.
        return SkillLookup.Of(who, SkillName) > 0;
    }

    /// <summary>The outcome <see cref="Dual"/> reports.</summary>
    public struct Result
    {
        /// <summary>Whether the off-hand now holds the actor's weapon.</summary>
        public bool Wielded;

        /// <summary>Every line the wearer is owed, in order: the status line, or the
        /// refusal.</summary>
        public List<string> ToActor;

        /// <summary>The room's own echo of a <see cref="Wielded"/>; null for every
        /// refusal.</summary>
        public string? ToRoom;
    }
}
