using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands;

/// <summary>
/// The TRAIN command: spending the training sessions a character has banked to
/// raise a stat or harden the pools.
/// </summary>
/// <remarks>
/// TRAIN spends a training session, in the company of a trainer, on a stat or
/// on the pools. A session buys one point of stat or ten of hit points or mana;
/// a stat only up to the trainable ceiling its race and class set.
/// </remarks>
public static class TrainVerb
{
    /// <summary>
    /// One training session buys one point, whatever it is spent on.
    /// </summary>
    public const int Cost = 1;

    /// <summary>What a training session adds to hit points or to mana.</summary>
    public const int PoolGain = 10;

    public const string NotHere = "You can't do that here.";
    public const string NoSessions = "You don't have enough training sessions.";
    public const string Sessions = "You have {0} training sessions.";
    public const string AlreadyMaximum = "Your {0} is already at maximum.";
    public const string Increases = "Your {0} increases!";
    public const string DurabilityUp = "Your durability increases!";
    public const string PowerUp = "Your power increases!";
    public const string CanTrain = "You can train:{0}.";
    public const string NothingLeft = "You have nothing left to train.";

    /// <summary>The word TRAIN recognises for each <see cref="TrainTarget"/>.</summary>
    public static string WordFor(TrainTarget target) => target switch
    {
        TrainTarget.Strength => "str",
        TrainTarget.Intelligence => "int",
        TrainTarget.Wisdom => "wis",
        TrainTarget.Dexterity => "dex",
        TrainTarget.Constitution => "con",
        TrainTarget.Health => "hp",
        TrainTarget.Mana => "mana",
        _ => "",
    };

    /// <summary>The noun a TRAIN reply names a target by.</summary>
    public static string NameFor(TrainTarget target) => target switch
    {
        TrainTarget.Strength => "strength",
        TrainTarget.Intelligence => "intelligence",
        TrainTarget.Wisdom => "wisdom",
        TrainTarget.Dexterity => "dexterity",
        TrainTarget.Constitution => "constitution",
        TrainTarget.Health => "hit points",
        TrainTarget.Mana => "mana",
        _ => "",
    };

    /// <summary>The stat a stat training point buys, or <c>null</c> for the pools.</summary>
    public static Stat? StatFor(TrainTarget target) => target switch
    {
        TrainTarget.Strength => Stat.Strength,
        TrainTarget.Intelligence => Stat.Intelligence,
        TrainTarget.Wisdom => Stat.Wisdom,
        TrainTarget.Dexterity => Stat.Dexterity,
        TrainTarget.Constitution => Stat.Constitution,
        _ => null,
    };

    /// <summary>
    /// The target a player named, resting on whole words only, compared without regard to case.
    /// </summary>
    public static TrainTarget Parse(string? word)
    {
        if (string.IsNullOrWhiteSpace(word)) return TrainTarget.None;
        // Surrounding spaces are dropped, so " dex " still matches.
        word = word!.Trim();

        // Targets whose WordFor is empty can never match, because a blank word is rejected above.
        foreach (TrainTarget target in System.Enum.GetValues(typeof(TrainTarget)))
            if (target != TrainTarget.None
                && System.String.Equals(WordFor(target), word, System.StringComparison.OrdinalIgnoreCase))
                return target;
        return TrainTarget.None;
    }

    /// <summary>Whether a TRAIN NPC stands with the player.</summary>
    public static bool TrainerNear(IEnumerable<Character>? nearby)
    {
        if (nearby == null) return false;
        foreach (var npc in nearby)
            if (npc != null && npc.IsNpc && (npc.ActFlags & ActFlags.Train) != 0) return true;
        return false;
    }

    /// <summary>Whether a target already reads at its own maximum.</summary>
    public static bool AtMaximum(Character c, TrainTarget target)
    {
        var stat = StatFor(target);
        // Hit points and mana have no ceiling here, so they are never at maximum.
        if (stat == null) return false;
        return c.BaseStat(stat.Value) >= Progression.StatCaps.Trainable(
            c.RaceName, c.ClassName, stat.Value, c.IsNpc, c.Level);
    }

