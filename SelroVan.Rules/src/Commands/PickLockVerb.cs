using System.Collections.Generic;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;

namespace SelroVan.Rules.Commands;

/// <summary>
/// <c>pick</c>, after ROM <c>mud/src/act_move.c do_pick</c>: refused while mounted or while an
/// awake NPC more than five levels above the picker is nearby; a player then rolls the
/// <b>pick lock</b> skill before any item is looked up, so a poor roll names no item; last
/// come <c>do_unlock</c>'s container checks in order. A portal cannot be picked.
/// </summary>
public static class PickLockVerb
{
    public const string SkillName = "pick lock";
    public const string PickWhat = "Pick what?";
    public const string NotMounted = "You can't pick locks while mounted.";
    public const string TooClose = "$N is standing too close to the lock.";
    public const string Failed = "You failed.";
    public const string CannotDoThat = "You can't do that.";
    public const string NotContainer = "That's not a container.";
    public const string NotClosed = "It's not closed.";
    public const string CannotUnlock = "It can't be unlocked.";
    public const string AlreadyUnlocked = "It's already unlocked.";
    public const string YouPick = "You pick the lock on $p.";
    public const string HePicks = "$n picks the lock on $p.";
    public const string NoDoor = "I see no door {0} here.";

    /// <summary>The level margin inside which a standing NPC refuses the lock.</summary>
    public const int GuardMargin = 5;

    public static PickResult Pick(Character actor, string argument, IEnumerable<Character> nearby, IRandomSource random)
    {
        // A missing actor or random source returns an empty result with no message.
        if (actor == null || random == null)
            return default;

        var keyword = (argument ?? "").Trim();
        if (keyword.Length == 0)
            return new PickResult { ToActor = PickWhat };

        if (Mounts.IsMounted(actor))
            return new PickResult { ToActor = NotMounted };

        // Nearby must not be null. Only an awake NPC more than five levels above the picker
        // blocks: a level-10 picker is blocked by a level-16 NPC, not a level-15 one.
        foreach (var guard in nearby)
            if (guard != null && guard.IsNpc && (int)guard.Position > (int)Position.Sleeping && actor.Level + GuardMargin < guard.Level)
                return new PickResult { ToActor = Act.Render(TooClose, actor, guard, actor) };

        // a player fails when the percentile roll is strictly greater than the skill;
        // an NPC never fails the roll
        if (!actor.IsNpc && random.Percent() > SkillLookup.Of(actor, SkillName))
        {
            // A failed roll still gets an improvement check.
            actor.Skills.CheckImprove(SkillName, random, 2);
            return new PickResult { ToActor = Failed };
        }

        // the item is looked up only after the guard tests and the skill roll
        var item = ItemVerbs.FindHere(actor, keyword);
        // An item without a template is treated like a missing item and answered as if no door
        // were found.
        if (item?.Template == null)
            return new PickResult { ToActor = string.Format(NoDoor, keyword) };

        // a portal cannot be picked
        if (item.Type == ItemType.Portal)
            return new PickResult { ToActor = CannotDoThat };

        // do_unlock's order: a non-container is called one before the closed check
        if (item.Type != ItemType.Container)
            return new PickResult { ToActor = NotContainer };

        if (!Containers.Has(item, ContainerFlags.Closed))
            return new PickResult { ToActor = NotClosed };

        // A key number of zero marks a container with no lock at all (the importer stores a
        // negative one as zero, as ItemVerbs' lock and unlock read it).
        if (item.Template.KeyVnum <= 0)
            return new PickResult { ToActor = CannotUnlock };

        if (!Containers.Has(item, ContainerFlags.Locked))
            return new PickResult { ToActor = AlreadyUnlocked };

        // A pickproof lock is answered with the same "You failed." as a bad roll, and gets no
        // improvement check.
        if (Containers.Has(item, ContainerFlags.Pickproof))
            return new PickResult { ToActor = Failed };

        // Only the locked flag is cleared; the container stays closed.
        Containers.Clear(item, ContainerFlags.Locked);
        actor.Skills.CheckImprove(SkillName, random, 2);

        return new PickResult
        {
            ToActor = Act.Render(YouPick, actor, null, actor, null, null, item),
            ToRoom = HePicks,
            Picked = item
        };
    }
}
