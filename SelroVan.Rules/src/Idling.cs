namespace SelroVan.Rules;

/// <summary>
/// Idling — a player who stops typing ends up in the void, and a player who stops
/// caring at all ends up outside.
/// </summary>
public static class Idling
{
    /// <summary>The counted ticks after which a still character is put in the void.</summary>
    public const int VoidTicks = 12;

    /// <summary>The counted ticks after which the character is quit.</summary>
    public const int QuitTicks = 30;

    /// <summary>The line said to the idler on the way into the void.</summary>
    public const string ToVoidSelf = "You disappear into the void.";

    /// <summary>The line said on reconnecting — the link goes back and the counter stops.</summary>
    public const string Reconnecting = "Reconnecting.";

    /// <summary>The line said to the room on the way into the void.</summary>
    public static string ToVoidRoom(string name)
    {
        return name + " disappears into the void.";
    }

    /// <summary>The line said to the room on the way out of the void.</summary>
    public static string Returns(string name)
    {
        return name + " has returned from the void.";
    }

    /// <summary>The line said to the room when an idler loses their link.</summary>
    public static string LostLink(string name)
    {
        return name + " has lost their link.";
    }

    /// <summary>The line said to the room on reconnecting.</summary>
    public static string Reconnected(string name)
    {
        return name + " has reconnected.";
    }

    /// <summary>Whether a character's quiet counts at all — live players do; staff and the rest of the cast do not.</summary>
    public static bool Counts(Character? who)
    {
        // Null, NPCs and staff never accumulate idle time.
        return who is not null && !who.IsNpc && !WhoList.IsStaff(who);
    }

    /// <summary>Count one more tick of quiet, and say what the counts fell due for.</summary>
    public static IdleStep Tick(Character? who)
    {
        if (!Counts(who))
        {
            // Anyone who does not count has their counter kept at zero.
            Woke(who);
            return IdleStep.None;
        }

        // Checked before the increment, so Quit first comes back on the tick after the count has
        // passed 30, and keeps coming back without counting further.
        if (who!.IdleTicks > QuitTicks)
            return IdleStep.Quit;

        // The void test follows the increment, so the twelfth counted tick is the one that returns
        // Void.
        who.IdleTicks++;

        // A character already in the void gets None until the quit threshold, not Void again.
        if (who.IdleTicks >= VoidTicks && !who.InTheVoid)
            return IdleStep.Void;

        return IdleStep.None;
    }

    /// <summary>Put a character's idle count back at zero.</summary>
    public static void Woke(Character? who)
    {
        if (who is not null)
            who.IdleTicks = 0;
    }

    /// <summary>
    /// Take a character into the void, remembering the square they left from.
    /// </summary>
    public static void EnterVoid(Character? who)
    {
        // Entering twice would overwrite the saved square with the void's own, so a second call
        // does nothing.
        if (who is null || who.InTheVoid)
            return;

        who.VoidX = who.X;
        who.VoidY = who.Y;
        who.InTheVoid = true;
    }

    /// <summary>Bring a character out of the void, back to the square they left from.</summary>
    /// <returns>Whether they were in it at all.</returns>
    public static bool LeaveVoid(Character? who)
    {
        if (who is null || !who.InTheVoid)
            return false;

        // Restores the square saved on entry and resets the idle count.
        who.X = who.VoidX;
        who.Y = who.VoidY;
        who.InTheVoid = false;
        Woke(who);
        return true;
    }

    /// <summary>Mark a player's link as gone, so the next one back can take everything over.</summary>
    public static void LostTheLink(Character? who)
    {
        // NPCs have no link, so only players are marked link-dead.
        if (who is null || who.IsNpc)
            return;

        who.LinkDead = true;
    }

    /// <summary>Put a character back at the controls after a reconnect — the counter and the link both.</summary>
    public static void Reconnect(Character? who)
    {
        if (who is null)
            return;

        who.LinkDead = false;
        Woke(who);
    }
}
