using System.Collections.Generic;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Draws a projectile travelling to its target — and draws nothing else. The hit,
    /// damage and death all stay where the server resolved them; this only answers
    /// "why did that NPC drop without swinging", which the client used to get wrong
    /// because the wire carries no ranged cue and an arrow's animation never played.
    /// </summary>
    [AddComponentMenu("SelroVan/Projectile Layer")]
    public class ProjectileLayer : MonoBehaviour
    {
        public static ProjectileLayer Active { get; private set; }
        /// <summary>
        /// Every shot lasts 0.15s however far it travels, so long shots move faster on screen.
        /// </summary>
        public const float FlightSeconds = 0.15f;

        /// <summary>One piece of art per key, matched case-insensitively. Anything
        /// unmatched falls to the "default" entry.</summary>
        [System.Serializable]
        public struct ProjectileArt { public string key; public Sprite sprite; }

        /// <summary>
        /// Starts as an empty array so Lookup can iterate without a null check.
        /// </summary>
        [SerializeField] private ProjectileArt[] art = System.Array.Empty<ProjectileArt>();

        /// <summary>Replaces the art catalogue; null leaves it empty.</summary>
        public void SetArt(ProjectileArt[] catalogue)
        {
            art = catalogue ?? System.Array.Empty<ProjectileArt>();
        }

        public const string DefaultKey = "default";
        /// <summary>
        /// Shots are pooled: retired ones go to spare and are reused, so firing does not create new
        /// objects once the pool has grown.
        /// </summary>
        private readonly List<Shot> flying = new List<Shot>();
        private readonly Stack<Shot> spare = new Stack<Shot>();

        private class Shot
        {
            public GameObject Root;
            public SpriteRenderer Renderer;
            public Vector3 From;
            public Transform Target;
            public Vector3 LastKnown;     // where it was, if the target has gone
            public float StartedAt;

            /// <summary>
            /// Falls back to LastKnown once the target transform is destroyed.
            /// </summary>
            public Vector3 Destination => Target != null ? Target.position : LastKnown;
        }

        private void Awake() { Active = this; }
        private void OnDestroy() { if (Active == this) Active = null; }

        /// <summary>Fire a shot with the named art (falling back to the default).</summary>
        public void Fire(string skillName, Vector3 from, Transform target, Vector3 fallback)
        {
            Sprite sprite = ArtFor(skillName);
            // With no match and no "default" entry, nothing is drawn; the shot is skipped.
            if (sprite == null) return;

            Shot shot = spare.Count > 0 ? spare.Pop() : Build();
            shot.From = from;
            shot.Target = target;
            // With no target, the caller's fallback point is the destination for the whole flight.
            shot.LastKnown = target != null ? target.position : fallback;
            shot.StartedAt = Time.time;
            shot.Renderer.sprite = sprite;
            // The sprite faces the way it travels, decided once at launch.
            shot.Renderer.flipX = shot.Destination.x < from.x;
            shot.Root.transform.position = from;
            shot.Root.SetActive(true);
            flying.Add(shot);
        }

        private Shot Build()
        {
            // Built at runtime: a projectile with no collider and no behaviour of its
            // own — it is graphics only.
            GameObject root = new GameObject("Projectile");
            root.transform.SetParent(transform, false);
            var renderer = root.AddComponent<SpriteRenderer>();
            renderer.sortingOrder = 100; // over the avatars, every one of them
            root.SetActive(false);
            return new Shot { Root = root, Renderer = renderer };
        }

        private void Update()
        {
            // Walks backwards so RemoveAt does not skip the next shot.
            for (int i = flying.Count - 1; i >= 0; i--)
            {
                Shot shot = flying[i];
                // t goes from 0 to 1 over the flight: 0.075s in, t = 0.5 and the shot is halfway.
                float t = (Time.time - shot.StartedAt) / FlightSeconds;
                if (t >= 1f) { Retire(shot); flying.RemoveAt(i); continue; }

                // Re-aim each frame while the target still exists, so a strafing target
                // is crossed rather than passed. Held in LastKnown if it has gone.
                Vector3 destination = shot.Destination;
                // Kept each frame so a target destroyed mid-flight leaves the shot heading to its
                // last position.
                shot.LastKnown = destination;
                shot.Root.transform.position = Vector3.Lerp(shot.From, destination, t);
            }
        }

        private void Retire(Shot shot)
        {
            shot.Root.SetActive(false);
            // Drops the reference so a pooled shot does not keep a destroyed target alive.
            shot.Target = null;
            spare.Push(shot);
        }

        public Sprite ArtFor(string skillName)
        {
            Sprite exact = Lookup(skillName);
            return exact != null ? exact : Lookup(DefaultKey);
        }

        private Sprite Lookup(string key)
        {
            // Null or empty keys never match, so a missing skill name falls to the default art.
            if (string.IsNullOrEmpty(key)) return null;
            foreach (var entry in art)
                if (string.Equals(entry.key, key, System.StringComparison.OrdinalIgnoreCase))
                    return entry.sprite;
            return null;
        }
    }
}
