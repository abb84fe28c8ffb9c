using System;
using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;
using SelroVan.Rules.World;

namespace SelroVan.Rules.Combat;

/// <summary>
/// The two divination spells — <c>locate object</c> and <c>farsight</c>.
/// </summary>
public static class DivinationSpells
{
    public const string LocateObject = "locate object";
    public const string Farsight = "farsight";

    /// <summary>
    /// <c>"Nothing like that in heaven or earth."</c> — printed when nothing was found.
    /// </summary>
    public const string NothingLikeThat = "Nothing like that in heaven or earth.";

    /// <summary><c>"%s is carried by %s"</c> — placed by a carrier.</summary>
    public const string CarriedBy = "{0} is carried by {1}";

    /// <summary><c>"%s is in %s"</c> — placed by a room.</summary>
    public const string IsIn = "{0} is in {1}";

    public const string Somewhere = "somewhere";

    /// <summary>
    /// The immortal branch's listing cap.
    /// </summary>
    public const int ImmortalMaxFound = 200;

    public const string SeeAllDirections = "You can momentarily see in all directions..";
    public const string WeatherHampers = "The weather is hampering your visions. Get indoors.";

    /// <summary>
    /// Locates matching items across the whole world.
    /// </summary>
    public static SkillEffectEntry LocateObjectEntry => new SkillEffectEntry
    {
        Name = LocateObject,

        Effect = attempt => Locate(attempt, Population.ItemsOrEmpty()),
    };

    /// <summary>
    /// Shows the visible players in the caster's area.
    /// </summary>
    public static SkillEffectEntry FarsightEntry => new SkillEffectEntry
    {
        Name = Farsight,

        Effect = attempt => See(attempt, Population.EveryoneOrEmpty()),
    };

    /// <summary>
    /// <c>locate_object</c>.
    /// </summary>
    public static SkillOutcome Locate(SkillAttempt attempt, IEnumerable<LocatedItem> world)
    {
        SkillOutcome outcome = SkillOutcomes.New();
        Character caster = attempt.User;
        if (caster == null || attempt.Random == null) return outcome;

        // The cast counts as a success whether or not anything is found.
        outcome.Succeeded = true;

        // A blank argument matches nothing, so it always ends in the nothing-found line.
        string name = (attempt.Argument ?? "").Trim();
        // A trust above 70 takes the immortal branch, with its higher cap and room numbers.
        bool immortal = Interpreter.TrustOf(caster) > Character.MortalMaxLevel;
        // Mortals list at most twice the cast level; a level 10 cast stops after 20 matches.
        int ceiling = immortal ? ImmortalMaxFound : 2 * attempt.Level;
        int matched = 0;

        foreach (LocatedItem found in world)
        {
            Item item = found.Item;
            if (item?.Template == null) continue;

            if (name.Length == 0) continue;
            if (!ItemVerbs.Matches(item, name)) continue;

            if ((item.EffectiveExtraFlags & ItemExtraFlags.NoLocate) != 0) continue;
            // Each match is shown only on a percent roll no higher than twice the level; from
            // level 50 every roll passes.
            if (attempt.Random.Percent() > 2 * attempt.Level) continue;

            // Items above the caster's level stay hidden.
            if (caster.Level < item.Template.Level) continue;

            string located;
            // A carrier the caster cannot see is not named; the item is placed by room instead.
            if (found.Carrier != null && Visibility.CanSee(caster, found.Carrier))
            {
                located = string.Format(CarriedBy, item.ShortDescription, Act.NameOf(caster, found.Carrier));
            }
            else
            {
                located = string.Format(IsIn, item.ShortDescription, Where(found, immortal));
            }

            outcome.Messages.Add(new AddressedMessage(caster, GameMessage.System(Capitalised(located))));

            // Only items actually listed count toward the cap and toward the nothing-found test.
            if (++matched >= ceiling) break;
        }

        if (matched == 0)
        {
            outcome.Messages.Add(new AddressedMessage(caster, GameMessage.System(NothingLikeThat)));
        }

        return outcome;
    }

    /// <summary>
    /// The name of the room an item lies in; immortals also see the room number.
    /// </summary>
    private static string Where(LocatedItem located, bool immortal)
    {
        // Any failed room lookup falls back to "somewhere" rather than an empty place name.
        if (WorldRooms.TryRoomAt(located.X, located.Y, out int vnum)
            && WorldRooms.TryDescribe(vnum, out RoomData room)
            && room != null)
        {
            string where = (room.Name ?? "").Trim();

            if (!immortal) return where;
            return string.Format("{0} [Room {1}]", where, vnum);
        }

        return Somewhere;
    }

    /// <summary>
    /// Lists the players the caster can see in the same area, unless it is raining.
    /// </summary>
    public static SkillOutcome See(SkillAttempt attempt, IReadOnlyList<Character> everyone)
    {
        SkillOutcome outcome = SkillOutcomes.New();
        Character caster = attempt.User;
        if (caster == null) return outcome;

        // Farsight always counts as a success, even when the rain blocks the vision.
        outcome.Succeeded = true;

        outcome.Messages
               .Add(new AddressedMessage(caster, GameMessage.System(SeeAllDirections)));

        // The opening line is sent before the weather check, so a rained-out cast still shows both
        // lines.
        if (Weather.IsRaining)
        {
            outcome.Messages
                   .Add(new AddressedMessage(caster, GameMessage.System(WeatherHampers)));
            return outcome;
        }

        string area = WhereVerb.AreaOf(caster);
        foreach (Character observed in everyone)
        {
            if (observed == null || observed.IsNpc) continue;
            // Areas are compared as strings, so two characters count as together only when their
            // area names are equal.
            if (WhereVerb.AreaOf(observed) != area) continue;
            if (!Visibility.CanSee(caster, observed)) continue;

            // Enemies are named as the caster perceives them; others by their plain name.
            string name = Hostility.AreEnemies(caster, observed) ? Act.NameOf(caster, observed) : observed.Name;

            outcome.Messages
                   .Add(new AddressedMessage(caster,
                       GameMessage.System(WhereVerb.Line(name, WhereVerb.RoomNameOf(observed)))));
        }

        return outcome;
    }

    /// <summary>
    /// Upper-cases the first letter of an already-composed line.
    /// </summary>
    private static string Capitalised(string text)
    {
        return text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
    }
}
