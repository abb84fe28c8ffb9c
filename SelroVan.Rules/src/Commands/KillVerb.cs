using System.Collections.Generic;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>kill</c>, ported from stock <c>do_kill</c> (<c>mud/src/fight.c</c>). The verb only picks
/// the target - combat itself has nothing at all to do with the keyword it was given.
/// </summary>
public static class KillVerb
{
    public const string KillWhom = "Kill whom?";
    public const string NotHere = "They aren't here.";
    public const string Yourself = "You hit yourself.  Ouch!";
    public const string BelovedMaster = "$N is your beloved master.";
    public const string BestYouCan = "You do the best you can!";

    /// <param name="nearby">
    /// Everything the actor's search span can see: its room, and its room's occupants -
    /// both are narrowed by <see cref="Visibility.CanSee"/> here regardless, so the caller
    /// may pass wider.
    /// </param>
    public static KillResult Kill(
        Character actor, string argument, IEnumerable<Character> nearby)
    {
        if (actor == null)
            return new KillResult { Refusal = KillWhom };

        var keyword = (argument ?? "").Trim();
        if (keyword.Length == 0)
            return new KillResult { Refusal = KillWhom };

        var visible = new List<Character>();
        // Nearby must not be null; the loop has no guard for it.
        foreach (var character in nearby)
            if (character != null && (character == actor || Visibility.CanSee(actor, character)))
                visible.Add(character);

        var target = WorldLocator.Find(keyword, visible);
        if (target == null)
            return new KillResult { Refusal = NotHere };
        if (target == actor)
            return new KillResult { Refusal = Yourself };

        // Only a charmed actor refuses to attack its master; an uncharmed follower may attack.
        if (actor.IsAffectedBy(AffFlags.Charm) && actor.Master == target)
            return new KillResult { Refusal = Messaging.Act.Render(BelovedMaster, actor, target, actor) };

        // only a character exactly in the fighting position is refused
        if (actor.Position == Position.Fighting)
            return new KillResult { Refusal = BestYouCan };

        return new KillResult { Target = target };
    }
}
