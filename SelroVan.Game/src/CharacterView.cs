using System.Collections.Generic;
using SelroVan.Rules;
using UnityEngine;
using Mirror;

namespace SelroVan.Game
{
    [AddComponentMenu("SelroVan/Character View")]
    [RequireComponent(typeof(NetworkIdentity))]
    public class CharacterView : NetworkBehaviour
    {
        public string DisplayName;

        // What every client sees unless it has been sent this character's true label.
        [SyncVar]
        public string AnonymousLabel;

        // netId -> title + true name, filled in by targeted RPCs.
        static readonly Dictionary<uint, string> TrueLabels = new Dictionary<uint, string>();

        // Which body sheet the character is drawn with.
        [SyncVar(hook = nameof(OnBodyKeyChanged))]
        public string BodyKey;

        // Resent only when the title changes or a caller forces it.
        string lastSentLabel;
        public SelroVan.Rules.Character Character { get; private set; }

        // Projection, synced server->client.
        [SyncVar] public int Level;
        [SyncVar] public int Health;
        [SyncVar] public int MaxHealth;
        [SyncVar] public int Mana;
        [SyncVar] public int MaxMana;
        [SyncVar] public int Stamina;
        [SyncVar] public int MaxStamina;
        // The netId of the entity this character currently targets.
        [SyncVar] public uint TargetNetId;

        // Cosmetic presence flags.
        [SyncVar] public int PositionValue;
        [SyncVar] public int VisibleFlags;
        [SyncVar] public int KingdomValue;
        [SyncVar] public bool IsNpcFlag;
        [SyncVar] public bool IsStaffFlag;
        // The combat strategy, which the owner's status row shows.
        [SyncVar(hook = nameof(OnStrategyValueChanged))] public int StrategyValue;

        // The setters Mirror's weaver writes for each [SyncVar]: the field is set, and the hook
        // a SyncVar names is called when the value changed.
        public string NetworkAnonymousLabel { get { return AnonymousLabel; } set { AnonymousLabel = value; } }
        public string NetworkBodyKey
        {
            get { return BodyKey; }
            set
            {
                string old = BodyKey;
                BodyKey = value;
                if (old != value) OnBodyKeyChanged(old, value);
            }
        }
        public int NetworkLevel { get { return Level; } set { Level = value; } }
        public int NetworkHealth { get { return Health; } set { Health = value; } }
        public int NetworkMaxHealth { get { return MaxHealth; } set { MaxHealth = value; } }
        public int NetworkMana { get { return Mana; } set { Mana = value; } }
        public int NetworkMaxMana { get { return MaxMana; } set { MaxMana = value; } }
        public int NetworkStamina { get { return Stamina; } set { Stamina = value; } }
        public int NetworkMaxStamina { get { return MaxStamina; } set { MaxStamina = value; } }
        public uint NetworkTargetNetId { get { return TargetNetId; } set { TargetNetId = value; } }
        public int NetworkPositionValue { get { return PositionValue; } set { PositionValue = value; } }
        public int NetworkKingdomValue { get { return KingdomValue; } set { KingdomValue = value; } }
        public bool NetworkIsNpcFlag { get { return IsNpcFlag; } set { IsNpcFlag = value; } }
        public bool NetworkIsStaffFlag { get { return IsStaffFlag; } set { IsStaffFlag = value; } }
        public int NetworkStrategyValue
        {
            get { return StrategyValue; }
            set
            {
                int old = StrategyValue;
                StrategyValue = value;
                if (old != value) OnStrategyValueChanged(old, value);
            }
        }

        void OnStrategyValueChanged(int oldValue, int newValue)
        {
            // Only the owning client's status row shows a strategy.
            if (isOwned) ClientSkillState.SetStrategy((Strategy)newValue);
        }

        public override void OnStartAuthority()
        {
            ClientSkillState.SetStrategy((Strategy)StrategyValue);
        }

        /// <summary>The true label if this client was sent one, otherwise the anonymous label.</summary>
        public string LabelForThisClient
        {
            get
            {
                string label;
                // Without an entry for this netId, the label falls back to the synced anonymous
                // label.
                if (!TrueLabels.TryGetValue(netId, out label)) return AnonymousLabel;
                return label;
            }
        }

        public override void OnStopClient()
        {
            // The label cache is static and keyed by netId, so the entry is removed here to keep a
            // later object given the same netId from showing this character's label.
            TrueLabels.Remove(netId);
        }

        public override void OnStartClient()
        {
            ApplyBody();
        }

        void OnBodyKeyChanged(string oldKey, string newKey)
        {
            ApplyBody();
        }

