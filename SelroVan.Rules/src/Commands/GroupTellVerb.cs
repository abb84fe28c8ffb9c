using System.Collections.Generic;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>gtell</c>, ported from stock <c>do_grouptell</c> (<c>mud/src/act_comm.c</c>): the same
/// message, its own colour, for the members of the speaker's group - the speaker included.
/// Selection goes through <see cref="Groups.Grouping"/>, the source's leader rule.
/// </summary>
public struct GroupTellResult
{
    /// <summary>Set when there is nothing to say or the speaker may not talk at all.</summary>
    public string Refusal;
    /// <summary>
    /// Sent only to the speaker; ToGroup goes to every character in Listeners.
    /// </summary>
    public string ToSpeaker;
    public string ToGroup;
    /// <summary>
    /// Never includes the speaker, who gets ToSpeaker instead.
    /// </summary>
    public IReadOnlyList<Character> Listeners;
    public bool Spoke => Refusal == null;
}

public static class GroupTellVerb
{
    public const string TellWhat = "Tell your group what?";
    public const string DidNotGetThrough = "Your message didn't get through!";
    public const string ToYourGroup = "You tell the group '{{G{0}{{x'.";
    public const string TellsTheGroup = "{0} tells the group '{{G{1}{{x'";

    /// <param name="world">Every character played in the world; the room is deliberately not
    /// part of this verb - <c>gtell</c> crosses rooms, that is its whole point.</param>
    public static GroupTellResult Tell(
        Character speaker, string argument, IEnumerable<Character> world)
    {
        var result = new GroupTellResult();
        if (speaker == null)
            return result;

        var text = (argument ?? "").Trim();
        // Text that is only whitespace counts as empty.
        if (text.Length == 0)
        {
            result.Refusal = TellWhat;
            return result;
        }

        // COMM_NOTELL refuses group chatter along with tell; the source does not check
        // COMM_QUIET here - do_grouptell has no such switch - so neither does this.
        if ((speaker.Comm & Flags.CommFlags.NoTell) != 0)
        {
            result.Refusal = DidNotGetThrough;
            return result;
        }

        var listeners = new List<Character>();
        // A null world still speaks: the speaker gets the echo and the listener list is empty.
        if (world != null)
            foreach (var character in world)
                if (character != null && character != speaker && Groups.Grouping.IsSameGroup(speaker, character))
                    listeners.Add(character);

        // The doubled braces in the format strings come out as single braces, which are colour
        // codes; "{{G" prints as "{G".
        result.ToSpeaker = string.Format(ToYourGroup, text);
        result.ToGroup = string.Format(TellsTheGroup, speaker.Name, text);
        result.Listeners = listeners;
        return result;
    }
}
