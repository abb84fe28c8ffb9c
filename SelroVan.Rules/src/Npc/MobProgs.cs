using System;
using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Movement;

namespace SelroVan.Rules.Npc
{
/// <summary>
/// The mobile-program trigger lexicon - the <c>&gt;TYPE triggering phrase~</c> word of an area
/// file - and the facts about when a mobile's triggers are live.
/// </summary>
public static class MobTriggers
{
    /// <summary>The token after <c>&gt;</c> in a .are file.</summary>
    /// <remarks>
    /// The word is trimmed and upcased before it is looked up; an empty or unrecognised word
    /// returns <c>None</c>.
    /// </remarks>
    public static MobTrigger Parse(string word)
    {
        // Null, empty and whitespace-only words all read as no trigger, so a blank line in an area
        // file never raises an error here.
        if (string.IsNullOrWhiteSpace(word))
        {
            return MobTrigger.None;
        }

        // Case and surrounding spaces are ignored, so " grall " and "GRALL" both give GreetAll.
        switch (word.Trim().ToUpperInvariant())
        {
            case "ACT": return MobTrigger.Act;
            case "BRIBE":
                return MobTrigger.Bribe;
            case "DEATH":
                return MobTrigger.Death;
            case "ENTRY": return MobTrigger.Entry;
            case "FIGHT": return MobTrigger.Fight;
            case "GIVE": return MobTrigger.Give;
            case "GREET": return MobTrigger.Greet;
            // The area-file spellings are abbreviated (GRALL, HPCNT, EXALL, SURR); WordFor must
            // return these same spellings or a written trigger would not read back.
            case "GRALL": return MobTrigger.GreetAll;
            case "KILL": return MobTrigger.Kill;
            case "HPCNT": return MobTrigger.HitPointCount;
            case "RANDOM": return MobTrigger.Random;
            case "SPEECH":
                return MobTrigger.Speech;
            case "EXIT": return MobTrigger.Exit;
            case "EXALL": return MobTrigger.ExitAll;
            case "DELAY": return MobTrigger.Delay;
            case "SURR":
                return MobTrigger.Surrender;
            // An unknown word gives None rather than throwing, so a misspelt trigger is silently
            // dropped.
            default:
                return MobTrigger.None;
        }
    }

    /// <summary>The canonical <c>&gt;TYPE</c> spelling for a trigger - the one <see cref="Parse"/> accepts.</summary>
    public static string WordFor(MobTrigger trigger)
    {
        switch (trigger)
        {
            case MobTrigger.Act: return "ACT";
            case MobTrigger.Bribe: return "BRIBE";
            case MobTrigger.Death: return "DEATH";
            case MobTrigger.Entry: return "ENTRY";
            case MobTrigger.Fight: return "FIGHT";
            case MobTrigger.Give: return "GIVE";
            case MobTrigger.Greet: return "GREET";
            case MobTrigger.GreetAll: return "GRALL";
            case MobTrigger.Kill: return "KILL";
            case MobTrigger.HitPointCount: return "HPCNT";
            case MobTrigger.Random: return "RANDOM";
            case MobTrigger.Speech: return "SPEECH";
            case MobTrigger.Exit: return "EXIT";
            case MobTrigger.ExitAll: return "EXALL";
            case MobTrigger.Delay: return "DELAY";
            case MobTrigger.Surrender: return "SURR";
            // None and any unlisted value give an empty word, which Parse reads back as None.
            default: return "";
        }
    }

    /// <summary>Whether a mobile's speech triggers are live right now.</summary>
    /// <remarks>
    /// Only a living mobile standing in its default position hears the room.
    /// </remarks>
    public static bool HearsSpeech(Character mob)
    {
        // A mobile that is fighting, sleeping or sitting away from its default position ignores
        // speech, and so does a player character.
        return mob != null && mob.IsNpc && mob.IsAlive && mob.Position == mob.DefaultPosition;
    }

    /// <summary>
    /// A phrase's leading number is a percentage chance rather than an argument.
    /// </summary>
    public static bool PhraseIsPercent(MobTrigger trigger)
    {
        // These nine triggers read the phrase's leading number as a chance out of 100; the rest
        // (Act, Bribe, Give, Speech, Exit, ExitAll, HitPointCount) do not.
        return trigger == MobTrigger.Random || trigger == MobTrigger.Fight || trigger == MobTrigger.Delay
            || trigger == MobTrigger.Greet || trigger == MobTrigger.GreetAll || trigger == MobTrigger.Entry
            || trigger == MobTrigger.Kill || trigger == MobTrigger.Death || trigger == MobTrigger.Surrender;
    }
}

/// <summary>
/// Everything a program line may resolve, handed down as one value so line failures, waiting
/// fragments and variable expansion all read the same facts.
/// </summary>
public sealed class MobProgContext
{
    /// <summary>
    /// <c>$i</c>, <c>$I</c>, <c>$j</c>, <c>$k</c> and <c>$l</c> - the program's own mobile.
    /// </summary>
    public Character Mob;

