/*
 * Builds the travel spell entries (word of recall, teleport, gate, summon, portal, nexus) as
 * SkillEffectEntry values whose Effect hands the attempt to a private handler. Each handler starts
 * from SkillOutcomes.New() and returns it at once when the attempt has no user. It then asks a
 * movement helper (Fetching, Gateway, Teleport, Recall) whether the trip is allowed, and turns a
 * refusal into a notice to the caster. Handlers that move someone do not move them: they set
 * Relocation to the traveller and destination coordinates for the caller to apply. Portal and
 * nexus instead put catalog item 25 on the ground with a destination and a timer.
 */
using System.Collections.Generic;

using SelroVan.Rules.Admin;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Movement;
using SelroVan.Rules.World;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The spells that take a character somewhere else.
    /// </summary>
    public static class TravelSpells
    {
        /// <summary>
        /// Nexus refuses to reach someone who is not in your kingdom.
        /// </summary>
        public const string NexusOnlyPeople = "You can only nexus to players in your kingdom.";

        /// <summary>
        /// The spell wants a warp stone and the caster has none.
        /// </summary>
        public const string LacksComponent = "You lack the proper component for this spell.";

        /// <summary>
        /// The spell draws upon the stone rather than merely wielding it.
        /// </summary>
        public const string DrawsUpon = "You draw upon the power of $p.";

        /// <summary>
        /// The stone is gone when the spell is done.
        /// </summary>
        public const string Flares = "It flares brightly and vanishes!";

        /// <summary>
        /// Where the caster is sent back to.
        /// </summary>
        public static SkillEffectEntry WordOfRecallEntry => new SkillEffectEntry
        {
            Name = "word of recall",
            Effect = attempt => WordOfRecall(attempt),
        };

        /// <summary>
        /// Send the caster, or a target, somewhere else.
        /// </summary>
        public static SkillEffectEntry TeleportEntry => new SkillEffectEntry
        {
            Name = "teleport",
            Effect = attempt => Teleport(attempt),
        };

        /// <summary>
        /// Go to someone.
        /// </summary>
        public static SkillEffectEntry GateEntry => new SkillEffectEntry
        {
            Name = "gate",
            Effect = attempt => Gate(attempt),
        };

        /// <summary>
        /// Bring someone to the caster.
        /// </summary>
        public static SkillEffectEntry SummonEntry => new SkillEffectEntry
        {
            Name = "summon",
            Effect = attempt => Summon(attempt),
        };

        /// <summary>
        /// Everything is decided by Fetching.Gate; the traveller and destination are whatever its
        /// result names, passed on through Travelled.
        /// </summary>
        private static SkillOutcome Gate(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character? caster = attempt.User;
            if (caster == null) return outcome;

            FetchResult result = Fetching.Gate(caster, attempt.Target, attempt.Level, attempt.Random);
            return Travelled(outcome, caster, result);
        }

        /// <summary>
        /// Same shape as Gate, plus a notice to the summoned character when the fetch is allowed.
        /// </summary>
        private static SkillOutcome Summon(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character? caster = attempt.User;
            if (caster == null) return outcome;

            FetchResult result = Fetching.Summon(caster, attempt.Target, attempt.Level, attempt.Random);

            // The summoned find out as they arrive, whoever cast it.
            if (result.Allowed && result.Traveller != null)
            {
                // This notice is queued before Travelled runs, so an allowed summon ends with it
                // in the outcome alongside the relocation.
                outcome.Messages.Add(new AddressedMessage(
                    result.Traveller,
                    GameMessage.Combat(MessageKind.Notice,
                        $"{Identity.Describe(result.Traveller, caster).Text} has summoned you!")));
            }

            return Travelled(outcome, caster, result);
        }

        /// <summary>
        /// Open a portal to a character.
        /// </summary>
        public static SkillEffectEntry PortalEntry => new SkillEffectEntry
        {
            Name = "portal",
            Effect = attempt => Portal(attempt),
        };

        /// <summary>
        /// An object, not a trip, so the caster moves nowhere.
        /// </summary>
        public static SkillEffectEntry NexusEntry => new SkillEffectEntry
        {
            Name = "nexus",
            Effect = attempt => Nexus(attempt),
        };

        /// <summary>
        /// How long a nexus portal lasts: one plus one per ten levels of
        /// the caster.
        /// </summary>
        public static int NexusTimerFor(int level) => 1 + level / 10;

        /// <summary>
        /// Unlike Portal, this needs a random source, can find its target by name, and creates up
        /// to two portals sharing one timer.
        /// </summary>
        private static SkillOutcome Nexus(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character? caster = attempt.User;
            if (caster == null || attempt.Random == null) return outcome;

            // Without a target, look one up by name.
            Character? target = attempt.Target;
            if (target == null && !string.IsNullOrWhiteSpace(attempt.Argument))
            {
                // The trimmed argument is searched among everyone Population holds, not only those
                // nearby.
                target = WorldLocator.Find(attempt.Argument.Trim(), Population.EveryoneOrEmpty());
            }

            // && binds tighter than ||, so there are three reasons to fail: no target; the room
            // lookup succeeds and the caster's room has flag bit 1024 set; or a player target
            // Hostility counts as an enemy. NPC targets skip the hostility test, and a failed room
            // lookup lets the cast go on. casterVnum is filled here and used again for the return
            // portal.
            if (target == null
                || WorldRooms.TryRoomAt(caster.X, caster.Y, out int casterVnum)
                   && WorldRooms.TryDescribe(casterVnum, out RoomData? casterRoom)
                   && casterRoom != null && (casterRoom.RoomFlags & 1024L) != 0L
                || !target.IsNpc && Hostility.AreEnemies(caster, target))
            {
                return Refused(outcome, caster, "You failed.");
            }

            var result = Gateway.Cast(caster, target, attempt.Level, attempt.Random);
            if (!result.Allowed)
            {
                // Gateway's kingdom refusal is swapped for nexus wording by exact text match; any
                // other refusal passes through unchanged, so a change to Gateway's wording stops
                // the swap.
                return Refused(outcome, caster,
                    result.Refusal == "You can only portal to people in your kingdom." ? NexusOnlyPeople : result.Refusal);
            }

            // Those trusted above seventy need no component; everyone else
            // must hold a warp stone.
            bool immortal = Interpreter.TrustOf(caster) > Character.MortalMaxLevel;
            Item? worn = caster.WornAt(WearLocation.Hold);
            // A stone only counts if it sits in the Hold slot, has a template and is of type
            // WarpStone.
            bool hasStone = worn?.Template != null && worn.Type == ItemType.WarpStone;

            if (!immortal && !hasStone)
            {
                return Refused(outcome, caster, LacksComponent);
            }

            // This tests hasStone, not immortality, so a high-trust caster holding a stone still
            // spends it.
            if (hasStone && worn != null)
            {
                outcome.Messages.Add(new AddressedMessage(caster,
                    GameMessage.System(Act.Render(DrawsUpon, caster, null, caster, null, null, worn))));
                outcome.Messages.Add(new AddressedMessage(caster, GameMessage.System(Flares)));

                // The stone is consumed.
                Equipment.Remove(caster, worn);
                // The stone leaves both the equipment slot and the inventory.
                caster.Inventory.Remove(worn);
            }

            // One plus level over ten, by integer division: level 35 gives 1 + 3 = 4, level 9
            // gives 1. Both portals get this value.
            int timer = NexusTimerFor(attempt.Level);

            Item? casterPortal = ItemCatalog.Create(25);
            // If the catalog yields nothing, the stone is already gone and the outcome returns
            // without Succeeded set.
            if (casterPortal == null) return outcome;
            casterPortal.PortalTo = result.Destination;
            casterPortal.Timer = timer;
            // The first portal stands at the caster's coordinates and leads to the destination
            // Gateway chose.
            Ground.Put(casterPortal, caster.X, caster.Y);

            outcome.Succeeded = true;
            outcome.Messages.Add(new AddressedMessage(caster,
                GameMessage.System("A portal rises up before you.")));

            // Everyone nearby sees a portal appear.
            IReadOnlyList<Character> nearby = attempt.Nearby ?? new List<Character>();
            // A null Nearby list counts as empty; the caster already had their own message and is
            // skipped.
            foreach (Character character in nearby)
            {
                if (character == null || ReferenceEquals(character, caster)) continue;
                outcome.Messages.Add(new AddressedMessage(character,
                    GameMessage.System("A portal rises up from the ground.")));
            }

            // When the destination is the caster's own room vnum, no return portal is made.
            if (result.Destination == casterVnum) return outcome;

            // The one at the target, reaching back to the caster, visible
            // only to those standing within six paces of the target.
            Item? targetPortal = ItemCatalog.Create(25);
            if (targetPortal == null) return outcome;
            targetPortal.PortalTo = casterVnum;
            targetPortal.Timer = timer;
            // The return portal stands at the target's coordinates and leads back to the caster's
            // room vnum.
            Ground.Put(targetPortal, target.X, target.Y);

            // This scans everyone, not attempt.Nearby, keeping those within 6 of the target; the
            // caster is skipped even when standing there.
            foreach (Character character in Population.EveryoneOrEmpty())
            {
                if (character == null || ReferenceEquals(character, caster)) continue;
                if (!AreaEffect.Within(target, character, 6f)) continue;
                outcome.Messages.Add(new AddressedMessage(character,
                    GameMessage.System("A portal rises up from the ground.")));
            }

            return outcome;
        }

        /// <summary>
        /// Adds the refusal as a notice to the caster and returns the same outcome without touching
        /// Succeeded.
        /// </summary>
        private static SkillOutcome Refused(SkillOutcome outcome, Character caster, string refusal)
        {
            outcome.Messages.Add(new AddressedMessage(caster,
                GameMessage.Combat(MessageKind.Notice, refusal)));
            return outcome;
        }

        /// <summary>
        /// A single portal at the caster: the timer comes from Gateway rather than NexusTimerFor,
        /// and there is no component, room-flag or hostility check here.
        /// </summary>
        private static SkillOutcome Portal(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character? caster = attempt.User;
            if (caster == null) return outcome;

            var gateway = Gateway.Cast(caster, attempt.Target, attempt.Level, attempt.Random);
            if (!gateway.Allowed)
            {
                outcome.Messages.Add(new AddressedMessage(caster,
                    GameMessage.Combat(MessageKind.Notice, gateway.Refusal)));
                return outcome;
            }

            // A failed creation returns the outcome with no message and Succeeded left as it was.
            Item? portal = ItemCatalog.Create(25);
            if (portal == null) return outcome;
            portal.PortalTo = gateway.Destination;
            portal.Timer = gateway.Timer;
            Ground.Put(portal, caster.X, caster.Y);

            outcome.Succeeded = true;
            outcome.Messages.Add(new AddressedMessage(caster,
                GameMessage.System("A portal rises up before you.")));
            return outcome;
        }

        /// <summary>
        /// Shared by Gate and Summon. A refusal becomes a notice to the caster; otherwise
        /// Relocation names the result's traveller, who may not be the caster.
        /// </summary>
        private static SkillOutcome Travelled(SkillOutcome outcome, Character caster, FetchResult result)
        {
            if (!result.Allowed)
            {
                outcome.Messages.Add(new AddressedMessage(caster,
                    GameMessage.Combat(MessageKind.Notice, result.Refusal)));
                return outcome;
            }

            outcome.Succeeded = true;
            outcome.Relocation = (result.Traveller, result.Destination.X, result.Destination.Y);
            return outcome;
        }

        /// <summary>
        /// With no target the caster teleports themselves; the caller performs the move from
        /// Relocation.
        /// </summary>
        private static SkillOutcome Teleport(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character? caster = attempt.User;
            if (caster == null) return outcome;

            Character traveller = attempt.Target ?? caster;
            var result = Movement.Teleport.Spell(caster, traveller, attempt.Level, attempt.Random);
            if (!result.Allowed)
            {
                outcome.Messages.Add(new AddressedMessage(caster,
                    GameMessage.Combat(MessageKind.Notice, result.Refusal)));
                return outcome;
            }

            // Only someone moved by another's spell is told they were teleported.
            if (!ReferenceEquals(traveller, caster))
            {
                outcome.Messages.Add(new AddressedMessage(traveller,
                    GameMessage.Combat(MessageKind.Notice, "You have been teleported!")));
            }

            outcome.Succeeded = true;
            outcome.Relocation = (traveller, result.Destination.X, result.Destination.Y);
            return outcome;
        }

        /// <summary>
        /// Recall's message, refusal or not, goes to the traveller rather than to the caster.
        /// </summary>
        private static SkillOutcome WordOfRecall(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character? caster = attempt.User;
            if (caster == null) return outcome;

            Character traveller = attempt.Target ?? caster;
            var result = Recall.Spell(caster, traveller);

            if (result.Message != null)
            {
                outcome.Messages.Add(new AddressedMessage(traveller,
                    GameMessage.Combat(MessageKind.Notice, result.Message)));
            }

            if (!result.Allowed) return outcome;

            // Stamina is written back only on the allowed path, and only to the Spender Recall
            // names, using the value Recall worked out.
            if (result.Spender != null) result.Spender.Stamina = result.StaminaAfter;
            outcome.Succeeded = true;
            outcome.Relocation = (traveller, result.Destination.X, result.Destination.Y);
            return outcome;
        }
    }
}