        void ApplyBody()
        {
            CharacterSprite sprite = GetComponent<CharacterSprite>();
            if (sprite != null) sprite.UseBody(BodyKey);
        }

        // The owner's sight radius, as last told by the server.
        public float KnownSightRadius { get; private set; } = 14f;

        // Server-only change detection (not synced): re-send sight only when it changes.
        float lastSentSight = -1f;

        /// <summary>
        /// The darkness flag last sent with the sight radius. Server only.
        /// </summary>
        bool? lastSentDarkness;

        /// <summary>
        /// The affects this client was last sent for this character.
        /// </summary>
        public IReadOnlyList<AffectBadge> KnownAffects { get { return knownAffects; } }

        private AffectBadge[] knownAffects = System.Array.Empty<AffectBadge>();

        public struct AffectBadge
        {
            public int Type;
            public int Level;
            public float Seconds;
        }

        // The two lists last sent: one for other observers and one for the owner.
        AffectBadge[] lastSentAffects = System.Array.Empty<AffectBadge>();
        AffectBadge[] lastSentOwnAffects = System.Array.Empty<AffectBadge>();

        // The client's own clock, stamped when each badge list is applied.
        public float AffectsReceivedAt { get; private set; }

        public float Remaining(AffectBadge badge)
        {
            // A negative Seconds value is passed through unchanged and never counted down. For
            // example, Seconds 30 received at Time.time 100 gives 18 left at Time.time 112, and 0
            // from Time.time 130 on.
            if (badge.Seconds < 0f) return badge.Seconds;
            // What was sent, minus what has passed since it was received.
            float left = badge.Seconds - (Time.time - AffectsReceivedAt);
            return left < 0f ? 0f : left;
        }

        /// <summary>
        /// Server: recompute what the character is now seen having, and send it - but only when one
        /// of the two lists actually changed (or when forced), and only to observers allowed to read
        /// it. The owner gets the list that includes stealth affects; everyone else the ordinary one.
        /// </summary>
        [Server]
        public void BroadcastAffects(bool force = false)
        {
            AffectBadge[] forOthers = ShownAffects(false);
            AffectBadge[] forStaff = ShownAffects(true);
            // Seconds is compared too, so any shift in a remaining time counts as a change and
            // causes a resend. With force, both lists go out even when they match the last ones
            // sent.
            if (!force && Same(forOthers, lastSentAffects) && Same(forStaff, lastSentOwnAffects)) return;

            lastSentAffects = forOthers;
            lastSentOwnAffects = forStaff;

            // Every connection is checked on its own. Readers are filtered by permission, not by
            // the observers Mirror tracks for visibility.
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
            {
                if (!MayReadAffects(conn)) continue;
                // The owner gets the list that includes stealth affects; every other permitted
                // observer gets the ordinary list.
                TargetAffects(conn, IsOwn(conn) ? forStaff : forOthers);
            }
        }

        /// <summary>
        /// Send one observer this character's current affect list, if the observer may read it.
        /// Server only.
        /// </summary>
        [Server]
        public void SendAffectsTo(NetworkConnectionToClient conn)
        {
            if (conn == null || !MayReadAffects(conn)) return;
            TargetAffects(conn, ShownAffects(IsOwn(conn)));
        }

        [Server]
        bool IsOwn(NetworkConnectionToClient conn) =>
            conn != null && conn.identity != null && conn.identity == netIdentity;

        /// <summary>
        /// Clear the copy an observer holds once it may no longer read this character's affects.
        /// </summary>
        [Server]
        public void ClearAffectsFor(NetworkConnectionToClient conn)
        {
            // A clear is sent only to an observer that has lost permission. A permitted observer
            // keeps its copy.
            if (conn == null || MayReadAffects(conn)) return;
            TargetAffects(conn, System.Array.Empty<AffectBadge>());
        }

        /// <summary>
        /// Whether this observer may read this character's affect list at all.
        /// </summary>
        [Server]
        bool MayReadAffects(NetworkConnectionToClient conn)
        {
            if (conn?.identity == null || Character == null) return false;
            CharacterView reader = conn.identity.GetComponent<CharacterView>();
            if (reader == null || reader.Character == null) return false;
            // A reader targeting this character may always read it.
            if (reader.TargetNetId == netId) return true;
            return !Identity.Describe(reader.Character, Character).IsForeign;
        }

        // Reused rather than allocated on every send.
        static readonly List<int> Gathering = new List<int>();
        static readonly List<AffectBadge> GatheringBadges = new List<AffectBadge>();