    /// <summary><c>$n</c>, <c>$N</c>, <c>$e</c>, <c>$m</c> and <c>$s</c> - whoever caused the trigger.</summary>
    public Character Actor;

    /// <summary><c>$t</c>, <c>$T</c>, <c>$E</c>, <c>$M</c> and <c>$S</c>.</summary>
    public Character Victim;

    /// <summary><c>$r</c>, <c>$R</c>, <c>$J</c>, <c>$K</c> and <c>$L</c>.</summary>
    public Character Random;

    /// <summary><c>$q</c>, <c>$Q</c>, <c>$X</c>, <c>$Y</c> and <c>$Z</c>.</summary>
    public Character Target;

    /// <summary>The hour the program's phrases compare against.</summary>
    public int Hour;

    /// <summary>The <c>&gt;RANDOM~</c> and <c>&gt;HPCNT~</c> roll, already taken.</summary>
    public int RandomPercent;

    /// <summary>can_see(ch, who) - substitutes <c>someone</c> for a character the mob cannot see.</summary>
    public Func<Character, Character, bool> CanSee;

    /// <summary>The characters in the mobile's room.</summary>
    public IReadOnlyList<Character> Here;

    /// <summary>Every character anywhere.</summary>
    public IReadOnlyList<Character> World;

    /// <summary>The items lying in the mobile's room.</summary>
    public IReadOnlyList<Items.Item> Lying;

    /// <summary>Every object.</summary>
    public IReadOnlyList<Items.Item> Objects;

    /// <summary>The first triggering object.</summary>
    public Items.Item Object1;

    /// <summary>The second triggering object.</summary>
    public Items.Item Object2;

    /// <summary>
    /// The room a character occupies, supplied by the host.
    /// </summary>
    public Func<Character, int> RoomOf;

    /// <summary>A sentinel the binding may return for a character it cannot place.</summary>
    public const int Nowhere = int.MinValue;

    /// <summary>Whether <paramref name="who"/> is one the cipher may name outright.</summary>
    public bool Sees(Character who)
    {
        // With no CanSee binding every non-null character counts as seen; a null character is
        // never seen.
        return who != null && (CanSee == null || CanSee(Mob, who));
    }

    /// <summary>
    /// Whether both are placed and in one room - false when no room can be read.
    /// </summary>
    public bool SameRoom(Character a, Character b)
    {
        // Without a RoomOf binding two characters are never in one room.
        if (a == null || b == null || RoomOf == null)
        {
            return false;
        }

        var room = RoomOf(a);
        // Two characters that both map to Nowhere would compare equal, so Nowhere is excluded
        // before comparing.
        return room != Nowhere && room == RoomOf(b);
    }
}

/// <summary>
/// The mobile-program variable layer - every <c>$</c> cipher of a program line rewritten against
/// a <see cref="MobProgContext"/>.
/// </summary>
/// <remarks>
/// A character the mobile cannot see reads as <c>someone</c>; pronouns follow the character's sex.
/// A cipher that matches nothing is replaced by <see cref="BadCode"/>.
/// </remarks>
public static class MobProgVariables
{
    /// <summary><c>someone</c>.</summary>
    public const string Someone = "someone";

    /// <summary><c>someone's</c>.</summary>
    public const string Someones = "someone's";

    /// <summary>The text an unknown cipher is replaced by.</summary>
    public const string BadCode = " <@@@> ";

    /// <summary>
    /// Rewrite every <c>$</c> cipher in <paramref name="line"/> against <paramref name="context"/>.
    /// </summary>
    public static string Expand(string line, MobProgContext context)
    {
        // A null line comes back as an empty string; a line with no '$' is returned unchanged.
        if (string.IsNullOrEmpty(line) || line.IndexOf('$') < 0)
        {
            return line ?? "";
        }

        // The 16 extra characters give room for expansions longer than their two-character cipher.
        var result = new System.Text.StringBuilder(line.Length + 16);

        for (var index = 0; index < line.Length; index++)
        {
            // A '$' as the final character has no cipher letter after it and is copied as it is.
            if (line[index] != '$' || index == line.Length - 1)
            {
                result.Append(line[index]);
                continue;
            }

            // The pre-increment consumes the cipher letter, so the loop goes on after it; "$$"
            // gives a single "$".
            result.Append(CodeOf(line[++index], context));
        }

        return result.ToString();
    }

