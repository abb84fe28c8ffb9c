/*
 * Gate and summon each run a fixed ladder of checks and return a FetchResult; the first rung that
 * fails returns a refusal carrying one of the message constants, and success names who travels and
 * where to. Both ladders find each character's room from their X and Y through WorldRooms, read
 * that room's flags, compare levels against the casting level and compare kingdoms. The random
 * source is used only by the saving throw for mobile victims. Nothing is moved here: the caller
 * acts on the returned result.
 */
using SelroVan.Rules.Areas;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Movement
{
    /// <summary>
    /// The gate and summon refusal ladders - each decides whether a traveller may be moved and
    /// where to.
    /// </summary>
    /// <remarks>
    /// Gate moves the caster to a player victim's room; summon moves the victim to the caster's
    /// room. The first failing rung decides.
    /// </remarks>
    public static class Fetching
    {
        /// <summary>
        /// Most rungs share this one message, so a caller cannot tell which check refused.
        /// </summary>
        public const string Failed = "You failed.";
        public const string NotNow = "Can't do that now!";

        public const string OnlyPlayers = "You can only gate to players in your kingdom.";
        public const string CannotBeSummoned = "That player cannot be summoned right now.";

        public const string YouStepThrough = "You step through a gate and vanish.";
        public const string StepsThrough = "{0} steps through a gate and vanishes.";
        public const string ArrivesThrough = "{0} has arrived through a gate.";
        public const string DisappearsSuddenly = "{0} disappears suddenly.";
        public const string ArrivesSuddenly = "{0} arrives suddenly.";
        public const string HasSummonedYou = "{0} has summoned you!";

        /// <summary>Gate's level ceiling - victims this many levels above the casting level or more are refused.</summary>
        public const int GateLevelMargin = 5;

        /// <summary>Summon's ceiling.</summary>
        public const int SummonLevelMargin = 3;

        /// <summary>
        /// The gate ladder - on success the caster travels to the victim's room centre.
        /// </summary>
        public static FetchResult Gate(Character caster, Character victim, int level, IRandomSource random)
        {
            if (caster == null || victim == null || random == null)
            {
                return Refuse(Failed);
            }

            // Gating to oneself fails like having no target at all.
            if (ReferenceEquals(caster, victim))
            {
                return Refuse(Failed);
            }

            // Where fails when the position lies in no room or that room cannot be described.
            if (!Where(caster, out var homeRoom))
            {
                return Refuse(Failed);
            }

            if (!Where(victim, out var victimRoom))
            {
                return Refuse(Failed);
            }

            // Only gate applies these room-access rungs; summon has no MaySee step.
            if (!MaySee(caster, victimRoom))
            {
                return Refuse(Failed);
            }

            if (victim.IsAffectedBy(AffFlags.NoQuit))
            {
                return Refuse(Failed);
            }

            // Any one of these four flags on the victim's room is enough to refuse.
            if (HasAny(victimRoom, RoomFlags.Private | RoomFlags.Safe | RoomFlags.Solitary | RoomFlags.NoRecall))
            {
                return Refuse(Failed);
            }

            if (HasAny(homeRoom, RoomFlags.NoRecall | RoomFlags.NewbiesOnly))
            {
                return Refuse(Failed);
            }

            // With level 30, a victim of level 35 or more is refused and one of level 34 passes.
            if (victim.Level >= level + GateLevelMargin)
            {
                return Refuse(Failed);
            }

            // A player victim of level 70 or above is refused whatever the casting level.
            if (!victim.IsNpc && victim.Level >= 70)
            {
                return Refuse(Failed);
            }

            if (victim.IsNpc && (victim.Immune & DamageFlags.Summon) != 0)
            {
                return Refuse(Failed);
            }

            // The random source is consumed only on this rung, so reordering the earlier rungs
            // changes when it advances.
            if (victim.IsNpc && SavingThrows.Saves(level, victim, DamageClass.None, random))
            {
                return Refuse(Failed);
            }

            var kingdom = caster.Kingdom;

            if (!victim.IsNpc && victim.Kingdom != kingdom)
            {
                return Refuse(Failed);
            }

            // The caster's own NoQuit state is checked only after every victim rung has passed,
            // which is why it has its own message.
            if (caster.IsAffectedBy(AffFlags.NoQuit))
            {
                return Refuse(NotNow);
            }

            // A mobile victim that gets this far is always refused here, so gate never succeeds on
            // a mobile; the message it sees depends on which earlier rung stops it first.
            if (victim.IsNpc)
            {
                return Refuse(OnlyPlayers);
            }

            // The room number is looked up again from the victim's position rather than taken from
            // victimRoom; RoomOf yields 0 when no room is found.
            if (!WorldRooms.TryCentreOf(RoomOf(victim), out var destination))
            {
                return Refuse(Failed);
            }

            return new FetchResult
            {
                Allowed = true,
                Traveller = caster,
                Destination = destination,
            };
        }

        /// <summary>
        /// The summon ladder - on success the victim travels to the caster's room centre.
        /// </summary>
        public static FetchResult Summon(Character caster, Character victim, int level, IRandomSource random)
        {
            if (caster == null || victim == null || random == null)
            {
                return Refuse(Failed);
            }

            // Summoning oneself fails like having no target at all.
            if (ReferenceEquals(caster, victim))
            {
                return Refuse(Failed);
            }

            if (!Where(caster, out var casterRoom))
            {
                return Refuse(Failed);
            }

            if (!Where(victim, out var victimRoom))
            {
                return Refuse(Failed);
            }

            // Summon also refuses when the caster stands in a safe room.
            if (HasAny(casterRoom, RoomFlags.Safe))
            {
                return Refuse(Failed);
            }

            if (HasAny(victimRoom, RoomFlags.Private | RoomFlags.Safe | RoomFlags.Solitary | RoomFlags.NoRecall))
            {
                return Refuse(Failed);
            }

            if (victim.IsNpc && (victim.ActFlags & ActFlags.Aggressive) != 0)
            {
                return Refuse(Failed);
            }

            // With level 30, a victim of level 33 or more is refused.
            if (victim.Level >= level + SummonLevelMargin)
            {
                return Refuse(Failed);
            }

            if (!victim.IsNpc && victim.Level > Character.MortalMaxLevel)
            {
                return Refuse(Failed);
            }

            // A victim who is fighting is refused, whether player or mobile.
            if (victim.Fighting != null)
            {
                return Refuse(Failed);
            }

            if (victim.IsNpc && (victim.Immune & DamageFlags.Summon) != 0)
            {
                return Refuse(Failed);
            }

            if (!victim.IsNpc && (victim.PlayerFlags & PlrFlags.NoSummon) != 0)
            {
                return Refuse(Failed);
            }

            if (victim.IsNpc && SavingThrows.Saves(level, victim, DamageClass.None, random))
            {
                return Refuse(Failed);
            }

            if (!victim.IsNpc && victim.Kingdom != caster.Kingdom)
            {
                return Refuse(Failed);
            }

            // Integer division: a caster of level 25 gives 12, so a mobile of level 13 is refused
            // and one of level 12 passes.
            if (victim.IsNpc && victim.Level > caster.Level / 2)
            {
                return Refuse(Failed);
            }

            // A NoQuit victim is checked last and gets a message naming the victim's state.
            if (victim.IsAffectedBy(AffFlags.NoQuit))
            {
                return Refuse(CannotBeSummoned);
            }

            if (!WorldRooms.TryCentreOf(RoomOf(caster), out var destination))
            {
                return Refuse(Failed);
            }

            return new FetchResult
            {
                Allowed = true,
                Traveller = victim,
                Destination = destination,
            };
        }

        /// <summary>
        /// Returns 0 when the position lies in no known room.
        /// </summary>
        private static int RoomOf(Character who)
        {
            // The room a character stands in is recovered from the world position.
            return WorldRooms.TryRoomAt(who.X, who.Y, out var number) ? number : 0;
        }

        /// <summary>
        /// On failure room is set to null. The result is true only when both the position lookup
        /// and the description succeed.
        /// </summary>
        private static bool Where(Character who, out RoomData room)
        {
            room = null;

            return WorldRooms.TryRoomAt(who.X, who.Y, out var number)
                && WorldRooms.TryDescribe(number, out room);
        }

        private static bool HasAny(RoomData room, RoomFlags flags)
        {
            // A null room counts as having no flags; the stored flags are a long, so the mask is
            // widened before testing.
            return room != null && (room.RoomFlags & (long)flags) != 0;
        }

        /// <summary>
        /// Whether the caster may reach the room - the imm-only, gods-only, heroes-only and
        /// newbies-only rungs.
        /// </summary>
        private static bool MaySee(Character caster, RoomData room)
        {
            var flags = (RoomFlags)room.RoomFlags;

            // Immortal here means trust above the mortal level cap, not character level.
            var immortal = Interpreter.TrustOf(caster) > Character.MortalMaxLevel;

            // ImpOnly rooms refuse every caster, immortals included.
            if ((flags & RoomFlags.ImpOnly) != 0)
            {
                return false;
            }

            if ((flags & RoomFlags.GodsOnly) != 0 && !immortal)
            {
                return false;
            }

            if ((flags & RoomFlags.HeroesOnly) != 0 && !immortal)
            {
                return false;
            }

            // A newbies-only room refuses a mortal caster above Teleport.NewbieLevel; a caster at
            // or below it passes.
            if ((flags & RoomFlags.NewbiesOnly) != 0 && caster.Level > Teleport.NewbieLevel && !immortal)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Traveller and Destination keep their default values on a refusal.
        /// </summary>
        private static FetchResult Refuse(string message)
        {
            return new FetchResult
            {
                Allowed = false,
                Refusal = message,
            };
        }
    }
}