        /// <summary>
        /// The affects to put on the wire: the ordinary list, or, with includeStealth, every
        /// non-neutral affect plus the stealth ones.
        /// </summary>
        [Server]
        AffectBadge[] ShownAffects(bool includeStealth)
        {
            if (Character == null) return System.Array.Empty<AffectBadge>();

            Gathering.Clear();
            GatheringBadges.Clear();
            foreach (CharacterAffect affect in Character.Affects)
            {
                bool show = includeStealth
                    ? AffectPolarities.Of(affect.Type) != AffectPolarity.Hidden || AffectPolarities.IsStealth(affect.Type)
                    : AffectPolarities.IsShown(affect.Type);
                // Only the first affect of each type is kept, so two affects of one type produce a
                // single badge carrying the first one's level and time.
                if (!show || Gathering.Contains(affect.Type)) continue;
                Gathering.Add(affect.Type);
                GatheringBadges.Add(new AffectBadge { Type = affect.Type, Level = affect.Level, Seconds = affect.TimeRemaining });
            }

            // ToArray copies the shared buffer, so the arrays kept in lastSentAffects and
            // lastSentOwnAffects are not changed by the next call. An empty result is a
            // zero-length array, which Same compares by length alone.
            return GatheringBadges.Count > 0 ? GatheringBadges.ToArray() : System.Array.Empty<AffectBadge>();
        }

