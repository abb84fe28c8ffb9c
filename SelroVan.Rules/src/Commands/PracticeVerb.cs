using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;
using System.Collections.Generic;
using System.Text;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>practice</c>, after stock <c>do_practice</c>. With no argument it lists the known spells
/// and skills; otherwise it runs the gates in order - awake, a master present, sessions left,
/// a skill the class may practice, the low master's level ceiling, already learned. Practice
/// sessions are not kept, so the count is always zero.
/// </summary>
public static class PracticeVerb
{
    public const string SpellsHeader = " {WSpells:{x";
    public const string SkillsHeader = " {WSkills:{x";
    public const string SessionsLeft = "You have {0} practice sessions left.";
    public const string InYourDreams = "In your dreams, or what?";
    public const string NoMasterHere = "You can't do that here. Find your guildmaster.";
    public const string NoSessions = "You have no practice sessions left.";
    public const string CannotPractice = "You can't practice that.";
    public const string TooHighHere = "You can't learn that here its to high level. You must find another master to teach you.";
    public const string AlreadyLearned = "You are already learned at {0}.";

    /// <summary>
    /// The practice sessions a character has. They are not kept, so every reader gets zero.
    /// </summary>
    public static int Sessions(Character who) => 0;

    /// <param name="nearby">Characters playable by the request: the actor's room and its occupants.</param>
    public static List<string> Practice(
        Character actor, string argument, IEnumerable<Character> nearby)
    {
        var lines = new List<string>();
        if (actor == null || actor.IsNpc)
            return lines;

        var topic = (argument ?? "").Trim();
        // A bare "practice" lists regardless of position or master, and ends with the sessions
        // line.
        if (topic.Length == 0)
        {
            lines.Add(SpellsHeader);
            lines.AddRange(Columns(actor, spells: true));
            lines.Add("");
            lines.Add(SkillsHeader);
            lines.AddRange(Columns(actor, spells: false));
            lines.Add(string.Format(SessionsLeft, Sessions(actor)));
            return lines;
        }

        // sleeping or worse refuses
        if ((int)actor.Position <= (int)Position.Sleeping)
        {
            lines.Add(InYourDreams);
            return lines;
        }

        // The first matching NPC in nearby order wins, so whether the master counts as low depends
        // on which master comes first.
        var master = MasterFor(actor, nearby, out var lowMaster);
        if (master == null)
        {
            lines.Add(NoMasterHere);
            return lines;
        }

        if (Sessions(actor) <= 0)
        {
            lines.Add(NoSessions);
            return lines;
        }

        var skill = SkillNames.Resolve(topic);
        // Every condition here gets the same reply: unknown name, not a class skill, level not
        // reached, not known, or a class rating of zero.
        if (skill == null || !ClassSkillLevels.TryGetLevel(actor.ClassName, skill, out var levelEarned)
            || actor.Level < levelEarned
            || !actor.Skills.Knows(skill)
            || SkillRatingTable.For(actor.ClassName, skill) == 0)
        {
            lines.Add(CannotPractice);
            return lines;
        }

        // Low masters teach only up to level 12 for warriors and barbarians and level 20 for the
        // rest: a skill earned at 15 is refused by a warrior's low master.
        if (lowMaster && levelEarned > LowMasterCeiling(actor.ClassName))
        {
            lines.Add(TooHighHere);
            return lines;
        }

        // 75 percent counts as fully learned at a master.
        if (actor.Skills.Get(skill) >= 75)
        {
            lines.Add(string.Format(AlreadyLearned, skill));
            return lines;
        }

        return lines;
    }

