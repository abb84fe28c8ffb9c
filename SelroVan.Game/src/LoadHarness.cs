using System.Globalization;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using SelroVan.Rules;
using SelroVan.Rules.Flags;

namespace SelroVan.Game
{
    /// <summary>
    /// Synthetic players spread over the world or piled in one place, to find out
    /// what the server costs as they grow.
    ///
    /// Bots are ordinary spawned networked objects: the observer checks, the message
    /// building and the byte counts all apply to them exactly as they would to a
    /// player, which is the point. Each sample is logged and, when a path is set,
    /// written to a CSV.
    /// </summary>
    [AddComponentMenu("SelroVan/Load Harness (measurement)")]
    public class LoadHarness : MonoBehaviour
    {
        public enum Placement
        {
            /// <summary>Spread over the whole world grid.</summary>
            World,
            /// <summary>All in one place: the worst case for observer checks and messages.</summary>
            Cluster,
        }

        [Tooltip("Synthetic characters to spawn. 0 disables everything here.")]
        public int Bots;

        [Tooltip("Spread them over the world, or pile them into one place.")]
        public Placement Spread = Placement.World;

        [Tooltip("Seconds between samples.")]
        public float SampleSeconds = 1f;

        [Tooltip("CSV to write, or empty for log output only.")]
        public string CsvPath;

        [Tooltip("Prefab for a bot. The mob prefab: NetworkIdentity, CharacterView, NetworkTransform.")]
        public GameObject BotPrefab;

        public float BotSpeed = 4f;

        public float ClusterRadius = 8f;

        private readonly List<CharacterView> bots = new List<CharacterView>();
        private readonly List<Vector2> headings = new List<Vector2>();

        // Bytes out in the current window, counted from outgoing message events.
        private long bytesOutInWindow;
        private float nextSampleAt;
        private float windowStartedAt;
        private float worstFrameMs;
        private int framesInWindow;
        private StreamWriter csv;

        private void OnEnable()
        {
            NetworkDiagnostics.OutMessageEvent += OnOut;
        }

        private void OnDisable()
        {
            NetworkDiagnostics.OutMessageEvent -= OnOut;
        }

        private void OnOut(NetworkDiagnostics.MessageInfo info)
        {
            // An event may cover several identical messages, so bytes are multiplied by their
            // count; long keeps a busy window from overflowing.
            bytesOutInWindow += (long)info.bytes * info.count;
        }

        private void Start()
        {
            // Clients and a zero count do nothing; disabling stops Update as well.
            if (!NetworkServer.active || Bots <= 0)
            {
                enabled = false;
                return;
            }
            // SpawnBots may itself disable the component; sampling is then skipped by Update not
            // running.
            SpawnBots();
            OpenCsv();
            // Unscaled time, so a changed time scale does not stretch the sampling window.
            windowStartedAt = Time.unscaledTime;
            nextSampleAt = Time.unscaledTime + SampleSeconds;
            Debug.Log($"[SelroVan] Load harness: {bots.Count} bot(s), spread {Spread}, sampling every "
                + $"{SampleSeconds}s{(csv != null ? ", writing " + CsvPath : "")}.");
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            // Bots move on scaled frame time, like gameplay, while the measurement uses unscaled
            // time.
            MoveBots(Time.deltaTime);

            // unscaledDeltaTime is the frame's own time, what a player feels as
            // hitch - not smoothed over FPS.
            float ms = Time.unscaledDeltaTime * 1000f;
            if (ms > worstFrameMs)
            {
                worstFrameMs = ms;
            }
            framesInWindow++;

            if (Time.unscaledTime < nextSampleAt)
            {
                return;
            }
            // All window counters reset together after each sample, so every row covers exactly
            // one window.
            Sample();
            bytesOutInWindow = 0;
            worstFrameMs = 0;
            framesInWindow = 0;
            windowStartedAt = Time.unscaledTime;
            nextSampleAt = Time.unscaledTime + SampleSeconds;
        }

