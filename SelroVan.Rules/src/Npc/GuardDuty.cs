using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.War;

namespace SelroVan.Rules.Npc;

/// <summary>What a standing guard makes of its room.</summary>
public struct GuardCall
{
    /// <summary>Null when nobody in the room is doing anything a guard answers for.</summary>
    public Character? Victim;

    /// <summary>The guard's cry.</summary>
    public string? Yell;

    /// <summary>True for a rally against an enemy of the guard's kingdom, false
    /// for a crime cry.</summary>
    public bool Rally;

    /// <summary>The post's word for the crime; null for a rally.</summary>
    public string? Crime;

    /// <summary>True when there is someone to go for.</summary>
    public bool Acted => Victim != null;
}

/// <summary>The guards: whom they cry against, whom they keep from leaving, and
/// who joins their hunt.</summary>
public static class GuardDuty
{
    /// <summary>One guard post.</summary>
    public sealed class Post
    {
        /// <summary>The special function name the area file wrote.</summary>
        public string Name;

        /// <summary>Whom the guard serves. None takes criminals of every coat.</summary>
        public Kingdom Kingdom;

        /// <summary>The format of the rally cry.
        /// {0} is the room's name, {1} the target's.</summary>
        public string RallyFormat;

        /// <summary>The format of the crime cry. {0} is the criminal's name, {1}
        /// the word for the crime.</summary>
        public string CrimeFormat;

        /// <summary>The post's word for a traitor.</summary>
        public string KillerWord;

        /// <summary>The post's word for a criminal.</summary>
        public string ThiefWord;
    }

    /// <summary>The posts by special function name, matched without regard to
    /// case.</summary>
    private static readonly Dictionary<string, Post> Posts = new Dictionary<string, Post>(StringComparer.OrdinalIgnoreCase)
    {
        { "spec_guard_tier", new Post
        {
            Name = "spec_guard_tier", Kingdom = Kingdom.Tier,
            RallyFormat = "WE ARE UNDER ATTACK!! Soldiers rally at {0} to kill {1}.",
            CrimeFormat = "{0} is a {1}!  GUARDS GUARDS!!",
            KillerWord = "TRAITOR", ThiefWord = "CRIMINAL"
        } },
        { "spec_guard_tier2", new Post
        {
            Name = "spec_guard_tier2", Kingdom = Kingdom.Tier,
            RallyFormat = "WE ARE UNDER ATTACK!! Soldiers rally at {0} to kill {1}.",
            CrimeFormat = "{0} is a {1}!  GUARDS GUARDS!!",
            KillerWord = "TRAITOR", ThiefWord = "CRIMINAL"
        } },
        { "spec_guard_kael", new Post
        {
            Name = "spec_guard_kael", Kingdom = Kingdom.Kael,
            RallyFormat = "DEFENDERS OF KAEL!! I have {1} cornered at {0}.",
            CrimeFormat = "{0} is a {1}!  ASSISTANCE IS NEEDED!!",
            KillerWord = "TRAITOR", ThiefWord = "CRIMINAL"
        } },
        { "spec_guard_evil", new Post
        {
            Name = "spec_guard_evil", Kingdom = Kingdom.Undermountain,
            RallyFormat = "INVASION ARGHH DIE!! {1} found, kill them at {0}.",
            CrimeFormat = "{0} is a {1}! I WILL DRINK YOUR BLOOD FOR DINNER!!",
            KillerWord = "TRAITOR", ThiefWord = "CRIMINAL"
        } },
        { "spec_guard", new Post
        {
            Name = "spec_guard", Kingdom = Kingdom.None,
            CrimeFormat = "{0} is a {1}!  PROTECT THE INNOCENT!!  BANZAI!!",
            KillerWord = "KILLER", ThiefWord = "THIEF"
        } },
        { "spec_executioner", new Post
        {
            Name = "spec_executioner", Kingdom = Kingdom.None,
            CrimeFormat = "{0} is a {1}!  PROTECT THE INNOCENT!  MORE BLOOOOD!!!",
            KillerWord = "KILLER", ThiefWord = "THIEF"
        } }
    };

    /// <summary>True when <paramref name="monster"/> is a guard at all, read from
    /// its <see cref="Character.SpecFun"/>.</summary>
    public static bool IsGuard(Character? monster)
    {
        return PostOf(monster) != null;
    }

    /// <summary>The post row of a guard, or null.</summary>
    public static Post? PostOf(Character? monster)
    {
        if (monster == null || !monster.IsNpc || string.IsNullOrEmpty(monster.SpecFun))
            return null;

        // Posts compares names without regard to case, so 'SPEC_GUARD' finds the same post.
        return Posts.TryGetValue(monster.SpecFun, out Post? post) ? post : null;
    }