    /// <summary>
    /// The <c>practice</c> skill listing: names left-justified 18 (stock's <c>%-18s</c>), three
    /// per row, and a skill shows only once it is known and the class has earned its slot.
    /// Which names are spells is decided by <see cref="SkillListing.IsSpell"/>.
    /// </summary>
    public static List<string> Columns(Character actor, bool spells)
    {
        var lines = new List<string>();
        // Sorted by ordinal comparison so the listing order is stable and does not depend on how
        // the skill map is ordered.
        var known = new List<string>(actor.Skills.All.Keys);
        known.Sort(System.StringComparer.Ordinal);
        var colour = spells ? "{r" : "{g";
        var row = new StringBuilder();
        var shown = 0;
        foreach (var skill in known)
        {
            if (SkillListing.IsSpell(skill) != spells)
                continue;
            var mark = actor.Skills.Get(skill);
            // A skill at 0 percent, or one the class has not yet reached the level for, is left
            // out even when it is in the map.
            if (mark < 1 || !ClassSkillLevels.TryGetLevel(actor.ClassName, skill, out var levelEarned) || actor.Level < levelEarned)
                continue;
            // Each cell is colour, an 18-wide name, a reset, then a 3-wide percent: "shield block"
            // at 5 shows as "  5%".
            row.Append(colour).Append($"{skill,-18}").Append("{x ").Append($"{mark,3}").Append("%  ");
            if (++shown % 3 == 0)
            {
                lines.Add(row.ToString());
                row.Clear();
            }
        }
        if (row.Length > 0)
            lines.Add(row.ToString());
        return lines;
    }

    /// <summary>
    /// The guild's master in the room: an NPC carrying the class's practice flag, or one whose
    /// special is the class's low or high guild script (<c>spec_guild&lt;Class&gt;Low</c> /
    /// <c>spec_guild&lt;Class&gt;High</c>). A low master marks <paramref name="lowMaster"/>.
    /// </summary>
    public static Character MasterFor(Character actor, IEnumerable<Character> nearby, out bool lowMaster)
    {
        lowMaster = false;

        // Lower-cased so FlagFor matches its lowercase cases and the special name gets exactly one
        // capital: "Mage" gives "spec_guildMageLow".
        var className = (actor.ClassName ?? "").ToLowerInvariant();
        // An unknown class gets ActFlags.None, so the flag test never matches and only a guild
        // special can qualify.
        var flag = FlagFor(className);
        var lowSpec = "spec_guild" + Capitalised(className) + "Low";
        var highSpec = "spec_guild" + Capitalised(className) + "High";
        foreach (var mob in nearby)
        {
            if (mob == null || !mob.IsNpc)
                continue;
            // A flagged master returns as high, even when its special is the low guild script.
            if ((mob.ActFlags & flag) != 0)
                return mob;
            var spec = mob.SpecFun ?? "";
            if (spec.Length == 0)
                continue;
            if (string.Equals(spec, lowSpec, System.StringComparison.OrdinalIgnoreCase))
            {
                lowMaster = true;
                return mob;
            }
            if (string.Equals(spec, highSpec, System.StringComparison.OrdinalIgnoreCase))
                return mob;
        }
        return null;
    }

    /// <summary>
    /// The act flag that marks a practice master for the class.
    /// </summary>
    public static ActFlags FlagFor(string className)
    {
        switch (className)
        {
            case "warrior":
            case "barbarian":                return ActFlags.PracWarBar;
            case "knight":
            case "ranger":                   return ActFlags.PracKniRan;
            case "warlock":
            case "mage":
            case "illusionist":              return ActFlags.PracMagIllWrl;
            case "cleric":
            case "druid":                    return ActFlags.PracCleDru;
            case "necromancer":              return ActFlags.PracNec;
            case "bard":
            case "assassin":                 return ActFlags.PracAssBar;
            default:                         return ActFlags.None;
        }
    }

    /// <summary>Stock's <c>IS_CLASS(ch, CLASS_WARRIOR) || IS_CLASS(ch, CLASS_BARBARIAN)</c>.</summary>
    public static int LowMasterCeiling(string className) =>
        className == "warrior" || className == "barbarian" ? 12 : 20;

    private static string Capitalised(string word) =>
        word.Length == 0 ? word : char.ToUpperInvariant(word[0]) + word.Substring(1);
}
