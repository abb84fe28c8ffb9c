using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules;

/// <summary>
/// Mounting and dismounting — riding a beast prepared for it, and the ways it
/// goes wrong.
/// </summary>
public static class Mounts
{
    /// <summary>The skill name the rider's riding skill is looked up by.</summary>
    public const string SkillName = "riding";

    /// <summary>The line said when the approach is mounting and nothing was named.</summary>
    public const string MountWhat = "Mount what?";

    /// <summary>The line said when the rider has no riding skill at all.</summary>
    public const string CannotRide = "You don't know how to ride!";

    /// <summary>The line said for anything not prepared for mounting.</summary>
    public const string NotRideable = "You can't ride that.";

    /// <summary>The line said for a beast that is not standing.</summary>
    public const string MustBeStanding = "Your mount must be standing.";

    /// <summary>The line said when the beast already has a rider on it.</summary>
    public const string AlreadyRidden = "This beast is already ridden.";

    /// <summary>The line said when the rider is already astride something.</summary>
    public const string AlreadyRiding = "You are already riding.";

    /// <summary>The line said when the roll goes against the rider.</summary>
    public const string FailedToMount = "You fail to mount the beast.";

    /// <summary>The line said when a dismount is asked of someone who is not in the saddle.</summary>
    public const string NotMounted = "You aren't mounted.";

    /// <summary>The line said, to the rider, when they are drunk enough that it made a difference.</summary>
    public const string Drunk = "Due to your being under the influence, riding seems a bit harder...";

    /// <summary>The line said to the rider on mounting.</summary>
    public const string HopOn = "You hop on $N's back.";

    /// <summary>The line said to the rider on dismounting.</summary>
    public const string Dismounted = "You dismount from $N.";

    /// <summary>The line said to a rider who loses control and falls.</summary>
    public const string FellOff = "You lose control and fall off of $N.";

    /// <summary>The hit points a fall off a beast costs.</summary>
    public const int FallDamage = 5;

    /// <summary>The bonus off the penalty while the rider is not fighting.</summary>
    public const int NotFightingBonus = 25;

    /// <summary>The penalty at or past which a mount throws its rider.</summary>
    public const int ThrownAt = 10;

    /// <summary>The penalty at or past which a mount that may turns on its rider.</summary>
    public const int AttacksAt = 40;

    /// <summary>Said to the room about a beast whose rider has died.</summary>
    public const string NoLongerRidden = "$n is no longer being ridden!";

    /// <summary>Said to a rider whose mount has died.</summary>
    public const string MountIsDead = "Your mount is DEAD!";

    /// <summary>Said to a rider whose mount is taken out of the world.</summary>
    public const string YouFallOff = "You fall off of $N.";

    /// <summary>Said to the room when a rider falls off a beast taken out of the world.</summary>
    public const string FallsOff = "$n falls off of $N.";

    /// <summary>
    /// What a rider is mounted on — only a player in the saddle has one.
    /// </summary>
    public static Character? Beast(Character? who)
    {
        // Only a non-NPC with Riding set reports a mount; a cleared flag hides a partner link that
        // may still be set.
        return who is { IsNpc: false, Riding: true } ? who.MountPartner : null;
    }

    /// <summary>Who is riding an NPC beast.</summary>
    public static Character? Rider(Character? who)
    {
        // The mirror of Beast: only an NPC with Riding set reports a rider.
        return who is { IsNpc: true, Riding: true } ? who.MountPartner : null;
    }

    /// <summary>Whether a character is in the saddle.</summary>
    public static bool IsMounted(Character? who)
    {
        return Beast(who) is not null;
    }

    /// <summary>Whether a character is being ridden.</summary>
    public static bool IsRidden(Character? who)
    {
        return Rider(who) is not null;
    }

    /// <summary>Whether a beast is one it is possible to ride at all — an NPC flagged as a mount.</summary>
    public static bool CanBeRidden(Character? beast)
    {
        return beast is not null && beast.IsNpc && (beast.ActFlags & ActFlags.Mount) != 0;
    }

    /// <summary>The penalty for one mount up, for anything that wants to show it rather than only to act on it.</summary>
    /// <remarks>A percentile roll plus the level difference, tripled when the rider is the lower-level and doubled otherwise; 25 off while not fighting; the skill taken off, with half of it added back for a drunk rider.</remarks>
    public static int Penalty(Character? rider, Character? beast, IRandomSource random, bool drunk = false)
    {
        if (rider is null || beast is null || random is null)
            return 0;

        int difference = beast.Level - rider.Level;
        // Worked example: rider level 10, beast 14, roll 50 gives 50 + 4×3 = 62; the reverse
        // difference, −4, gives 50 − 8 = 42.
        int number = random.Percent()
                     + (rider.Level < beast.Level ? difference * 3 : difference * 2);

        // Outside a fight 25 comes off, so 62 becomes 37.
        if (rider.Fighting is null)
            number -= NotFightingBonus;

        // NPC riders have no skill, and the method returns 0 for them whatever the roll was.
        int skill = rider.IsNpc ? 0 : SkillLookup.Of(rider, SkillName);

        // Drunkenness adds half the skill back: skill 60 takes off a net 30, so 37 − 30 = 7.
        if (!rider.IsNpc && drunk)
            number += skill / 2;

        // Zero or below means the rider stays on; positive values are graded in Roll.
        return rider.IsNpc ? 0 : number - skill;
    }

