namespace SelroVan.Rules.Movement;

using Areas;
using Combat;
using Commands;
using Flags;
using Tables;

/// <summary>
/// The gateway spell: opens a timed portal from the caster to the room the victim is in.
/// </summary>
public static class Gateway
{
    public const string Failed = "You failed.";
    public const string NotNow = "You can't do that now!";
    public const string OnlyPeople = "You can only portal to people in your kingdom.";
    public const string RisesBefore = "A portal rises up before you.";
    public const string RisesUp = "A portal rises up from the ground.";

    /// <summary>What <see cref="MayEnter"/> says to a cursed character or one in a no-recall room.</summary>
    public const string Prevented = "Something prevents you from leaving...";

    public const string GoesNowhere = "The portal doesn't seem to go anywhere.";
    public const string YouWalkThrough = "You walk through the portal and find yourself somewhere else...";
    public const string StepsInto = "{0} steps into a portal.";
    public const string ArrivesThrough = "{0} has arrived through a portal.";

    /// <summary>
    /// The gateway fails on a victim this many levels or more above the spell's level.
    /// </summary>
    public const int LevelMargin = 3;

    /// <summary>How many ticks the portal lasts: 2 plus one for every 25 levels.</summary>
    public static int TimerFor(int level) => 2 + level / 25;

    /// <summary>
    /// caster is casting the gateway on victim at level; random is used for the victim's saving throw.
    /// </summary>
    /// <returns>
    /// The destination room and timer, or a refusal: missing or same characters, rooms the caster may not reach, a victim who
    /// may not quit, protected rooms at either end, a victim too high in level, an immune or saving NPC, a caster who may not
    /// quit, and any NPC victim at all.
    /// </returns>
    public static GatewayResult Cast(Character caster, Character victim, int level, IRandomSource random)
    {
        if (caster is null || victim is null || random is null) return Refuse(Failed);
        if (ReferenceEquals(caster, victim)) return Refuse(Failed);

        // Only the caster's room record is needed; his vnum is discarded.
        if (!RoomOf(caster, out _, out var casterRoom)) return Refuse(Failed);
        if (!RoomOf(victim, out var destination, out var victimRoom)) return Refuse(Failed);

        // The victim's room must be one the caster is allowed to see, by its imp, gods, heroes and
        // newbies flags.
        if (!MaySee(caster, victimRoom)) return Refuse(Failed);
        if (victim.IsAffectedBy(AffFlags.NoQuit)) return Refuse(Failed);

        // Any one of these flags on the victim's room is enough to refuse.
        if (Has(victimRoom, RoomFlags.Private | RoomFlags.Safe | RoomFlags.Solitary | RoomFlags.NoRecall))
            return Refuse(Failed);

        if (Has(casterRoom, RoomFlags.NoRecall))
            return Refuse(Failed);

        // With the margin of 3, a spell at level 50 fails on any victim of level 53 or more.
        if (victim.Level >= level + LevelMargin) return Refuse(Failed);
        // Players of level 70 and up can never be reached, whatever the spell's level.
        if (!victim.IsNpc && victim.Level >= 70) return Refuse(Failed);
        if (victim.IsNpc && (victim.Immune & DamageFlags.Summon) != 0) return Refuse(Failed);
        // The saving throw is rolled only for NPCs, and only after the immunity check, so an
        // immune NPC never draws on random.
        if (victim.IsNpc && SavingThrows.Saves(level, victim, DamageClass.None, random))
            return Refuse(Failed);

        // The caster's own no-quit check comes after every victim check, so it yields NotNow only
        // once the victim would otherwise be reachable.
        if (caster.IsAffectedBy(AffFlags.NoQuit)) return Refuse(NotNow);
        // Every NPC is refused here at the end; the NPC checks above only choose whether the
        // message is Failed or OnlyPeople.
        if (victim.IsNpc) return Refuse(OnlyPeople);

        return new GatewayResult { Allowed = true, Destination = destination, Timer = TimerFor(level) };
    }

    /// <summary>
    /// Whether who may step into a portal: not while fighting or out of any known room, and not while cursed or in a no-recall
    /// room, which sets <paramref name="refusal"/> to <see cref="Prevented"/>.
    /// </summary>
    public static bool MayEnter(Character who, out string refusal)
    {
        refusal = null;
        if (who is null) return false;
        // Fighting, like being null or out of any known room, refuses with refusal left null, so
        // the caller gets no message to show.
        if (who.Fighting is not null) return false;

        if (!RoomOf(who, out _, out var room)) return false;
        if (who.IsAffectedBy(AffFlags.Curse) || Has(room, RoomFlags.NoRecall))
        {
            refusal = Prevented;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Whether a portal from fromRoom to toRoom leads somewhere who may go: a different, described room with a centre that he
    /// is allowed to see.
    /// </summary>
    public static bool LeadsSomewhere(Character who, int fromRoom, int toRoom)
    {
        // Room 0 counts as no destination, and a portal back into the room it stands in leads
        // nowhere.
        if (who is null || toRoom == 0 || toRoom == fromRoom) return false;
        // The room needs both a description and a centre, since the centre is where the traveller
        // is placed.
        if (!WorldRooms.TryDescribe(toRoom, out var within) || !WorldRooms.TryCentreOf(toRoom, out _)) return false;
        return MaySee(who, within);
    }

    private static bool RoomOf(Character who, out int vnum, out RoomData room)
    {
        room = null;
        return WorldRooms.TryRoomAt(who.X, who.Y, out vnum) && WorldRooms.TryDescribe(vnum, out room);
    }

    /// <summary>
    /// A room with no record is taken to have no flags.
    /// </summary>
    private static bool Has(RoomData room, RoomFlags flags) => room is not null && (room.RoomFlags & (long)flags) != 0;

    private static bool MaySee(Character who, RoomData room)
    {
        var roomFlags = (RoomFlags)room.RoomFlags;
        // Trust above 70 passes the gods-, heroes- and newbies-only rooms; imp-only rooms refuse
        // everyone.
        var immortal = Interpreter.TrustOf(who) > Character.MortalMaxLevel;

        if ((roomFlags & RoomFlags.ImpOnly) != 0) return false;
        if ((roomFlags & RoomFlags.GodsOnly) != 0 && !immortal) return false;
        if ((roomFlags & RoomFlags.HeroesOnly) != 0 && !immortal) return false;
        if ((roomFlags & RoomFlags.NewbiesOnly) != 0 && who.Level > Teleport.NewbieLevel && !immortal) return false;

        return true;
    }

    private static GatewayResult Refuse(string message) => new() { Allowed = false, Refusal = message };
}
