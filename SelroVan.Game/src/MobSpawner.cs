/*
 * Keeps up to MaxAlive mobs alive around the spawner, on the server only. Each frame, Update drops
 * dead or destroyed mobs from the alive list; while below the cap, it calls Spawn at most once per
 * IntervalSeconds. Spawn picks a random walkable point within Radius and builds a MobTemplate from
 * the inspector fields. It then creates the Character and the prefab instance, binds them, places
 * the object and network-spawns it. A missing prefab or CharacterView logs an error and disables
 * the component, so the error is not repeated each interval.
 */
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Flags;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Keeps a handful of monsters wandering somewhere, dying, and coming back.
    /// Nothing is placed by hand: a zone is a template and an area, and this
    /// fills the area.
    /// </summary>
    [AddComponentMenu("SelroVan/Mob Spawner")]
    public class MobSpawner : MonoBehaviour
    {
        [Header("Spawning")]
        public int MaxAlive = 4;

        [Tooltip("Seconds between spawns while below the cap.")]
        public float IntervalSeconds = 6f;

        [Tooltip("Mobs appear within this radius of the spawner.")]
        public float Radius = 6f;

        [Header("Prefab")]
        [Tooltip("Must carry NetworkIdentity, CharacterView and a NetworkTransform.")]
        public GameObject MobPrefab;

        [Header("Template")]
        public string MobName = "a small kobold";
        public int Level = 5;

        [Tooltip("ROM's ACT_* bits. Warrior/Thief/Cleric/Mage drive the derived stats.")]
        public ActFlags Act = ActFlags.Warrior;
        public Size Size = Size.Medium;

        [Header("Dice")]
        public int HitDiceNumber = 2;
        public int HitDiceType = 8;
        public int HitDiceBonus = 10;
        public int DamageDiceNumber = 1;
        public int DamageDiceType = 6;

        [Tooltip("Also the mob's damroll -- one number doing two jobs, as in ROM.")]
        public int DamageDiceBonus = 1;

        public int HitRoll = 2;
        public OffFlags Off;

        /// <summary>
        /// Only mobs this spawner created count toward its own MaxAlive; mobs from other spawners
        /// are ignored.
        /// </summary>
        private readonly List<CharacterView> alive = new List<CharacterView>();
        private float nextSpawnAt;

        private void Update()
        {
            // Clients never spawn; Mirror replicates the server's mobs to them.
            if (!NetworkServer.active)
            {
                return;
            }

            // A destroyed GameObject compares equal to null in Unity, so removed mobs are pruned
            // here as well as dead or unbound ones, and each freed slot can be refilled.
            alive.RemoveAll(v => v == null || v.Character == null || !v.Character.IsAlive);

            // The timer is not advanced while the spawner is full, so when a slot frees up after a
            // long wait, the refill happens on the very next frame. For example, with MaxAlive 4
            // and a full spawner for 30 s, one death brings an immediate respawn, and the next
            // spawn follows 6 s later.
            if (alive.Count >= MaxAlive)
            {
                return;
            }

            if (Time.time < nextSpawnAt)
            {
                return;
            }
            // The timer is set before Spawn, so a failed attempt, such as finding no open spot,
            // waits a full interval instead of retrying every frame.
            nextSpawnAt = Time.time + IntervalSeconds;

            Spawn();
        }

        private void Spawn()
        {
            if (MobPrefab == null)
            {
                Debug.LogError("[SelroVan] MobSpawner has no prefab; nothing to spawn.");
                enabled = false;
                return;
            }

            WorldGrid world = WorldGrid.Active;
            if (world == null)
            {
                return;
            }

            if (!TryFindOpenSpot(world, out Vector2 spot))
            {
                return;
            }

            MobTemplate template = BuildTemplate();
            Character mob = MobFactory.Create(
                template, CombatService.Active != null ? CombatService.Active.Random : new SystemRandomSource());
            mob.X = spot.x;
            mob.Y = spot.y;

            GameObject go = Instantiate(MobPrefab,
                new Vector3(spot.x, spot.y, 0f), Quaternion.identity);
            go.name = mob.Name;

            CharacterView view = go.GetComponent<CharacterView>();
            if (view == null)
            {
                Debug.LogError("[SelroVan] Mob prefab has no CharacterView.");
                Destroy(go);
                enabled = false;
                return;
            }

            view.Bind(mob);
            // Set before Spawn so the mob appears where it was placed.
            view.ApplyPositionToTransform();
            NetworkServer.Spawn(go);
            alive.Add(view);
        }

        /// <summary>
        /// A few tries for a walkable spot near the spawner. Generating a free
        /// cell randomly, rather than trusting transform.position, means no one
        /// hand-places spawners against the right kind of terrain.
        /// </summary>
        private bool TryFindOpenSpot(WorldGrid world, out Vector2 spot)
        {
            // Twelve samples inside a disc of Radius around the spawner. If none is walkable,
            // Spawn gives up until the next interval.
            for (int attempt = 0; attempt < 12; attempt++)
            {
                Vector2 candidate = (Vector2)transform.position
                                    + Random.insideUnitCircle * Radius;
                if (world.Grid.IsWalkable(candidate.x, candidate.y))
                {
                    spot = candidate;
                    return true;
                }
            }

            spot = default;
            return false;
        }

        private MobTemplate BuildTemplate()
        {
            // Sex and the 1d4 mana roll are fixed, whatever the inspector says.
            return new MobTemplate
            {
                ShortDescription = MobName,
                Level = Level,
                Act = Act,
                Off = Off,
                Size = Size,
                Sex = Sex.Male,
                Hit = new DiceRoll(HitDiceNumber, HitDiceType, HitDiceBonus),
                Mana = new DiceRoll(1, 4, 0),
                Damage = new DiceRoll(DamageDiceNumber, DamageDiceType, DamageDiceBonus),
                HitRoll = HitRoll,
                DamageTypeIndex = 0, // DAM_NONE
            };
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1f, 0.6f, 0.2f, 0.6f);
            // Draws the spawn radius in the editor when the spawner is selected.
            Gizmos.DrawWireSphere(transform.position, Radius);
        }
    }
}