    /// <summary>Whether two mobs keep the same post, compared by special function
    /// name.</summary>
    public static bool SamePost(Character? a, Character? b)
    {
        if (a == null || b == null || !a.IsNpc || !b.IsNpc
            || string.IsNullOrEmpty(a.SpecFun) || string.IsNullOrEmpty(b.SpecFun))
            return false;

        return string.Equals(a.SpecFun, b.SpecFun, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>What a standing guard makes of <paramref name="people"/>: nothing
    /// (<see cref="GuardCall.Acted"/> false), a room cry, or a crime cry.</summary>
    public static GuardCall Inspect(Character? guard, IReadOnlyList<Character>? people, string? roomName)
    {
        var result = new GuardCall();

        Post? post = PostOf(guard);
        if (post == null || people == null)
            return result;

        // A guard that is dead, asleep or already fighting says nothing.
        if (!guard!.IsAlive || guard.Position <= Position.Sleeping || guard.Fighting != null)
            return result;

        // The first person to qualify in list order is the one cried against; later ones wait for
        // a later pass.
        for (int i = 0; i < people.Count; i++)
        {
            Character? person = people[i];

            // Only living players are crimed or rallied against.
            if (person == null || person.IsNpc || !person.IsAlive)
                continue;

            // Traitor is tested before criminal, so someone who is both is named a traitor.
            if (Treachery.IsTraitor(person))
            {
                result.Victim = person;
                result.Crime = post.KillerWord;
                result.Yell = string.Format(post.CrimeFormat, person.Name!, post.KillerWord);
                return result;
            }

            if (Treachery.IsCriminal(person))
            {
                result.Victim = person;
                result.Crime = post.ThiefWord;
                result.Yell = string.Format(post.CrimeFormat, person.Name!, post.ThiefWord);
                return result;
            }

            // A kingdom's guard against a player of another kingdom, staff
            // excepted.
            if (post.Kingdom != Kingdom.None
                && person.Kingdom != Kingdom.None
                && person.Kingdom != post.Kingdom
                && !WhoList.IsStaff(person))
            {
                result.Victim = person;
                result.Rally = true;
                // An empty room name reads 'here'. The target is described with no viewer passed
                // in.
                result.Yell = string.Format(post.RallyFormat, string.IsNullOrEmpty(roomName) ? "here" : roomName, Identity.Describe(null, person).Text!);
                return result;
            }
        }

        return result;
    }

    /// <summary>A guard holding an exit shut.</summary>
    public struct GuardGate
    {
        /// <summary>Null when nothing holds the exit shut for this mover.</summary>
        public Character? Guard;

        /// <summary>The guard's line, $N standing for the guard.</summary>
        public string? Format;

        /// <summary>True when the exit is shut.</summary>
        public bool Barred => Guard != null;
    }

    /// <summary>The level up to which a guard bars the way. A mover above it
    /// comes and goes as they please.</summary>
    public const int BarredUpToLevel = 100;

    /// <summary>The Tier guard's line.</summary>
    public const string TierBar = "$N prevents you from escaping!!";

    /// <summary>The Kael guard's line.</summary>
    public const string KaelBar = "$N blocks your path!!";

    /// <summary>The Undermountain guard's line.</summary>
    public const string EvilBar = "$N blocks your path!! You cant get away!";

    /// <summary>What holds a mover in a room, if anything: a living no-flee guard
    /// of a kingdom other than the mover's.</summary>
    public static GuardGate BarredBy(Character? mover, IReadOnlyList<Character>? inRoom)
    {
        var result = new GuardGate();

        if (mover == null || mover.IsNpc || inRoom == null)
            return result;

        // Above level 100 no guard bars the way.
        if (mover.Level > BarredUpToLevel)
            return result;

        for (int i = 0; i < inRoom.Count; i++)
        {
            Character? occupant = inRoom[i];
            // Only guards flagged NoFlee bar exits; other guards in the room are ignored.
            if (occupant == null || !occupant.IsNpc || !occupant.IsAlive
                || (occupant.ActFlags & ActFlags.NoFlee) == 0)
                continue;

            Post? post = PostOf(occupant);
            // A movers of the guard's own kingdom passes, and so does every mover past a guard of
            // Kingdom None.
            if (post == null || post.Kingdom == Kingdom.None || mover.Kingdom == post.Kingdom)
                continue;

            // Any kingdom not Tier or Kael takes the Undermountain line.
            string format = post!.Kingdom == Kingdom.Tier ? TierBar
                : post.Kingdom == Kingdom.Kael ? KaelBar
                : EvilBar;

            result.Guard = occupant;
            result.Format = format;
            return result;
        }

        return result;
    }

    /// <summary>Sets every living guard of the same post hunting
    /// <paramref name="intruder"/>, the guard itself included; one that
    /// <paramref name="sameArea"/> turns down stays where it is. Returns how many
    /// were set.</summary>
    public static int Rally(Character? guard, Character? intruder, IReadOnlyList<Character>? everyone,
        Func<Character?, Character?, bool>? sameArea)
    {
        if (guard == null || intruder == null || everyone == null)
            return 0;

        int count = 0;

        for (int i = 0; i < everyone.Count; i++)
        {
            Character? other = everyone[i];

            // SamePost compares spec function names, so tier and tier2 guards never rally each
            // other.
            if (other == null || !other.IsNpc || !other.IsAlive || !SamePost(guard, other))
                continue;

            // The calling guard always joins; with no sameArea given, every guard of the post
            // joins, wherever it stands.
            if (!ReferenceEquals(other, guard) && sameArea != null && !sameArea(guard, other))
                continue;

            // An earlier hunt target is overwritten.
            other.Hunting = intruder;
            count++;
        }

        return count;
    }
}