    /// <summary>One mount up's roll, which writes nothing — the command layer says what it means.</summary>
    public static RideRoll Roll(Character? rider, Character? beast, IRandomSource random,
        bool canAttack, bool drunk = false)
    {
        // The random source is consumed inside Penalty, once per roll.
        int number = Penalty(rider, beast, random, drunk);

        if (number <= 0)
            return RideRoll.StayedOn;

        // Attack and throw only apply when the rider is already on this beast; a rider trying to
        // mount can at most slip.
        bool ridden = Beast(rider) == beast;

        // Attack is tested before throw, since 40 and over also passes the throw threshold.
        if (number >= Mounts.AttacksAt && canAttack && ridden)
            return RideRoll.Attacked;

        if (number >= Mounts.ThrownAt && ridden)
            return RideRoll.ThrownOff;

        return RideRoll.Slipped;
    }

    /// <summary>
    /// Climb onto a beast.
    /// </summary>
    /// <returns>The rider's error, or <see cref="MountError.None"/>.</returns>
    public static MountError Mount(Character? rider, Character? beast, IRandomSource random, bool drunk = false)
    {
        // A missing or NPC rider reports MountWhat, the same as a missing beast.
        if (rider is null || rider.IsNpc)
            return MountError.MountWhat;

        if (beast is null)
            return MountError.MountWhat;

        // Skill is checked first, so an unskilled rider hears that before anything about the
        // beast.
        if (SkillLookup.Of(rider, SkillName) <= 0)
            return MountError.CannotRide;
        if (!CanBeRidden(beast))
            return MountError.NotRideable;
        if (beast.Position < Position.Standing)
            return MountError.MustBeStanding;
        if (IsRidden(beast))
            return MountError.AlreadyRidden;
        if (IsMounted(rider))
            return MountError.AlreadyRiding;

        // Any result but StayedOn, a slip included, fails the mount; nothing is bound in that
        // case.
        if (Roll(rider, beast, random, canAttack: true, drunk) != RideRoll.StayedOn)
            return MountError.FailedTheRoll;

        Bind(rider, beast);
        return MountError.None;
    }

    /// <summary>
    /// Bind one character to another, both ways round — and the one thing every
    /// form of mounting ends with: the rider loses their sneaking and hiding.
    /// </summary>
    public static void Bind(Character? rider, Character? beast)
    {
        if (rider is null || beast is null)
            return;

        // Both sides point at each other, which Beast and Rider read back through the Riding
        // flags.
        rider.MountPartner = beast;
        rider.Riding = true;
        beast.MountPartner = rider;
        beast.Riding = true;

        // Every way of ending up bound goes through here, so this is where sneak and hide are
        // lost.
        Reveal(rider);
    }

    /// <summary>
    /// Step back down off a beast.
    /// </summary>
    /// <returns><see cref="MountError.NotMounted"/> for anyone it does not apply to, otherwise none.</returns>
    public static MountError Dismount(Character? rider)
    {
        Character? beast = Beast(rider);

        if (beast is null)
            return MountError.NotMounted;

        // Only the flags are cleared; the partner links stay, so code reading MountPartner
        // directly still sees the old pair.
        Unbind(rider, beast);
        return MountError.None;
    }

    /// <summary>
    /// Clear both riding flags, leaving the partner links in place.
    /// </summary>
    public static void Unbind(Character? rider, Character? beast)
    {
        if (rider is not null) rider.Riding = false;
        if (beast is not null) beast.Riding = false;
    }

    /// <summary>
    /// Clear a body of any link at all, rider or beast, on either side — the last
    /// thing every removal from the world does, because a body out of the game
    /// cannot still be half of a pair.
    /// </summary>
    /// <remarks>
    /// Unlike <see cref="Unbind"/> this clears the links too, and the partner's
    /// side as well when it still points back.
    /// </remarks>
    public static void Separate(Character? who)
    {
        if (who is null)
            return;

        Character? partner = who.MountPartner;

        who.MountPartner = null;
        who.Riding = false;

        // The partner is only cleared while it still points back, so a partner already bound to
        // someone else is left alone.
        if (partner is not null && partner.MountPartner == who)
        {
            partner.MountPartner = null;
            partner.Riding = false;
        }
    }

