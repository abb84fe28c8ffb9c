namespace SelroVan.Rules.Movement;

using System;
using System.Collections.Generic;
using Areas;
using Combat;
using Commands;
using Flags;
using Tables;

/// <summary>
/// The teleport spell: moves the victim to a random room in his current area that he is allowed to land in.
/// </summary>
public static class Teleport
{
    public const string Failed = "You failed.";
    public const string NotNow = "Can't do that now!";
    public const string Moved = "You have been teleported!";
    public const string Vanishes = "{0} vanishes!";
    public const string Fades = "{0} slowly fades into existence.";

    /// <summary>
    /// Added to the spell's level for the saving throw of a victim other than the caster.
    /// </summary>
    public const int SaveLevelOffset = -5;

    /// <summary>
    /// The highest level allowed into a newbies-only room without trust.
    /// </summary>
    public const int NewbieLevel = 5;

    /// <summary>
    /// Whether who may land in room: not in imp-only, private, solitary or safe rooms; gods-, heroes- and newbies-only rooms
    /// need trust above mortal unless he fits them; law rooms only for NPCs and players with auto-sacrifice on.
    /// </summary>
    public static bool MayLandIn(Character who, RoomData room)
    {
        if (who is null || room is null) return false;

        var flags = (RoomFlags)room.RoomFlags;
        // Trust above 70 passes the gods-, heroes- and newbies-only rooms, as in the gateway's
        // room check.
        var immortal = Interpreter.TrustOf(who) > Character.MortalMaxLevel;

        if ((flags & RoomFlags.ImpOnly) != 0) return false;
        if ((flags & RoomFlags.GodsOnly) != 0 && !immortal) return false;
        if ((flags & RoomFlags.HeroesOnly) != 0 && !immortal) return false;
        if ((flags & RoomFlags.NewbiesOnly) != 0 && who.Level > NewbieLevel && !immortal) return false;
        if ((flags & RoomFlags.Private) != 0) return false;
        if ((flags & RoomFlags.Solitary) != 0) return false;
        if ((flags & RoomFlags.Safe) != 0) return false;

        // Law rooms take any NPC, and a player only when his auto-sacrifice flag is set.
        var plrAutoSac = who.IsNpc || !who.IsNpc && (who.PlayerFlags & PlrFlags.AutoSac) != 0;
        if ((flags & RoomFlags.Law) != 0 && !plrAutoSac) return false;

        return true;
    }

    /// <summary>
    /// caster casts teleport on victim at level; random is used for the saving throw and the pick of room.
    /// </summary>
    /// <returns>
    /// The landing room and its centre, or a refusal: a victim in a no-recall or newbies-only room, an immune or saving victim
    /// other than the caster, a fighting victim of a PC caster, a caster who may not quit, or nowhere to land.
    /// </returns>
    public static TeleportResult Spell(Character caster, Character victim, int level, IRandomSource random)
    {
        if (caster is null || victim is null || random is null) return Refuse(Failed);

        if (!WorldRooms.TryRoomAt(victim.X, victim.Y, out var victimVnum)) return Refuse(Failed);
        if (!WorldRooms.TryDescribe(victimVnum, out var victimRoom)) return Refuse(Failed);

        var victimFlags = (RoomFlags)victimRoom.RoomFlags;
        if ((victimFlags & RoomFlags.NoRecall) != 0) return Refuse(Failed);
        // A victim standing in a newbies-only room can't be teleported out at all, whatever his
        // level.
        if ((victimFlags & RoomFlags.NewbiesOnly) != 0) return Refuse(Failed);

        var onSomeoneElse = !ReferenceEquals(victim, caster);
        if (onSomeoneElse && (victim.Immune & DamageFlags.Summon) != 0) return Refuse(Failed);
        // A PC can't teleport a fighting victim, himself included; an NPC caster can.
        if (!caster.IsNpc && victim.Fighting is not null) return Refuse(Failed);
        // The victim saves against a spell five levels weaker; casting on himself never draws a
        // save.
        if (onSomeoneElse && SavingThrows.Saves(level + SaveLevelOffset, victim, DamageClass.Other, random))
            return Refuse(Failed);

        if (caster.IsAffectedBy(AffFlags.NoQuit)) return Refuse(NotNow);

        if (!WorldRooms.TryAreaOf(victimVnum, out var victimArea)) return Refuse(Failed);

        var allows = new List<int>();
        foreach (var vnum in WorldRooms.DescribedRooms)
        {
            // Areas are matched by name, ignoring case.
            if (!WorldRooms.TryAreaOf(vnum, out var area) || !string.Equals(area, victimArea, StringComparison.OrdinalIgnoreCase)) continue;
            if (!WorldRooms.TryDescribe(vnum, out var room)) continue;
            if (!MayLandIn(victim, room)) continue;
            // A room needs a centre to land on; this also makes the centre lookup below succeed
            // for the room picked.
            if (!WorldRooms.TryCentreOf(vnum, out _)) continue;

            allows.Add(vnum);
        }
        if (allows.Count == 0) return Refuse(Failed);

        // Range takes an inclusive upper bound here, so any allowed room can be chosen.
        var destinationRoom = allows[random.Range(0, allows.Count - 1)];
        WorldRooms.TryCentreOf(destinationRoom, out var destination);

        return new TeleportResult
        {
            Allowed = true,
            Destination = destination,
            DestinationRoom = destinationRoom,
        };
    }

    private static TeleportResult Refuse(string message) => new() { Allowed = false, Refusal = message };
}
