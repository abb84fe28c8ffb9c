using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Movement;
using SelroVan.Rules.Npc;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// ROM's mobile_update, driven on the server: on a pulse, an idle ACT_AGGRESSIVE
    /// creature that can see a player walks up and fights the one it picks;
    /// otherwise it wanders near its home.
    /// </summary>
    [AddComponentMenu("SelroVan/NPC Behaviour")]
    [RequireComponent(typeof(CharacterView))]
    public class NpcBehaviour : MonoBehaviour
    {
        [Tooltip("Seconds between behaviour decisions. ROM's PULSE_MOBILE is 4.")]
        public float PulseSeconds = 4f;

        [Tooltip("How far a monster notices players from.")]
        public float NoticeRange = 6f;

        [Tooltip("How far a wandering step travels.")]
        public float StepDistance = 1.5f;

        private CharacterView view;
        private Vector2 home;
        private float nextPulseAt;

        private Vector2? destination;

        // walking toward the fight, and who it is against
        private Character closingOn;

        private readonly PathWalker walker = new PathWalker();

        /// <summary>The room this monster was last seen in, for RoomTransitions.</summary>
        private int lastRoom = RoomTransitions.Nowhere;
        private readonly List<Character> nearby = new List<Character>();

        private void Awake()
        {
            view = GetComponent<CharacterView>();
        }

        /// <summary>
        /// Puts a monster somewhere else and makes that its home.
        /// </summary>
        public void Teleport(float x, float y)
        {
            Character self = view != null ? view.Character : null;
            if (self != null)
            {
                self.X = x;
                self.Y = y;
            }
            transform.position = new Vector3(x, y, transform.position.z);
            if (self != null) RoomTransitions.Notice(self, x, y, ref lastRoom);

            destination = null;
            walker.Reset();
            home = new Vector2(x, y);
        }

        private void Start()
        {
            home = transform.position;
            // Stagger, or every monster in a room thinks at the same frame.
            nextPulseAt = Time.time + Random.Range(0f, PulseSeconds);
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            if (view == null || view.Character == null)
            {
                return;
            }

            Character self = view.Character;
            // Only NPCs are driven here, so a player character bound to the same view is left
            // alone.
            if (!self.IsNpc)
            {
                return;
            }

            // Movement and the engage check run every frame; only the decision step waits for the
            // pulse.
            MoveTowardDestination(self);
            TryEngageWhenClose(self);

            if (Time.time < nextPulseAt)
            {
                return;
            }
            nextPulseAt = Time.time + PulseSeconds;

            Pulse(self);
        }

        private void Pulse(Character self)
        {
            IRandomSource random = CombatService.Active != null ? CombatService.Active.Random : null;
            if (random == null)
            {
                return;
            }

            // A delay a program set counts down by pulses and runs the delay program when it runs
            // out; on any other pulse the random program may run.
            if (self.MobProgDelay > 0 && --self.MobProgDelay <= 0)
            {
                MobProgService.Fire(self, MobTrigger.Delay);
            }
            else
            {
                MobProgService.Fire(self, MobTrigger.Random);
            }

            // Aggression comes first; a monster that aggresses does not also wander on that pulse.
            if (TryAggress(self, random))
            {
                return;
            }

            TryWander(self, random);
        }

        private bool TryAggress(Character self, IRandomSource random)
        {
            if (!Aggression.CanAggress(self))
            {
                return false;
            }
            if (!Aggression.RollsToAct(random))
            {
                return false;
            }

            // The nearby list is reused between pulses, so it is cleared and rebuilt each time
            // rather than allocated.
            GatherNearbyPlayers();
            if (nearby.Count == 0)
            {
                return false;
            }

            Character victim = Aggression.ChooseVictim(self, nearby, random);
            if (victim == null)
            {
                return false;
            }

            CharacterView foe = CharacterRegistry.ViewFor(victim);
            if (foe == null)
            {
                return false;
            }

            if (CombatService.Active == null)
            {
                return false;
            }

            // Walk first, fight when there.
            closingOn = victim;
            // The destination is the victim's position right now. The chase follows the target
            // only once Fighting is set.
            destination = foe.transform.position;
            TryEngageWhenClose(self);
            return true;
        }

        /// <summary>
        /// Starts the fight only once the walk has brought the creature close
        /// enough to its victim.
        /// </summary>
        private void TryEngageWhenClose(Character self)
        {
            if (closingOn == null)
            {
                return;
            }

            // Already in a fight, perhaps one the victim started, so the plan to close in is
            // dropped.
            if (self.Fighting != null)
            {
                closingOn = null;
                return;
            }

            CombatService combat = CombatService.Active;
            if (combat == null)
            {
                return;
            }

            CharacterView foe = CharacterRegistry.ViewFor(closingOn);
            if (foe == null || !closingOn.IsAlive)
            {
                closingOn = null;
                return;
            }

            // DisengageRange doubles as the range at which a fight may begin, so a fight is never
            // started from further than it would end.
            if (Vector3.Distance(transform.position, foe.transform.position) > combat.DisengageRange)
            {
                return;
            }

            // A refused engage keeps closingOn, so the attempt is repeated each frame while in
            // range.
            if (combat.TryEngage(view, foe))
            {
                closingOn = null;
            }
        }

        private void GatherNearbyPlayers()
        {
            nearby.Clear();
            // Squared range avoids a square root: NoticeRange 6 compares sqrMagnitude against 36.
            float range2 = NoticeRange * NoticeRange;
            Vector3 at = transform.position;

            foreach (CharacterView other in CharacterRegistry.All)
            {
                if (other == null || other.Character == null)
                {
                    continue;
                }
                if (other.Character.IsNpc)
                {
                    continue;
                }
                // This distance includes z, unlike LootInput's reach check.
                if ((other.transform.position - at).sqrMagnitude > range2)
                {
                    continue;
                }
                nearby.Add(other.Character);
            }
        }

        private void TryWander(Character self, IRandomSource random)
        {
            WorldGrid world = WorldGrid.Active;
            if (world == null)
            {
                return;
            }

            // Wander targets are picked around home, not the current spot, so the monster stays
            // near where it began.
            if (!Roaming.TryPickDestination(self, world.Grid, random,
                    home.x, home.y, StepDistance, out float x, out float y))
            {
                return;
            }

            destination = new Vector2(x, y);
        }

        private void MoveTowardDestination(Character self)
        {
            // a fighter chases the thing it is fighting
            if (self.Fighting != null)
            {
                CharacterView foe = CharacterRegistry.ViewFor(self.Fighting);
                // A fighter whose foe has no view loses its destination and stops.
                destination = foe != null
                    ? (Vector2?)foe.transform.position
                    : null;
            }

            if (destination == null)
            {
                return;
            }

            Vector2 here = new Vector2(self.X, self.Y);
            Vector2 there = destination.Value;

            // Within 0.1 units counts as arrived, so the last fraction of a step never leaves it
            // hovering.
            if (Vector2.Distance(here, there) <= 0.1f)
            {
                destination = null;
                return;
            }

            WorldGrid world = WorldGrid.Active;
            if (world == null)
            {
                return;
            }

            if (!walker.Steer(world.Grid, self.X, self.Y, there.x, there.y,
                    Time.time, out float toX, out float toY))
            {
                // A dead end: give the idea up rather than stand at it.
                destination = null;
                walker.Reset();
                return;
            }

            // 0.45 is passed to TryStep with the grid and the movement affects; its meaning is
            // defined in MovementRules.
            if (!MovementRules.TryStep(world.Grid,
                    self.X, self.Y, toX, toY, Time.deltaTime, self.AffectedBy,
                    out float nextX, out float nextY, 0.45f))
            {
                // A blocker in the way. Say so, so the walker can pick another
                // direction next time rather than banging on this one.
                walker.Blocked();
                // A chasing fighter keeps its destination when blocked, so it keeps trying to
                // reach the foe.
                if (self.Fighting == null)
                {
                    destination = null;
                }
                return;
            }

            walker.Moved();

            // The character's coordinates and the transform are updated together, so rules code
            // and the scene agree.
            self.X = nextX;
            self.Y = nextY;

            transform.position = new Vector3(nextX, nextY, transform.position.z);
            RoomTransitions.Notice(self, nextX, nextY, ref lastRoom);
        }
    }
}
