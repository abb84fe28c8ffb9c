/*
 * Handles private tells. Parse splits the command text, Tell and Reply apply their own speaker and
 * target checks, and both hand over to Deliver, which applies the target's flags, builds the lines
 * and sets the target's reply link. Every answer travels in a TellResult whose ToSpeaker and
 * ToTarget strings the caller sends, and Refuse leaves only a speaker line. Deaf, Quiet and Afk
 * flip the character's comm flags and return the matching notice.
 */
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Social;

namespace SelroVan.Rules.Commands;

public static class TellVerb
{
    public const string ChannelsRevoked = "Your channel priviliges have been revoked.";

    public const string DidNotGetThrough = "Your message didn't get through.";

    public const string QuietFirst = "You must turn off quiet mode first.";

    public const string TellWhomWhat = "Tell whom what?";

    public const string NotHere = "They aren't here.";

    public const string NotReceiving = "$E is not receiving tells.";

    public const string AfkMonster = "$E is AFK, and not receiving tells.";

    public const string AfkPlayer = "$E is AFK, but your tell will go through when $E returns.";

    public const string DeafOn = "From now on, you won't hear tells.";

    public const string DeafOff = "You can now hear tells again.";

    public const string QuietOn = "From now on, you will only hear says and emotes.";

    public const string QuietOff = "Quiet mode removed.";

    public const string AfkOn = "You are now in [AFK] mode.";

    public const string AfkOff = "[AFK] mode removed.";

    /// <summary>
    /// Splits at the first space after trimming: "bob hello there" gives name "bob" and words
    /// "hello there". A single word, or a name followed only by spaces, leaves both null.
    /// </summary>
    public static void Parse(string? argument, out string? name, out string? words)
    {
        name = null;

        words = null;

        string text = (argument ?? "").Trim();

        int space = text.IndexOf(' ');

        if (space <= 0)
        {
            return;
        }

        string rest = text.Substring(space + 1).Trim();

        if (rest.Length == 0)
        {
            return;
        }

        name = text.Substring(0, space);

        words = rest;
    }

    public static TellResult Tell(Character speaker, Character? target, string? words, bool targetIsNear)
    {
        var result = new TellResult { Target = target };

        if (speaker == null)
        {
            return result;
        }

        if (speaker.Comm.HasFlag(CommFlags.NoChannels))
        {
            return Refuse(ref result, ChannelsRevoked);
        }

        if (speaker.Comm.HasFlag(CommFlags.Deaf) || speaker.Comm.HasFlag(CommFlags.NoTell))
        {
            return Refuse(ref result, DidNotGetThrough);
        }

        if (speaker.Comm.HasFlag(CommFlags.Quiet))
        {
            return Refuse(ref result, QuietFirst);
        }

        if (string.IsNullOrWhiteSpace(words))
        {
            return Refuse(ref result, TellWhomWhat);
        }

        // NPC targets need the caller's nearness flag, while players are only subject to the
        // kingdom check below.
        if (target == null || (target.IsNpc && !targetIsNear))
        {
            return Refuse(ref result, NotHere);
        }

        // A player in another kingdom answers as absent unless either side is staff.
        if (!target.IsNpc && target.Kingdom != speaker.Kingdom && !WhoList.IsStaff(target) && !WhoList.IsStaff(speaker))
        {
            return Refuse(ref result, NotHere);
        }

        bool speakerImmortal = WhoList.IsStaff(speaker);

        // Tell passes the speaker's staff status for both flags, so only a staff speaker gets past
        // a quiet or deaf target; Reply also counts a staff target.
        return Deliver(ref result, speaker, target, words!, speakerImmortal, speakerImmortal);
    }

    public static TellResult Reply(Character speaker, string? words)
    {
        var result = new TellResult();

        if (speaker == null)
        {
            return result;
        }

        if (speaker.Comm.HasFlag(CommFlags.NoChannels))
        {
            return Refuse(ref result, ChannelsRevoked);
        }

        // Reply checks only NoChannels and NoTell on the speaker, so being Deaf or Quiet does not
        // stop it.
        if (speaker.Comm.HasFlag(CommFlags.NoTell))
        {
            return Refuse(ref result, DidNotGetThrough);
        }

        // This is the last character whose tell to the speaker was delivered, since Deliver sets
        // it at its end.
        Character? target = speaker.Reply;

        result.Target = target;

        if (target == null)
        {
            return Refuse(ref result, NotHere);
        }

        if (string.IsNullOrWhiteSpace(words))
        {
            return Refuse(ref result, TellWhomWhat);
        }

        return Deliver(ref result, speaker, target, words!, WhoList.IsStaff(speaker), WhoList.IsStaff(speaker) || WhoList.IsStaff(target));
    }

    private static TellResult Deliver(ref TellResult result, Character speaker, Character target, string words, bool speakerImmortal, bool eitherImmortal)
    {
        if ((target.Comm.HasFlag(CommFlags.Quiet) || target.Comm.HasFlag(CommFlags.Deaf)) && !eitherImmortal)
        {
            string busy = Act.Render(NotReceiving, speaker, target, speaker);

            return Refuse(ref result, busy);
        }

        string? awayLine = null;

        // An AFK NPC refuses the tell; an AFK player still gets it, and the speaker sees the away
        // notice above their echo.
        if (target.Comm.HasFlag(CommFlags.Afk))
        {
            if (target.IsNpc)
            {
                return Refuse(ref result, Act.Render(AfkMonster, speaker, target, speaker));
            }

            awayLine = Act.Render(AfkPlayer, speaker, target, speaker);
        }

        string echo = "You tell " + Act.NameOf(speaker, target) + " '" + words + "'";

        // The target sees the speaker named as the target would see them, with the first letter
        // capitalised.
        string lineForTarget = Capitalise(Act.NameOf(target, speaker) + " tells you '" + words + "'");

        result.ToSpeaker = awayLine != null ? awayLine + "\n" + echo : echo;

        result.ToTarget = lineForTarget;

        // Ignored tells keep only the speaker's line and are flagged Silenced. The target's reply link is left
        // alone so they cannot reply to the ignored speaker.
        if (Ignoring.Ignores(target, speaker))
        {
            result.Silenced = true;

            result.ToTarget = null;

            return result;
        }

        // Setting this lets the target's next reply come back to the speaker.
        target.Reply = speaker;

        return result;
    }

    private static TellResult Refuse(ref TellResult result, string why)
    {
        result.ToSpeaker = why;

        result.ToTarget = null;

        return result;
    }

    private static string Capitalise(string line)
    {
        if (!string.IsNullOrEmpty(line))
        {
            return char.ToUpperInvariant(line[0]) + line.Substring(1);
        }

        return line;
    }

    public static string? Deaf(Character? who)
    {
        return Toggle(who, CommFlags.Deaf, DeafOn, DeafOff);
    }

    public static string? Quiet(Character? who)
    {
        return Toggle(who, CommFlags.Quiet, QuietOn, QuietOff);
    }

    public static string? Afk(Character? who)
    {
        return Toggle(who, CommFlags.Afk, AfkOn, AfkOff);
    }

    /// <summary>
    /// Flips one comm flag and returns the message for its new state, or null for a null character.
    /// </summary>
    private static string? Toggle(Character? who, CommFlags flag, string on, string off)
    {
        if (who == null)
        {
            return null;
        }

        if (who.Comm.HasFlag(flag))
        {
            who.Comm &= ~flag;

            return off;
        }

        who.Comm |= flag;

        return on;
    }
}