    /// <summary>
    /// A mount throws its rider — off the saddle, five hit points, and down to
    /// sitting unless stunned or worse.
    /// </summary>
    public static void Throw(Character? rider, Character? beast)
    {
        if (rider is null)
            return;

        // Unbind, not Separate: the partner links survive a throw.
        Unbind(rider, beast);

        rider.Health -= Mounts.FallDamage;

        // Stunned and below are left as they are; anyone higher ends up sitting.
        if (rider.Position > Position.Stunned)
            rider.Position = Position.Sitting;
    }

    /// <summary>
    /// Strip the rider of sneaking and hiding — the flags and the spell affects both.
    /// </summary>
    private static void Reveal(Character rider)
    {
        // The flags are cleared directly as well as through the spell affects.
        rider.SelfAffects &= ~(AffFlags.Sneak | AffFlags.Hide);

        int sneak = SpellTable.IndexOf("sneak");
        int hide = SpellTable.IndexOf("hide");

        int stripped = 0;

        if (sneak >= 0) stripped += Affects.Strip(rider, sneak);
        if (hide >= 0) stripped += Affects.Strip(rider, hide);

        // When no affect was stripped nothing else refreshed the cache, so the flag change is
        // applied here.
        if (stripped == 0)
            rider.RecomputeAffectCache();
    }

    /// <summary>What one of the two bodies falling away has to answer.</summary>
    public struct MountBreak
    {
        /// <summary>Whether the pair came apart at all.</summary>
        public bool Happened;

        /// <summary>The rider of the pair.</summary>
        public Character? Rider;

        /// <summary>The beast of the pair.</summary>
        public Character? Beast;

        /// <summary>The line told the rider, or <c>null</c> when there is none.</summary>
        public string? ToRider;

        /// <summary>The line told the room, about <see cref="RoomAbout"/>.</summary>
        public string ToRoom;

        /// <summary>Who <see cref="ToRoom"/> is about.</summary>
        public Character? RoomAbout;
    }

    /// <summary>
    /// A death's effect on a mount — a rider's death leaves the beast unridden,
    /// a beast's death separates the pair and tells the rider.
    /// </summary>
    public static MountBreak Died(Character? victim)
    {
        MountBreak result = default;

        if (victim is null)
            return result;

        // The victim is checked as a rider first; a rider's death only clears the flags and tells
        // the room about the beast.
        Character? beast = Beast(victim);
        if (beast is not null)
        {
            Unbind(victim, beast);

            result.Happened = true;
            result.Rider = victim;
            result.Beast = beast;
            // ToRider stays null in this branch, since the rider is the one who died.
            result.ToRoom = Mounts.NoLongerRidden.Replace("$n", beast.Name);
            result.RoomAbout = beast;

            return result;
        }

        Character? rider = Rider(victim);
        if (rider is not null)
        {
            // A dead beast is separated fully, links and all, and only the rider is told; ToRoom
            // stays null.
            Separate(victim);

            result.Happened = true;
            result.Rider = rider;
            result.Beast = victim;
            result.ToRider = Mounts.MountIsDead;
        }

        return result;
    }

    /// <summary>
    /// An extraction's effect on a mount, never quite the same for its two sides.
    /// </summary>
    /// <remarks>
    /// A beast taken out of the world drops its rider, with the "$n falls off of $N."
    /// lines, and sits them down unless their level is above 70; anyone else is
    /// separated without a word.
    /// </remarks>
    public static MountBreak Extracted(Character? who)
    {
        MountBreak result = default;
        if (who is null)
            return result;

        // Only an NPC beast carrying a rider takes this branch, with lines for both rider and
        // room.
        Character? rider = Rider(who);
        if (rider is not null)
        {
            result.Happened = true;
            result.Rider = rider;
            result.Beast = who;
            result.ToRider = Mounts.YouFallOff.Replace("$N", who.Name);
            result.ToRoom = Mounts.FallsOff.Replace("$n", rider.Name).Replace("$N", who.Name);
            result.RoomAbout = rider;

            // Levels above 70 keep their position.
            if (rider.Level <= Character.MortalMaxLevel)
                rider.Position = Position.Sitting;

            // Separate comes after the lines are built, as they read the names of both sides.
            Separate(who);
            return result;
        }

        // Anyone else with a partner link is separated quietly, with no lines set, and Rider is
        // filled with whoever was extracted, whichever side they were.
        if (who.MountPartner is not null)
        {
            result.Happened = true;
            result.Rider = who;
            result.Beast = who.MountPartner;
            Separate(who);
        }

        return result;
    }

    /// <summary>The line each command says for a refusal.</summary>
    public static string? Say(MountError error)
    {
        return error switch
        {
            MountError.MountWhat => MountWhat,
            MountError.CannotRide => CannotRide,
            MountError.NotRideable => NotRideable,
            MountError.MustBeStanding => MustBeStanding,
            MountError.AlreadyRidden => AlreadyRidden,
            MountError.AlreadyRiding => AlreadyRiding,
            MountError.FailedTheRoll => FailedToMount,
            MountError.NotMounted => NotMounted,

            _ => null,
        };
    }
}