    private static string CodeOf(char code, MobProgContext context)
    {
        var mob = context?.Mob;

        switch (code)
        {
            case 'i':
                return FirstName(mob);
            case 'I':
                return Described(mob);
            case 'n':
                // Lower-case name ciphers give the capitalised first word of a seen character's
                // name; upper-case ones give the full name uncapitalised.
                return NameSeen(context, context?.Actor);
            case 'N':
                return DescribedSeen(context, context?.Actor);
            case 't':
                return NameSeen(context, context?.Victim);
            case 'T':
                return DescribedSeen(context, context?.Victim);
            case 'r':
                return NameSeen(context, context?.Random);
            case 'R':
                return DescribedSeen(context, context?.Random);
            case 'q':
                return NameSeen(context, context?.Target);
            case 'Q':
                return DescribedSeen(context, context?.Target);

            // The ciphers for the mobile itself (i, I, j, k, l) skip the sight check, because the
            // mobile always knows itself.
            case 'j':
                return Pronoun(HeShe, mob);
            case 'e':
                return PronounSeen(context, context?.Actor, HeShe);
            case 'E':
                return PronounSeen(context, context?.Victim, HeShe);
            case 'J':
                return PronounSeen(context, context?.Random, HeShe);
            case 'X':
                return PronounSeen(context, context?.Target, HeShe);

            case 'k':
                return Pronoun(HimHer, mob);
            case 'm':
                return PronounSeen(context, context?.Actor, HimHer);
            case 'M':
                return PronounSeen(context, context?.Victim, HimHer);
            case 'K':
                return PronounSeen(context, context?.Random, HimHer);
            case 'Y':
                return PronounSeen(context, context?.Target, HimHer);

            case 'l':
                return Pronoun(HisHer, mob);
            case 's':
                return PossessiveSeen(context, context?.Actor);
            case 'S':
                return PossessiveSeen(context, context?.Victim);
            case 'L':
                return PossessiveSeen(context, context?.Random);
            case 'Z':
                return PossessiveSeen(context, context?.Target);

            case '$':
                return "$";

            // An unknown letter becomes BadCode, which has a space on each side, so the bad spot
            // stands out in the output.
            default:
                return BadCode;
        }
    }

    private static string NameSeen(MobProgContext context, Character who)
    {
        return context == null || !context.Sees(who) ? Someone : Capitalise(FirstName(who));
    }

    private static string DescribedSeen(MobProgContext context, Character who)
    {
        return context == null || !context.Sees(who) ? Someone : Described(who);
    }

    private static string PronounSeen(MobProgContext context, Character who, string[] table)
    {
        return context == null || !context.Sees(who) ? Someone : Pronoun(table, who);
    }

    private static string PossessiveSeen(MobProgContext context, Character who)
    {
        // An unseen owner reads "someone's" so the sentence stays possessive.
        return context == null || !context.Sees(who) ? Someones : Pronoun(HisHer, who);
    }

    /// <summary>
    /// The first word of the character's name.
    /// </summary>
    private static string FirstName(Character who)
    {
        if (who == null || string.IsNullOrEmpty(who.Name))
        {
            return Someone;
        }

        // "Grey wolf" gives "Grey"; a name with no space is returned whole.
        var space = who.Name.IndexOf(' ');

        return space < 0 ? who.Name : who.Name.Substring(0, space);
    }

    private static string Described(Character who)
    {
        return who == null || string.IsNullOrEmpty(who.Name) ? Someone : who.Name;
    }

    private static string Pronoun(string[] table, Character who)
    {
        if (who == null)
        {
            return Someone;
        }

        // Sex indexes the pronoun tables as 0 = it, 1 = male, 2 = female; values out of range are
        // clamped to 0 or 2 rather than indexing past the table.
        var sex = (int)who.Sex;

        if (sex < 0)
        {
            sex = 0;
        }

        if (sex > 2)
        {
            sex = 2;
        }

        return table[sex];
    }

    private static string Capitalise(string word)
    {
        if (string.IsNullOrEmpty(word))
        {
            return word;
        }

        // Only the first character is upcased; the rest keep their case.
        return char.ToUpperInvariant(word[0]) + word.Substring(1);
    }

    private static readonly string[] HeShe = { "it", "he", "she" };
    private static readonly string[] HimHer = { "it", "him", "her" };
    private static readonly string[] HisHer = { "its", "his", "her" };
}

/// <summary>
/// Whether a mobile may step into a place - the destination room's no-mobile flag.
/// </summary>
public static class NpcBoundary
{
    /// <summary>Whether <paramref name="mover"/> may walk into the point (x, y); only mobiles are ever refused.</summary>
    public static bool MayEnter(Character mover, float x, float y)
    {
        // Players and a null mover are never refused by this check.
        if (mover == null || !mover.IsNpc)
        {
            return true;
        }

        return !IsNoMob(x, y);
    }

