namespace SelroVan.Rules.Movement;

using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Whether a place is free to step into, given the other characters standing there.
/// </summary>
public static class Occupancy
{
    /// <summary>
    /// Whether two characters are friends: the same character, or either one's group holds the other.
    /// </summary>
    public static bool AreFriendly(Character a, Character b)
    {
        if (a is null || b is null) return false;
        if (ReferenceEquals(a, b)) return true;

        // Either side's group is enough, so the relation holds even when only one of the two lists
        // the other.
        return a.Group is not null && a.Group.Contains(b) || b.Group is not null && b.Group.Contains(a);
    }

    /// <summary>
    /// Whether other stands in mover's way. The dead, a mount and its rider, an NPC in a PC's way, and friends when
    /// <paramref name="friendsBlock"/> is false never block.
    /// </summary>
    public static bool Blocks(Character mover, Character other, bool friendsBlock)
    {
        if (mover is null || other is null) return false;
        if (ReferenceEquals(mover, other)) return false;
        if (other.IsDead) return false;
        // A rider and his mount never block each other, whichever side holds the link.
        if (ReferenceEquals(mover.MountPartner, other) || ReferenceEquals(other.MountPartner, mover)) return false;
        // Only PCs walk through NPCs; an NPC is still blocked by PCs and by other NPCs.
        if (other.IsNpc && !mover.IsNpc) return false;
        if (!friendsBlock && AreFriendly(mover, other)) return false;

        return true;
    }

    /// <summary>
    /// Whether a disc centred at (<paramref name="x"/>,<paramref name="y"/>) of the given <paramref name="radius"/>, reached
    /// by a step from (<paramref name="fromX"/>,<paramref name="fromY"/>), is clear of every blocking character in
    /// <paramref name="others"/>. Overlapping one is allowed only when the step leads away from him.
    /// </summary>
    public static bool IsClear(Character mover, float fromX, float fromY, float x, float y, float radius, IReadOnlyList<Character> others, bool friendsBlock)
    {
        if (others is null) return true;

        for (var i = 0; i < others.Count; i++)
        {
            var other = others[i];
            if (!Blocks(mover, other, friendsBlock)) continue;

            var gap = radius + Footprint.RadiusOf(other);
            var alongX = other.X - x;
            var alongY = other.Y - y;
            // Compared squared to avoid a square root; touching exactly at the gap counts as
            // clear.
            if (alongX * alongX + alongY * alongY >= gap * gap) continue; // with room to spare

            // overlapping: a step that goes nowhere, or toward him, is refused
            var stepX = x - fromX;
            var stepY = y - fromY;
            // Standing still while overlapping is refused, so a mover can't settle inside someone.
            if (stepX == 0f && stepY == 0f) return false;

            // The dot product of the step with the line from the blocker back to where the mover
            // started: zero or more means the step doesn't head toward him.
            var away = stepX * (fromX - other.X) + stepY * (fromY - other.Y);
            if (away < 0f) return false;
        }

        return true;
    }
}