        static bool Same(AffectBadge[] a, AffectBadge[] b) {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i].Type != b[i].Type || a[i].Level != b[i].Level
                    || a[i].Seconds != b[i].Seconds) return false;
            return true;
        }

        [TargetRpc]
        void TargetAffects(NetworkConnectionToClient conn, AffectBadge[] badges)
        {
            // A null list from the wire becomes empty, so KnownAffects never returns null.
            knownAffects = badges ?? System.Array.Empty<AffectBadge>();
            // The stamp uses this client's clock, so Remaining only counts time that has passed
            // locally since the list arrived.
            AffectsReceivedAt = Time.time;
        }

        /// <summary>
        /// Server. Tell the owning client its character's sight radius and whether it is in
        /// darkness; sent only when either changed.
        /// </summary>
        [Server]
        public void TellSight(float radius, bool inDarkness)
        {
            // Only a character with an owning client has anyone to tell.
            if (connectionToClient == null) return;
            // The unset fields start at a radius of -1 and a null darkness flag, and null never
            // equals a bool, so the first call always sends.
            if (Mathf.Approximately(radius, lastSentSight)
                && lastSentDarkness == inDarkness) return;   // unchanged: nothing to say
            lastSentSight = radius;
            lastSentDarkness = inDarkness;
            TargetSight(connectionToClient, radius, inDarkness);
        }

        [TargetRpc]
        void TargetSight(NetworkConnectionToClient conn, float radius, bool inDarkness)
        {
            KnownSightRadius = radius;
            KnownDarkness = inDarkness;
        }

        public bool KnownDarkness { get; private set; }

        /// <summary>The owner's sky, as last told by the server.</summary>
        public Sky KnownSky { get; private set; }
        /// <summary>The month of the year, as last told by the server.</summary>
        public int KnownMonth { get; private set; }
        /// <summary>The hour of the day, as last told by the server; daylight until then.</summary>
        public int KnownHour { get; private set; } = WorldClock.DaylightHour;
        /// <summary>Whether the owner stands outdoors, as last told by the server.</summary>
        public bool KnownOutdoors { get; private set; }
        /// <summary>The snow cover, 0 to 100, as last told by the server.</summary>
        public int KnownSnowCover { get; private set; }

        // Server-only change detection for the weather: null until the first send.
        string lastSentWeather;

        /// <summary>
        /// Server. Tell the owning client the hour, the month, the sky, the snow cover and
        /// whether it stands outdoors; sent only when any of them changed.
        /// </summary>
        [Server]
        public void TellWeather(int hour, int month, Sky sky, int snowCover, bool outdoors)
        {
            if (connectionToClient == null) return;
            string weather = hour + "/" + month + "/" + (int)sky + "/" + snowCover + "/" + outdoors;
            if (weather == lastSentWeather) return;   // unchanged: nothing to say
            lastSentWeather = weather;
            TargetWeather(connectionToClient, hour, month, sky, snowCover, outdoors);
        }

        [TargetRpc]
        void TargetWeather(NetworkConnectionToClient conn, int hour, int month, Sky sky, int snowCover, bool outdoors)
        {
            KnownHour = hour;
            KnownMonth = month;
            KnownSky = sky;
            KnownSnowCover = snowCover;
            KnownOutdoors = outdoors;
        }

        /// <summary>The traps the owner can see, as last told by the server.</summary>
        public TrapMark[] KnownTraps { get; private set; } = System.Array.Empty<TrapMark>();

        // Server-only change detection for the traps: null until the first send.
        string lastSentTraps;

        /// <summary>
        /// Server. Tell the owning client the traps it can see; a trap of its own kingdom is
        /// marked as its own. Sent only when the list changed.
        /// </summary>
        [Server]
        public void TellTraps(List<SelroVan.Rules.Combat.PlacedTrap> traps)
        {
            if (connectionToClient == null || Character == null) return;
            TrapMark[] marks = new TrapMark[traps.Count];
            System.Text.StringBuilder key = new System.Text.StringBuilder();
            for (int i = 0; i < traps.Count; i++)
            {
                SelroVan.Rules.Combat.PlacedTrap trap = traps[i];
                marks[i] = new TrapMark
                {
                    X = trap.X, Y = trap.Y, Type = (int)trap.Type, Kingdom = (int)trap.Kingdom,
                    Mine = trap.Kingdom == Character.Kingdom,
                };
                key.Append(trap.X).Append(',').Append(trap.Y).Append(',').Append((int)trap.Type)
                   .Append(',').Append((int)trap.Kingdom).Append(';');
            }
            if (key.ToString() == lastSentTraps) return;   // unchanged: nothing to say
            lastSentTraps = key.ToString();
            TargetTraps(connectionToClient, marks);
        }

        [TargetRpc]
        void TargetTraps(NetworkConnectionToClient conn, TrapMark[] marks)
        {
            KnownTraps = marks ?? System.Array.Empty<TrapMark>();
        }

        /// <summary>
        /// Raised on the owning client when its character went through a door (the door's
        /// index; 4 and 5 are the stairs).
        /// </summary>
        public static event System.Action<int> LocalTraversed;

        /// <summary>Tell the owning client its character went through a door.</summary>
        [TargetRpc]
        public void TargetTraversed(NetworkConnectionToClient conn, int door)
        {
            LocalTraversed?.Invoke(door);
        }

        /// <summary>
        /// Ask every client to show a puff of smoke at a spot: the projectile layer's "poof"
        /// art, held where it stands for one flight. Server only.
        /// </summary>
        [Server]
        public void ShowPoof(Vector3 at)
        {
            RpcPoof(at);
        }

        [ClientRpc]
        void RpcPoof(Vector3 at)
        {
            // Clients with no active projectile layer ignore the RPC.
            if (ProjectileLayer.Active == null) return;
            ProjectileLayer.Active.Fire("poof", at, null, at);
        }

        /// <summary>
        /// Ask every client to animate a projectile for a skill that hit `target`. Server only.
        /// </summary>
        [Server]
        public void ShowProjectile(string skillName, CharacterView target)
        {
            if (string.IsNullOrEmpty(skillName) || target == null) return;
            // The target's position is sent along so that clients without the target spawned can
            // still aim.
            RpcProjectile(skillName, target.netId, target.transform.position);
        }

        [ClientRpc]
        void RpcProjectile(string skillName, uint targetId, Vector3 fallback)
        {
            // Clients with no active projectile layer ignore the RPC.
            if (ProjectileLayer.Active == null) return;       // nothing to draw
            // The target may not be spawned on this client. The projectile is then given no target
            // transform, and the fallback position, taken on the server when the RPC was sent, is
            // passed along with it.
            Transform targetTransform =
                NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity id) && id != null ? id.transform : null;
            ProjectileLayer.Active.Fire(skillName, transform.position, targetTransform, fallback);
        }

        public Position Position => (Position)PositionValue;
        public bool IsAlive => Health > 0;
        /// <summary>
        /// A maximum of zero or less gives 0 instead of dividing by zero.
        /// </summary>
        public float HealthFraction => MaxHealth > 0 ? (float)Health / MaxHealth : 0f;
        public float ManaFraction => MaxMana > 0 ? (float)Mana / MaxMana : 0f;

        [Server]
        public void Bind(SelroVan.Rules.Character character)
        {
            Character = character;
            CharacterRegistry.Register(this);
            PushProjection();
        }

        void OnDestroy()
        {
            // Only a character that was bound was registered, so only a bound one is unregistered.
            if (Character != null) CharacterRegistry.Unregister(this);
        }

        [Server]
        public void PushProjection()
        {
            if (Character == null) return;
            DisplayName = Character.Name;
            // The Network-prefixed setters mark the values dirty for syncing. DisplayName is a
            // plain field and stays on the server.
            NetworkAnonymousLabel = Identity.AnonymousLabelFor(Character);
            NetworkLevel = Character.Level;
            NetworkHealth = Character.Health;
            NetworkMaxHealth = Character.EffectiveMaxHealth;
            NetworkMana = Character.Mana;
            NetworkMaxMana = Character.EffectiveMaxMana;
            NetworkStamina = Character.Stamina;
            NetworkMaxStamina = Character.MaxStamina;
            NetworkPositionValue = (int)Character.Position;
            NetworkKingdomValue = (int)Character.Kingdom;
            NetworkIsNpcFlag = Character.IsNpc;
            NetworkStrategyValue = (int)Character.Strategy;

            // A change of staff status changes who is entitled to which labels, so labels are
            // re-exchanged.
            bool isStaff = SelroVan.Rules.WhoList.IsStaff(Character);
            // This compares against the synced flag before it is overwritten below, so the old and
            // new status can still be told apart. The labels are exchanged again because staff
            // status changes who is entitled to which labels.
            if (isStaff != IsStaffFlag)
            {
                // This character's own client is sent every label again, judged by its new status.
                SendEveryLabelTo(this);
                // The broadcast is forced because the title may be unchanged while the set of
                // entitled observers has changed.
                BroadcastTrueLabel(force: true);
            }
            NetworkIsStaffFlag = isStaff;

            NetworkBodyKey = BodySheets.KeyFor(Character);

            // After a forced broadcast above, this call sends nothing unless the title differs
            // from lastSentLabel.
            BroadcastTrueLabel();
            BroadcastAffects();
        }

        [Server]
        public void ApplyPositionToTransform()
        {
            if (Character == null) return;
            // The existing z is kept, and only x and y come from the character.
            transform.position = new Vector3(Character.X, Character.Y, transform.position.z);
        }

        /// <summary>
        /// Exchange true labels between an arriving character and everyone already here: the
        /// arrival is sent every label it is entitled to, and every other client is sent the
        /// arrival's label if entitled.
        /// </summary>
        [Server]
        public static void ExchangeLabelsOnEntry(CharacterView arriving)
        {
            if (arriving == null || arriving.connectionToClient == null) return;
            // The arrival is sent every entitled label, its own included.
            SendEveryLabelTo(arriving);
            foreach (CharacterView other in CharacterRegistry.All)
            {
                if (other == null || other.Character == null || other == arriving) continue;
                if (other.connectionToClient == null) continue;
                // Each other client is sent the arrival's true label, and SendTrueLabelTo checks
                // whether that client is entitled to it.
                arriving.SendTrueLabelTo(other.connectionToClient);
            }
        }

        [Server]
        public static void SendEveryLabelTo(CharacterView viewer)
        {
            if (viewer == null || viewer.connectionToClient == null) return;
            foreach (CharacterView other in CharacterRegistry.All)
            {
                if (other == null || other.Character == null) continue;
                other.SendTrueLabelTo(viewer.connectionToClient);
            }
        }

        /// <summary>Clears the client's cache of true labels.</summary>
        public static void ForgetAllLabels()
        {
            TrueLabels.Clear();
        }

        [TargetRpc]
        void TargetTrueLabel(NetworkConnectionToClient target, string label)
        {
            TrueLabels[netId] = label;
        }

        [Server]
        public void BroadcastTrueLabel(bool force = false)
        {
            if (Character == null) return;
            // A true label is never sent for an NPC, so clients always show the anonymous label
            // for one.
            if (Character.IsNpc) return;

            string label = Identity.TitledName(Character);
            if (!force && label == lastSentLabel) return;
            lastSentLabel = label;

            foreach (var kvp in NetworkServer.connections)
            {
                NetworkConnectionToClient conn = kvp.Value;
                if (!IsEntitled(conn)) continue;
                TargetTrueLabel(conn, label);
            }
        }

        [Server]
        public void SendTrueLabelTo(NetworkConnectionToClient conn)
        {
            if (Character == null) return;
            if (Character.IsNpc) return;
            if (!IsEntitled(conn)) return;
            TargetTrueLabel(conn, Identity.TitledName(Character));
        }

        // Whether the observer on this connection may learn this character's true label.
        [Server]
        bool IsEntitled(NetworkConnectionToClient conn)
        {
            if (conn?.identity == null) return false;
            CharacterView observer = conn.identity.GetComponent<CharacterView>();
            if (observer == null || observer.Character == null) return false;

            IdentityLabel result = Identity.Describe(observer.Character, Character);
            return !result.IsForeign;
        }
    }
}