        private void Sample()
        {
            // A floor on the span keeps rates finite if a sample lands on the same instant as the
            // window start.
            float span = Mathf.Max(0.0001f, Time.unscaledTime - windowStartedAt);

            // Observers per object, so the cost of a crowd is visible: O(n^2) in
            // connections when the whole world is one square.
            int observers = 0;
            foreach (KeyValuePair<uint, NetworkIdentity> pair in NetworkServer.spawned)
            {
                if (pair.Value != null)
                {
                    // Summed over every spawned object, bots included: 100 bots in one cluster
                    // with 100 observers each give 10000.
                    observers += pair.Value.observers.Count;
                }
            }

            int connections = NetworkServer.connections.Count;
            int spawned = NetworkServer.spawned.Count;
            // Per second: 50000 bytes over a 2 s window is 25000 B/s.
            double bytesPerSec = bytesOutInWindow / span;
            // Zero when no frame ran this window, rather than a division by zero.
            float frameMs = framesInWindow > 0 ? span * 1000f / framesInWindow : 0f;
            double bytesPerConn = connections > 0 ? bytesPerSec / connections : 0;

            Debug.Log(string.Format(CultureInfo.InvariantCulture,
                "[SelroVan] load bots={0} conns={1} spawned={2} observers={3} out={4:N0} B/s "
                + "({5:N0} B/s per conn) frame={6:F2}ms worst={7:F2}ms",
                bots.Count, connections, spawned, observers, bytesPerSec,
                bytesPerConn, frameMs, worstFrameMs));

            // Invariant culture keeps the decimal point a dot, so commas only ever separate
            // columns.
            csv?.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "{0:F1},{1},{2},{3},{4},{5},{6:F0},{7:F0},{8:F3},{9:F3}",
                Time.unscaledTime, bots.Count, Spread, connections, spawned, observers,
                bytesPerSec, bytesPerConn, frameMs, worstFrameMs));
            // Flushed every sample so the file is usable even if the process is killed.
            csv?.Flush();
        }

        private void OpenCsv()
        {
            if (string.IsNullOrWhiteSpace(CsvPath))
            {
                return;
            }
            try
            {
                // A relative path resolves against the working directory the
                // server was launched from.
                string full = Path.GetFullPath(CsvPath);
                string dir = Path.GetDirectoryName(full);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Overwrites any earlier file; the header is written once at the start.
                csv = new StreamWriter(CsvPath, append: false, System.Text.Encoding.UTF8);
                csv.WriteLine("seconds,bots,spread,connections,spawned,observers,"
                    + "bytesOutPerSec,bytesOutPerSecPerConn,frameMsMean,frameMsWorst");
            }
            catch (IOException e)
            {
                Debug.LogWarning($"[SelroVan] Load harness could not open '{CsvPath}': {e.Message}. Logging only.");
                csv = null;
            }
        }

        private void OnDestroy()
        {
            csv?.Flush();
            csv?.Dispose();
            csv = null;
        }

        private void SpawnBots()
        {
            if (BotPrefab == null)
            {
                Debug.LogError("[SelroVan] Load harness has no bot prefab; measuring nothing.");
                enabled = false;
                return;
            }
            WorldGrid world = WorldGrid.Active;
            if (world == null)
            {
                Debug.LogError("[SelroVan] Load harness needs a WorldGrid to place bots on.");
                enabled = false;
                return;
            }

            // The middle of the world grid, where a cluster gathers.
            float cx = world.Origin.x + (world.Width - 1) * world.CellSize * 0.5f;
            float cy = world.Origin.y + (world.Height - 1) * world.CellSize * 0.5f;
            Vector2 centre = new Vector2(cx, cy);

            // Up to Bots characters; ones with no walkable spot or no CharacterView are skipped,
            // so the count may be lower.
            for (int i = 0; i < Bots; i++)
            {
                if (!TryPlace(world, centre, out Vector2 where))
                {
                    continue; // no walkable square found; acceptable in a tiny world
                }

                // MobFactory gives every character its stats. Each bot gets its own
                // name.
                Character c = MobFactory.Create(BotTemplate(i), new SystemRandomSource());
                c.X = where.x;
                c.Y = where.y;

                var go = Instantiate(BotPrefab, new Vector3(where.x, where.y, 0f), Quaternion.identity);
                go.name = c.Name;
                var view = go.GetComponent<CharacterView>();
                if (view == null)
                {
                    Destroy(go);
                    continue;
                }
                // A bot is not a mob with a brain.
                var brain = go.GetComponent<NpcBehaviour>();
                if (brain != null)
                {
                    // Disabled so only MoveBots drives the bot.
                    brain.enabled = false;
                }
                // Bind before positioning and Spawn, so the first sync already carries the bot's
                // place.
                view.Bind(c);
                view.ApplyPositionToTransform();
                NetworkServer.Spawn(go);
                bots.Add(view);
                // Headings run parallel to bots by index; both lists are only appended together.
                headings.Add(Random.insideUnitCircle.normalized);
            }
        }

        private bool TryPlace(WorldGrid world, Vector2 centre, out Vector2 spot)
        {
            // At most 24 random tries per bot before giving up on a spot.
            for (int attempt = 0; attempt < 24; attempt++)
            {
                // World placement spans from origin to the last cell's origin, matching the centre
                // reckoning.
                Vector2 candidate = Spread == Placement.Cluster
                    ? centre + Random.insideUnitCircle * ClusterRadius
                    : new Vector2(
                        world.Origin.x + Random.value * (world.Width - 1) * world.CellSize,
                        world.Origin.y + Random.value * (world.Height - 1) * world.CellSize);
                if (world.Grid.IsWalkable(candidate.x, candidate.y))
                {
                    spot = candidate;
                    return true;
                }
            }
            spot = default;
            return false;
        }

        private void MoveBots(float deltaSeconds)
        {
            WorldGrid world = WorldGrid.Active;
            if (world == null)
            {
                return;
            }
            for (int i = 0; i < bots.Count; i++)
            {
                CharacterView view = bots[i];
                if (view == null || view.Character == null)
                {
                    continue;
                }
                Vector2 direction = headings[i];
                Vector2 to = new Vector2(view.Character.X, view.Character.Y)
                    + direction * BotSpeed * deltaSeconds;
                // The move is all or nothing: a blocked step reverses heading and the bot stays
                // put this frame.
                if (!world.Grid.IsWalkable(to.x, to.y))
                {
                    // Not walkable: turn around rather than standing on the spot.
                    headings[i] = -direction;
                    continue;
                }

                view.Character.X = to.x;
                view.Character.Y = to.y;

                // The server moves the transform; the network transform sends the
                // pose to observers.
                view.ApplyPositionToTransform();
            }
        }

        /// <summary>
        /// Index in the name makes each bot's name distinct, and the object is named after it.
        /// </summary>
        private MobTemplate BotTemplate(int index)
        {
            return new MobTemplate
            {
                Name = $"loadbot{index}",
                ShortDescription = $"load bot {index}",
                Level = 20,
                Act = ActFlags.NoExperience,
                Size = Size.Large,
                Sex = Sex.Male,
                Hit = new DiceRoll(2, 8, 40),
                Mana = new DiceRoll(1, 4, 0),
                Damage = new DiceRoll(1, 6, 1),
                HitRoll = 2,
                DamageTypeIndex = 0,
            };
        }
    }
}