    /// <summary>Every target still open to the character, in the order TRAIN lists them.</summary>
    public static List<TrainTarget> Available(Character? c)
    {
        var list = new List<TrainTarget>();
        if (c == null) return list;

        // The five stats are listed in this fixed order, then the pools.
        foreach (var target in new[] { TrainTarget.Strength, TrainTarget.Intelligence, TrainTarget.Wisdom,
                                       TrainTarget.Dexterity, TrainTarget.Constitution })
            if (!AtMaximum(c, target)) list.Add(target);
        // The pools are always open, so the list is never empty.
        list.Add(TrainTarget.Health);
        list.Add(TrainTarget.Mana);
        return list;
    }

    /// <summary>Whether a TRAIN would be accepted, before any of its effects run.</summary>
    public static TrainRefusal CanTrainNow(Character? c, TrainTarget target, IEnumerable<Character>? nearby)
    {
        // NPCs are refused the same way as a missing trainer.
        if (c == null || c.IsNpc) return TrainRefusal.NotHere;
        if (!TrainerNear(nearby)) return TrainRefusal.NotHere;
        if (target == TrainTarget.None) return TrainRefusal.NothingChosen;
        if (AtMaximum(c, target)) return TrainRefusal.AlreadyMaximum;
        if (c.Trains < Cost) return TrainRefusal.NoSessions;
        return TrainRefusal.None;
    }

    // ------------------------------------------------------------------
    // The command
    // ------------------------------------------------------------------

    /// <summary>
    /// TRAIN, or TRAIN a target.
    /// </summary>
    /// <remarks>
    /// With an argument it spends one training session on the named target. Bare,
    /// it names the sessions the character has and the targets still open.
    /// </remarks>
    public static List<string> Train(Character? c, string? argument, IEnumerable<Character>? nearby)
    {
        var lines = new List<string>();
        // NPCs get no reply at all, not even the NotHere line.
        if (c == null || c.IsNpc) return lines;

        if (!TrainerNear(nearby))
        {
            lines.Add(NotHere);
            return lines;
        }

        // A bare TRAIN adds the session count and then, since Parse gives None, goes on to the
        // list of open targets.
        if (string.IsNullOrWhiteSpace(argument))
        {
            lines.Add(string.Format(Sessions, c.Trains));
        }

        var target = Parse(argument);
        if (target == TrainTarget.None)
        {
            lines.Add(Describe(c));
            return lines;
        }

        // Checks run in the same order as CanTrainNow, so the reply matches the refusal that
        // method reports.
        if (AtMaximum(c, target))
        {
            lines.Add(string.Format(AlreadyMaximum, NameFor(target)));
            return lines;
        }

        if (c.Trains < Cost)
        {
            lines.Add(NoSessions);
            return lines;
        }

        // The session is spent before the gain is applied, and Cost is checked above so Trains
        // cannot go below zero.
        c.Trains -= Cost;
        var stat = StatFor(target);
        if (stat != null)
        {
            // One point per session, which AtMaximum has already held under the trainable ceiling.
            c.SetBaseStat(stat.Value, c.BaseStat(stat.Value) + 1);
            lines.Add(string.Format(Increases, NameFor(target)));
        }
        else if (target == TrainTarget.Health)
        {
            // Permanent, maximum and current pools all rise together, so the character gains the
            // ten points at once rather than having to recover them.
            c.PermHit += PoolGain;
            c.MaxHealth += PoolGain;
            c.Health += PoolGain;
            lines.Add(DurabilityUp);
        }
        else
        {
            c.PermMana += PoolGain;
            c.MaxMana += PoolGain;
            c.Mana += PoolGain;
            lines.Add(PowerUp);
        }
        return lines;
    }

    private static string Describe(Character c)
    {
        var open = Available(c);
        if (open.Count == 0) return NothingLeft;

        var words = new List<string>();
        // Each word carries its own leading space, giving e.g. "You can train: str dex hp mana."
        foreach (var target in open) words.Add(" " + WordFor(target));
        return string.Format(CanTrain, string.Concat(words));
    }
}