    public static bool IsNoMob(float x, float y)
    {
        int roomNumber;

        // A point outside every room is not treated as no-mobile, so mobiles may walk onto ground
        // that maps to no room.
        if (!WorldRooms.TryRoomAt(x, y, out roomNumber))
        {
            return false;
        }

        RoomData room;

        if (!WorldRooms.TryDescribe(roomNumber, out room) || room == null)
        {
            return false;
        }

        // The room flags are stored as a long, so the enum is widened before masking.
        return (room.RoomFlags & (long)RoomFlags.NoMob) != 0;
    }
}

/// <summary>
/// The hunting decision, kept apart from the host's rot and despawn timers, which stay as
/// independent facts on the character.
/// </summary>
public static class Pursuit
{
    public const float ChaseRadius = 8f;

    public const float HuntRadius = 21f;

    public static bool IsHunter(Character monster)
    {
        return monster != null && monster.IsNpc
            && (monster.ActFlags & ActFlags.Hunt) != 0;
    }

    /// <summary>Hunters and guards roam the wider radius; every other mobile the narrower one.</summary>
    public static float RadiusFor(Character monster)
    {
        // Guards get the hunter radius even without the Hunt flag.
        return (IsHunter(monster) || GuardDuty.IsGuard(monster)) ? HuntRadius : ChaseRadius;
    }

    /// <remarks>
    /// Radii are world units, measured as straight-line distance from home.
    /// </remarks>
    public static bool IsBeyondRadius(Character monster, float homeX, float homeY)
    {
        if (monster == null)
        {
            return false;
        }

        var radius = RadiusFor(monster);
        var dx = monster.X - homeX;
        var dy = monster.Y - homeY;

        // Squared distances are compared to avoid a square root; with the 8-unit radius, an offset
        // of (6, 6) gives 72, which is more than 64, so it is beyond.
        return dx * dx + dy * dy > radius * radius;
    }

    /// <summary>A mobile remembers the player who attacked it; an attacking mobile is never remembered.</summary>
    public static void Remember(Character victim, Character attacker)
    {
        // Only a mobile remembers, and only a player attacker; a mobile attacking a mobile leaves
        // Hunting unchanged.
        if (victim == null || !victim.IsNpc || attacker == null || attacker.IsNpc)
        {
            return;
        }

        if (victim == attacker)
        {
            return;
        }

        // A later attacker replaces the one remembered before.
        victim.Hunting = attacker;
    }

    /// <summary>Whether a hunter may pursue now - it has a living quarry, is alive, not fighting, and can move.</summary>
    public static bool MayHunt(Character monster)
    {
        if (monster == null || monster.Hunting == null)
        {
            return false;
        }

        // A mobile already in a fight does not hunt until the fight ends.
        if (monster.Fighting != null || !monster.IsAlive)
        {
            return false;
        }

        if (!monster.Hunting.IsAlive)
        {
            return false;
        }

        return MovementRules.CanMove(monster.Position);
    }

    /// <summary>Drops the hunted target.</summary>
    public static void Forget(Character monster)
    {
        if (monster != null)
        {
            monster.Hunting = null;
        }
    }
}

/// <summary>
/// A scavenging mobile picking up the most valuable item lying near it.
/// </summary>
public static class Scavenging
{
    public const float SearchRadius = 6f;

    /// <summary>The 1-in-64 chance to scavenge this round.</summary>
    public static bool RollsToScavenge(IRandomSource random)
    {
        // Six random bits give 0 to 63, and only 0 passes, so the chance is 1 in 64.
        return random != null && random.Bits(6) == 0;
    }

    /// <summary>Who may act on a dropped item - a living scavenger mobile, not fighting, able to move.</summary>
    public static bool MayScavenge(Character monster)
    {
        if (monster == null || !monster.IsNpc)
        {
            return false;
        }

        if ((monster.ActFlags & ActFlags.Scavenger) == 0)
        {
            return false;
        }

        if (monster.Fighting != null || !monster.IsAlive)
        {
            return false;
        }

        return MovementRules.CanMove(monster.Position);
    }

    /// <summary>The most expensive takeable entry in view order, ties lost.</summary>
    public static Items.Item Choose(IReadOnlyList<Items.GroundItem> lying)
    {
        if (lying == null)
        {
            return null;
        }

        Items.Item best = null;
        // Starting at 1 means an item must cost at least 2 to be chosen; items costing 0 or 1 are
        // never picked up.
        long bestValue = 1;

        foreach (var entry in lying)
        {
            var item = entry.Item;

            if (item?.Template == null || !item.Template.CanBeTaken)
            {
                continue;
            }

            // The strict comparison keeps the earliest of several equally priced items.
            if (item.Cost > bestValue)
            {
                best = item;
                bestValue = item.Cost;
            }
        }

        return best;
    }

    /// <summary>The room line for a mobile picking up an item.</summary>
    public static string Gets(Character monster, Items.Item item)
    {
        return $"{monster.Name} gets {item}.";
    }
}
}
