using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SelroVan.Persistence;
using SelroVan.Persistence.Postgres;
using SelroVan.Persistence.Sqlite;
using SelroVan.Game;
using SelroVan.Rules;
using SelroVan.Rules.Admin;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Reports;
using SelroVan.Rules.Tables;
using SelroVan.Rules.Ui;
using SelroVan.Rules.War;
using Mirror;
using UnityEngine;

namespace SelroVan.Net
{
    /// <summary>
    /// Act of War's network manager: persistence wired to a Mirror server.
    /// A subclass of NetworkManager, so every facility it has -- transport, host/server/client
    /// control, player prefabs -- is inherited rather than reimplemented.
    /// </summary>
    [AddComponentMenu("SelroVan/SelroVan Network Manager")]
    public class SelroVanNetworkManager : NetworkManager
    {
        /// <summary>how many leaders the war window lists</summary>
        public const int WarWindowLimit = 50;

        /// <summary>how far away somebody may stand and still count as being here</summary>
        public const float NearRange = 6f;

        [Header("Act of War")]
        [Tooltip("Config file name, resolved against the server's working directory.")]
        public string ConfigFileName = "selrovan-server.cfg";

        /// <summary>characters that are logged in right now, keyed by connection id</summary>
        private readonly Dictionary<int, PlayingCharacter> playing = new Dictionary<int, PlayingCharacter>();

        /// <summary>when the next timed save is due, in Time.time seconds</summary>
        private float nextSaveTime;

        /// <summary>when the next repopulation pass is due, in Time.time seconds</summary>
        private float nextRepopTime;

        /// <summary>set once the store has been closed, so nothing goes on to use it</summary>
        private bool storeDisposed;

        /// <summary>
        /// The configuration this server was started with, or null until <see cref="Awake"/> has
        /// read it. Test mode is decided here and nowhere else.
        /// </summary>
        public ServerConfig Config { get; private set; }

        /// <summary>
        /// The server's game mode, or `GameMode.Production` until <see cref="Awake"/> has read the
        /// configuration. One global per server: it comes from the configuration, never from
        /// flags on individual characters.
        /// </summary>
        public GameMode ServerMode { get { return Config == null ? GameMode.Production : Config.Mode; } }

        /// <summary>
        /// The server's store. One per server process, and it lives on the main thread: every
        /// access happens in a NetworkServer callback or the save timer.
        /// </summary>
        public IStore Store { get; private set; }

        /// <summary>
        /// the command line this process was started with, read in Awake; a run started another
        /// way (a test's) sets its own before Start
        /// </summary>
        public CommandLineOptions Options { get; set; } = new CommandLineOptions();

        /// <summary>the subclass this manager uses, so client-side methods can read its settings</summary>
        private AccountAuthenticator AccountAuth { get { return authenticator as AccountAuthenticator; } }

        /// <summary>`--autologin` on this process</summary>
        public bool AutoLoginRequested { get { return Options.AutoLogin; } }

        /// <summary>whether a character is to be picked automatically once logged in</summary>
        public bool AutoSelectCharacterRequested { get { return Options.AutoSelectCharacter; } }

        /// <summary>`--account`, the account <see cref="AutoLoginRequested"/> signs in with</summary>
        public string AutoAccount { get { return Options.Account; } }

        /// <summary>`--password`</summary>
        public string AutoPassword { get { return Options.Password; } }

        /// <summary>`--character`: who <see cref="AutoSelectCharacterRequested"/> picks</summary>
        public string AutoCharacter { get { return Options.Character; } }

        /// <summary>`--class`</summary>
        public string AutoClass { get { return Options.Class; } }

        /// <summary>`--race`</summary>
        public string AutoRace { get { return Options.Race; } }

        /// <summary>
        /// The port actually in use: the transport's, when it exposes one through
        /// `PortTransport`, otherwise the configured one.
        /// </summary>
        private ushort EffectivePort()
        {
            var p = transport as PortTransport;
            return p != null ? p.Port : Config.Port;
        }

        /// <summary>
        /// Writes *port* onto the transport, where Mirror actually reads it from.
        /// </summary>
        private void ApplyTransportPort(ushort port)
        {
            var p = transport as PortTransport;
            if (p != null)
            {
                p.Port = port;
                return;
            }

            UnityEngine.Debug.LogWarning("[SelroVan] Transport " + (transport == null ? "none" : transport.GetType().Name) +
                " does not implement PortTransport, so `port = " + port + "` in " + ConfigFileName +
                " was NOT applied. Set the port on the transport component instead.");
        }

        public override void Awake()
        {
            base.Awake();

            Options = CommandLineOptions.Parse(Environment.GetCommandLineArgs());

            try
            {
                Config = ServerConfig.LoadOrCreate(Path.Combine(WorkingDirectory(), ConfigFileName));
            }
            catch (Exception e)
            {
                // Everything after this reads the configuration, so there is no point
                // continuing; the message already says exactly what was wrong. Disabled, the
                // manager gets no Start, so nothing goes on to start without a configuration.
                UnityEngine.Debug.LogError("[SelroVan] " + e.Message);
                enabled = false;
                throw;
            }

            maxConnections = Config.MaxConnections;
            ApplyTransportPort(Options.Port ?? Config.Port);
            if (!string.IsNullOrEmpty(Options.Address)) networkAddress = Options.Address;
        }

        /// <summary>
        /// Hands the command-line credentials to the client-side authenticator, then brings the
        /// process up as the server, client or host it was asked to be.
        /// </summary>
        public override void Start()
        {
            base.Start();

            // Runs first: by the time the client connects below, the credentials are already set.
            if (Options.AutoLogin && AccountAuth != null)
            {
                AccountAuth.ClientAccount = Options.Account;
                AccountAuth.ClientPassword = Options.Password;
            }
            StartScreenshot();

            switch (Options.Mode)
            {
                case StartMode.Server:
                    UnityEngine.Debug.Log("[SelroVan] Starting a server from the command line.");
                    StartServer();
                    break;

                case StartMode.Client:
                    UnityEngine.Debug.Log("[SelroVan] Starting a client from the command line, connecting to " + networkAddress + ".");
                    StartClient();
                    break;

                case StartMode.Host:
                    UnityEngine.Debug.Log("[SelroVan] Starting a host from the command line.");
                    StartHost();
                    break;
            }
        }

        /// <summary>
        /// The server's working directory: the parent of the application's data folder.
        /// </summary>
        public static string WorkingDirectory()
        {
            return Directory.GetParent(Application.dataPath).FullName;
        }

        /// <summary>
        /// The area data, read from StreamingAssets.
        /// </summary>
        private static string AreasDirectory()
        {
            return Path.Combine(Application.streamingAssetsPath, "selrovan", "areas");
        }

        /// <summary>
        /// Where the shipped migrations live, read at startup by the store (which only ever
        /// sees a path). They sit in the same StreamingAssets tree as the area data.
        /// </summary>
        private static string MigrationsDirectory()
        {
            return Path.Combine(Application.streamingAssetsPath, "selrovan", "migrations");
        }

        //--- Server --------------------------------------------------------------------

        /// <summary>
        /// On *server* start: open the configured database, migrate it, register the handlers
        /// a live world needs, and arm the autosave clock.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            try
            {
                if (AccountAuth == null)
                    throw new InvalidOperationException(
                        "No AccountAuthenticator is assigned. Without one the server would accept any " +
                        "connection with no credentials at all.");

                // GameSettings is global and static. It is set before the items are registered and
                // the areas loaded, so anything that reads it there sees this server's mode and
                // implementor.
                GameSettings.Mode = Config.Mode;
                GameSettings.Implementor = Config.Implementor;
                AccountAuth.DownloadUrl = Config.DownloadUrl;

                // An unset implementor is survivable, but it is silent: in production nobody
                // could moderate, grant trust, or train up past the cap.
                if (Config.Mode != GameMode.Test && string.IsNullOrWhiteSpace(Config.Implementor))
                    UnityEngine.Debug.LogWarning("[SelroVan] NO IMPLEMENTOR SET. This server is in production mode" +
                        " and no account is named by `implementor` in " + ConfigFileName + ", so NOBODY can" +
                        " run an administrative command and there is no way to grant it from inside the game:" +
                        " trust starts at zero, experience stops at 70, and both `advance` and `trust` need 74." +
                        " Set it before anybody needs moderating.");
                else if (!string.IsNullOrWhiteSpace(Config.Implementor))
                    UnityEngine.Debug.Log("[SelroVan] Implementor account: '" + Config.Implementor +
                        "'. Its characters are trusted to 75 at login.");

                // A banner stating what kind of instance this is.
                if (Config.Mode == GameMode.Test)
                    UnityEngine.Debug.LogWarning("[SelroVan] TEST MODE. Every character created on this server is" +
                        " fully trusted and can run administrative commands, and THE DATABASE IS DELETED AT" +
                        " STARTUP -- accounts and characters do not survive a restart. Do not run this where" +
                        " players can reach it.");

                // register the game's Items before any CharacterRecord is read back
                SchoolItems.RegisterAll();
                CorpseItems.RegisterAll();
                MoneyItems.RegisterAll();
                LightItems.RegisterAll();
                CreationItems.RegisterAll();
                BodyPartItems.RegisterAll();
                SummonedMobs.RegisterAll();
                // Ground and WorldRooms are static. They are cleared before loading, so a server
                // restarted in the same process does not keep the last run's rooms or piles.
                Ground.Clear();
                WorldRooms.Clear();
                AreaLoadReport areaLoaded = AreaLoader.LoadAll(AreasDirectory());
                if (areaLoaded.Areas > 0)
                    UnityEngine.Debug.Log("[SelroVan] Loaded " + areaLoaded.ToString() + ".");
                else
                    UnityEngine.Debug.Log("[SelroVan] No area files at '" + AreasDirectory() +
                        "'; running on the mud school set alone.");
                // A null Failures list is treated as empty.
                foreach (string failure in areaLoaded.Failures ?? new List<string>())
                    UnityEngine.Debug.LogWarning("[SelroVan] Area load: " + failure);

                // The rooms bound the walk grid: each area's map is painted where its rooms were
                // placed, then the saved masks and scenery are read in before the first spawn.
                if (WorldGrid.Active != null)
                {
                    WorldGrid.Active.Areas.Clear();
                    foreach (string path in Directory.Exists(AreasDirectory()) ? Directory.GetFiles(AreasDirectory(), AreaLoader.Pattern) : new string[0])
                    {
                        try
                        {
                            AreaFile area = AreaReader.Read(File.ReadAllText(path), Path.GetFileName(path));
                            AreaExclusions.Apply(area);
                            if (AreaLibraries.IsLibrary(area.FileName)) continue;
                            // Every floor of a layout starts at its square (0,0), so each floor is
                            // mapped from its own rooms and no floor's walls land on another's.
                            RoomLayout layout = RoomLayout.Build(area);
                            foreach (int floor in new HashSet<int>(layout.FloorOf.Values))
                            {
                                AreaFile rooms = new AreaFile { FileName = area.FileName };
                                rooms.Rooms.AddRange(area.Rooms.FindAll(room => layout.FloorOf.TryGetValue(room.Vnum, out int on) && on == floor));
                                WorldGrid.Active.Areas.Add(WorldMap.Build(rooms, layout, WorldMap.DefaultRoomSize));
                            }
                        }
                        catch (Exception)
                        {
                            // The area load has already reported a file that cannot be read.
                        }
                    }
                    WorldGrid.Active.Rebuild();
                }
                if (MaskPainter.Active != null && Directory.Exists(AreasDirectory()))
                    MaskPainter.Active.Reload();

                // The store is opened after the area load, so a failure in the area load never
                // leaves a store open. Any failure from here on reaches the catch, which closes
                // the store.
                OpenStore();
                // No connection can predate the store, so any character marked online here is
                // left over from a run that ended without a clean shutdown.
                Store.Characters.ClearAllOnlineFlags();
                // The authenticator gets the store only here. Before this line it has no store to
                // check credentials against.
                AccountAuth.Store = Store;
                AccountAuth.AllowRegistration = Config.AllowRegistration;

                // The character handlers pass true for requireAuthentication, so Mirror drops
                // these messages from unauthenticated connections. The handlers still look up the
                // account themselves.
                NetworkServer.RegisterHandler<CharacterListRequest>(OnCharacterList, true);
                NetworkServer.RegisterHandler<CharacterCreateRequest>(OnCharacterCreate, true);
                NetworkServer.RegisterHandler<CharacterSelectRequest>(OnCharacterSelect, true);

                // quit returns to the roster rather than ending the session
                CommandDispatcher.LeaveWorld = ReturnToCharacterSelection;

                // `load mob` conjures a new mobile into the world
                LoadVerb.SpawnIntoWorld = SpawnLoadedMobile;

                // every inventory verb ends in one place, which tells exactly that character
                InventoryChanged.Push = PushInventoryFor;

                // the rules reach the world's people and things through Population
                SelroVan.Rules.World.Population.Everyone = () => CharacterRegistry.Living;
                SelroVan.Rules.World.Population.Items = LocatedItems;

                CommandDispatcher.TopPlayers = TopPlayersFromStore;

                CommandDispatcher.WipeWar = WipeWar;

                CommandDispatcher.ResetWindows = ResetWindows;

                // A ban is persisted the moment it is made.
                CommandDispatcher.SetBan = SetBan;
                CommandDispatcher.LiftBan = LiftBan;

                // `report` and `typo` file to the server's own record.
                CommandDispatcher.FileReport = FileReport;
                CommandDispatcher.ReadReports = ReadReports;

                // The build stamp is computed once, at startup, and then reused for every report
                // filed this run.
                CommandDispatcher.BuildStamp = BuildStamp();

                // Warscore and bans are loaded before any of the handlers for the world are
                // registered, so no command can see an empty ledger or an empty ban table.
                LoadWarscore();
                LoadBans();

                NetworkServer.RegisterHandler<EquipmentRequest>(OnEquipment, true);
                NetworkServer.RegisterHandler<CommandRequest>(OnCommand, true);
                NetworkServer.RegisterHandler<InventoryRequest>(OnInventory, true);
                NetworkServer.RegisterHandler<InventoryEquipRequest>(OnInventoryEquip, true);
                NetworkServer.RegisterHandler<InventoryDropRequest>(OnInventoryDrop, true);
                NetworkServer.RegisterHandler<InventoryStoreRequest>(OnInventoryStore, true);
                NetworkServer.RegisterHandler<InventoryUnequipRequest>(OnInventoryUnequip, true);
                NetworkServer.RegisterHandler<SkillbookRequest>(OnSkillbook, true);
                NetworkServer.RegisterHandler<ToolbarSetRequest>(OnToolbarSet, true);
                NetworkServer.RegisterHandler<ToolbarMoveRequest>(OnToolbarMove, true);
                NetworkServer.RegisterHandler<AttributeRequest>(OnAttribute, true);
                NetworkServer.RegisterHandler<ScoreRequest>(OnScore, true);
                NetworkServer.RegisterHandler<TrainRequest>(OnTrain, true);
                NetworkServer.RegisterHandler<WarRequest>(OnWar, true);
                NetworkServer.RegisterHandler<FeedbackRequest>(OnFeedback, true);
                NetworkServer.RegisterHandler<WindowLayoutRequest>(OnWindowLayout, true);
                NetworkServer.RegisterHandler<WindowMovedRequest>(OnWindowMoved, true);
                NetworkServer.RegisterHandler<ItemMenuRequest>(OnItemMenu, true);
                NetworkServer.RegisterHandler<InventoryActionRequest>(OnInventoryAction, true);

                // The first timed save comes one interval after startup. nextRepopTime starts at
                // 0, so the first repopulation tick runs on the first Update.
                nextSaveTime = Time.time + Config.SaveIntervalSeconds;

                UnityEngine.Debug.Log("[SelroVan] Server listening on " + EffectivePort().ToString() +
                    ". Database '" + Config.DatabasePath + "' " +
                    "in '" + WorkingDirectory() + "'.");

                // The startup resets run before the load harness starts, so any bots arrive in a
                // world that is already populated.
                RunAreaResets();
                StartLoadHarness();
            }
            catch (Exception e)
            {
                // the world must not half-start: a dead server owns no resources
                UnityEngine.Debug.LogError("[SelroVan] The server failed to start and is shutting down: " + e);
                // The message is kept before the store is closed and the server stopped, so a host
                // can read why the start failed.
                StartupError = e.Message;
                // CloseStore does nothing when no store was opened, so this is also safe when the
                // failure came before OpenStore.
                CloseStore();
                StopServer();
            }
        }

        /// <summary>
        /// Why the last startup attempt was abandoned, or null if it succeeded. Lets a host
        /// tell "could not connect" from "started and then shut down itself".
        /// </summary>
        public string StartupError { get; private set; }

        private void OpenStore()
        {
            // The flag is cleared before the store is made, so a reopen after a close lets saves
            // run again.
            storeDisposed = false;

            // The wipe runs before the store is constructed, so the database file is not yet held
            // open when it is deleted.
            WipeDatabaseIfTesting();

            switch (Config.Provider)
            {
                case DatabaseProvider.Sqlite:
                {
                    // A relative DatabasePath is resolved against the working directory;
                    // Path.Combine returns an absolute path unchanged.
                    string path = Path.Combine(WorkingDirectory(), Config.DatabasePath);
                    Store = new SqliteStore(path, MigrationsDirectory());
                    break;
                }

                case DatabaseProvider.Postgres:
                    Store = new PostgresStore(Config.ConnectionString);
                    break;

                default:
                    throw new InvalidOperationException("Unhandled provider " + Config.Provider + ".");
            }

            // Migrations run right after the store is opened and before anything reads from it.
            int applied = Store.Migrate();
            if (applied > 0)
                UnityEngine.Debug.Log("[SelroVan] Applied " + applied.ToString() + " migration(s).");
        }

        private void OnCharacterList(NetworkConnectionToClient conn, CharacterListRequest message)
        {
            SendCharacterList(conn);
        }

        private void SendCharacterList(NetworkConnectionToClient conn)
        {
            // Every handler resolves the account from the connection itself. A connection with no
            // account is closed rather than answered.
            string account = AccountAuthenticator.AccountFor(conn);
            if (account == null)
            {
                conn.Disconnect();
                return;
            }

            IReadOnlyList<string> names = Store.Characters.NamesForAccount(account);
            List<CharacterSummary> summaries = new List<CharacterSummary>(names.Count);

            foreach (string name in names)
            {
                CharacterRecord record;
                // A name the store lists but cannot load is skipped, so the roster shows fewer
                // entries than NamesForAccount returned.
                if (Store.Characters.TryLoad(name, out record))
                {
                    summaries.Add(new CharacterSummary
                    {
                        Name = record.Name,
                        Class = record.Class,
                        Race = record.Race,
                        Level = record.Level
                    });
                }
            }

            // MaxCharacters is sent as 8 here, while creation uses
            // CharacterCreation.ValidateSlotAvailable; the two are separate values.
            conn.Send(new CharacterListResponse { Characters = summaries.ToArray(), MaxCharacters = 8 });
        }

        /// <summary>
        /// A character being made.
        ///
        /// The slot count is checked before the name, kingdom and so on, because there is no point
        /// reporting on somebody who cannot add another character at all.
        /// </summary>
        private void OnCharacterCreate(NetworkConnectionToClient conn, CharacterCreateRequest message)
        {
            string account = AccountAuthenticator.AccountFor(conn);
            if (account == null)
            {
                conn.Disconnect();
                return;
            }

            // `newlock` is checked before anything else about the request, and on the server,
            // so it is a server lock rather than a client-side convention.
            if (!ServerLocks.MayCreate())
            {
                conn.Send(new CharacterCreateResponse { Success = false, Message = "The game is newlocked." });
                return;
            }

            // Each check runs only if the ones before it passed, so the reply carries the first
            // error found. A full account is told so even when its name is also taken.
            CreationError error = CharacterCreation.ValidateSlotAvailable(Store.Characters.NamesForAccount(account).Count);

            if (error == CreationError.None)
                error = CharacterCreation.ValidateName(message.Name, Store.Characters.NameTaken(message.Name));

            Kingdom kingdom = message.Kingdom;
            if (error == CreationError.None) error = CharacterCreation.ValidateClass(message.Class, kingdom);
            if (error == CreationError.None) error = CharacterCreation.ValidateRace(message.Race, kingdom);
            if (error == CreationError.None) error = CharacterCreation.ValidateWeapon(message.Weapon, message.Class);

            if (error != CreationError.None)
            {
                conn.Send(new CharacterCreateResponse { Success = false, Message = CharacterCreation.Describe(error) });
                return;
            }

            Character character = new Character
            {
                Name = message.Name,
                Account = account,
                ClassName = message.Class.ToLowerInvariant(),
                RaceName = message.Race ?? "",
                Sex = (Sex)message.Sex,
                OriginalSex = (Sex)message.Sex,
                Kingdom = CharacterCreation.ResolveKingdom(kingdom, message.Race),
                Level = 1,
                Trust = GameSettings.StartingTrust,
                Alignment = CharacterCreation.StartingAlignment(kingdom, message.Race),
                Position = Position.Standing,
                Strategy = Strategy.Engage
            };

            // The starting state is applied before the outfit, so equipment goes onto a character
            // whose race and pools are already set.
            ApplyStartingState(character);
            Outfit.Equip(character, CharacterCreation.ResolveWeapon(message.Weapon), null);
            // NewRecord builds a fresh record. The creation path keeps no record around the way
            // `playing` does for a spawned character.
            Store.Characters.Save(CharacterMapping.NewRecord(character));

            conn.Send(new CharacterCreateResponse { Success = true, Message = "" });
            // The roster is sent again after a success, so the client sees the new character
            // without having to ask.
            SendCharacterList(conn);
        }

        /// <summary>
        /// What a new character starts with: the experience floor of level 1, three trains, the
        /// race's contribution, the skills available to them, and full pools.
        /// </summary>
        private static void ApplyStartingState(Character c)
        {
            // The experience is set to the level-1 floor, so the character starts exactly at level
            // 1 with nothing banked toward level 2.
            c.Experience = Levelling.ExperienceForLevel(1);
            c.Trains = 3;

            CharacterCreation.ApplyRace(c, c.RaceName);
            SkillGrants.GrantAvailable(c);
            CharacterCreation.ApplyStartingPools(c);

            // Base pools come after the starting pools and the race. The assignments below then
            // fill each pool to its maximum, so the order of these calls decides what the maxima
            // are.
            CharacterCreation.ApplyBasePools(c);

            c.Health = c.MaxHealth;
            c.Mana = c.MaxMana;
            c.Stamina = c.MaxStamina;
        }

        private void OnEquipment(NetworkConnectionToClient conn, EquipmentRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null)
            {
                conn.Send(new EquipmentResponse { Worn = Array.Empty<EquipmentSlotRow>() });
                return;
            }

            var worn = new List<EquipmentSlotRow>();
            // Wear slots are walked as the integers 0 to 19. An empty slot is skipped, so the list
            // holds only what is actually worn.
            for (int slot = 0; slot < Carrying.MaxWear; slot++)
            {
                Item item = c.WornAt((WearLocation)slot);
                if (item == null) continue;
                worn.Add(new EquipmentSlotRow
                {
                    Slot = slot,
                    Display = ItemListing.Describe(c, item),
                    Vnum = item.Template != null ? item.Template.Vnum : 0,
                    Type = item.Template != null ? (int)item.Template.Type : 0,
                    Detail = string.Join("\n", IdentifyListing.Describe(item))
                });
            }
            conn.Send(new EquipmentResponse { Worn = worn.ToArray() });
        }

        private void OnInventory(NetworkConnectionToClient conn, InventoryRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }
            SendInventory(conn);
        }

        private void OnInventoryEquip(NetworkConnectionToClient conn, InventoryEquipRequest message)
        {
            Act(conn, message.Handle, (actor, item) =>
            {
                List<string> said = ItemVerbs.WearItem(actor, item);
                // The equipment panel is refreshed inside the verb, before Act sends the messages
                // and the inventory, because wearing an item changes both panels.
                OnEquipment(conn, default);
                return said;
            });
        }

        /// <summary>
        /// A report or a typo from the client, the same path the text commands use but carrying the
        /// editor's content in one go rather than as a command line. The answer says only that it
        /// was filed, and under which id.
        /// </summary>
        private void OnFeedback(NetworkConnectionToClient conn, FeedbackRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null) return;

            ReportKind kind = ReportKind.Note;
            // An undefined kind number from the client falls back to Note instead of being cast
            // blindly.
            if (Enum.IsDefined(typeof(ReportKind), message.Kind)) kind = (ReportKind)message.Kind;

            ReportResult filed = ReportVerbs.File(c, kind, message.Body, Instant(DateTime.UtcNow),
                CommandDispatcher.BuildStamp);

            // A report that is not filed, or one the store rejects, comes back as id 0.
            long id = filed.Filed ? FileReport(filed.Report) : 0;

            conn.Send(new FeedbackResponse { Kind = (int)kind, Id = id });
        }

        private void OnWar(NetworkConnectionToClient conn, WarRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            var names = new string[WarReports.Columns.Length];
            for (int i = 0; i < names.Length; i++) names[i] = WarReports.Columns[i].ToString();

            var ledger = new List<WarLedgerRow>();
            foreach (var row in WarReports.Ledger())
                ledger.Add(new WarLedgerRow { Label = row.Label, Values = row.Values });

            var leaders = new List<WarLeaderRow>();
            // The leaders come from the store, so a connected character's war points show as they
            // were last saved.
            foreach (TopPlayerEntry p in TopPlayersFromStore(WarWindowLimit))
                leaders.Add(new WarLeaderRow
                {
                    Rank = p.Rank, Name = p.Name, Race = p.Race, Kingdom = p.Kingdom.ToString(),
                    Level = p.Level, WarPoints = p.WarPoints
                });

            conn.Send(new WarResponse { KingdomNames = names, Ledger = ledger.ToArray(), Leaders = leaders.ToArray() });
        }

        /// <summary>Every window that has been moved, for this connection's account</summary>
        private void OnWindowLayout(NetworkConnectionToClient conn, WindowLayoutRequest message)
        {
            string account = AccountAuthenticator.AccountFor(conn);
            if (account == null) { conn.Disconnect(); return; }
            conn.Send(new WindowLayoutResponse { Windows = LayoutFor(account) });
        }

        private WindowPlacement[] LayoutFor(string account)
        {
            var moved = new List<WindowPlacement>();
            foreach (WindowRecord w in Store.Windows.Load(account))
            {
                // Rows for window names that are no longer known are left out of the reply but
                // stay in the store.
                if (!WindowNames.Known(w.Window)) continue;
                moved.Add(new WindowPlacement { Window = w.Window, X = w.X, Y = w.Y });
            }
            return moved.ToArray();
        }

        /// <summary>
        /// Where one window is. The client sends up only a window that actually moved.
        /// </summary>
        private void OnWindowMoved(NetworkConnectionToClient conn, WindowMovedRequest message)
        {
            string account = AccountAuthenticator.AccountFor(conn);
            if (account == null) { conn.Disconnect(); return; }

            // A client naming an unknown window is a bug there, not here; drop it rather than grow
            // one row per window the project ever had, because nothing would ever use them.
            if (!WindowNames.Known(message.Window)) return;

            // A position that WindowLayout.Sane rejects is dropped without an answer, so the saved
            // placement is kept.
            if (!WindowLayout.Sane(new LayoutPoint(message.X, message.Y))) return;

            Store.Windows.Save(new WindowRecord
            {
                Account = account, Window = message.Window, X = message.X, Y = message.Y
            });
        }

        /// <summary>
        /// `redo windows` -- forget where the player put their windows.
        ///
        /// The saved rows are what put them back, so clearing them is the whole of it. The empty
        /// reply is what overwrites the client's placements for the windows that are open right now.
        /// </summary>
        private void ResetWindows(Character actor)
        {
            if (actor == null) return;

            var view = CharacterRegistry.ViewFor(actor);
            if (view == null || view.connectionToClient == null) return;

            string account = AccountAuthenticator.AccountFor(view.connectionToClient);
            if (account == null) return;

            Store.Windows.Clear(account);
            // The empty reply goes only to this character's own connection.
            view.connectionToClient.Send(new WindowLayoutResponse { Windows = Array.Empty<WindowPlacement>() });
        }

        private void OnAttribute(NetworkConnectionToClient conn, AttributeRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            // With no character, the reply is the default response, not nothing, so the client is
            // never left waiting.
            if (c == null) { conn.Send(default(AttributeResponse)); return; }

            // one message, everything the attribute screen needs
            AttributeSheet s = AttributeSheet.For(c);
            var to = new int[Character.StatCount];
            // The five trainable caps are indexed by the Stat values 0 to 4.
            for (int i = 0; i < Character.StatCount; i++)
                to[i] = StatCaps.Trainable(c.RaceName, c.ClassName, (Stat)i, c.IsNpc, c.Level);

            conn.Send(new AttributeResponse
            {
                Name = s.Name, ClassName = s.ClassName, RaceName = s.RaceName,
                Kingdom = s.Kingdom.ToString(), Level = s.Level, PlayedHours = s.PlayedHours,

                Health = s.Health, MaxHealth = s.MaxHealth,
                Mana = s.Mana, MaxMana = s.MaxMana,
                Stamina = s.Stamina, MaxStamina = s.MaxStamina,

                BaseStats = s.BaseStats, CurrentStats = s.CurrentStats,
                TrainableTo = to,

                HitRoll = s.HitRoll, DamRoll = s.DamRoll,
                CarriedWeight = s.CarriedWeight, CarryCapacity = s.CarryCapacity,
                Gold = s.Gold, Silver = s.Silver,

                Trains = s.Trains, Wimpy = s.Wimpy,
                Experience = s.Experience,
                ExperienceToLevel = s.ExperienceToLevel ?? 0,
                HasNextLevel = s.ExperienceToLevel != null,

                WarPoints = s.WarPoints, EnemiesKilled = s.EnemiesKilled,
                LegendsKilled = s.LegendsKilled, PlayerKilled = s.PlayerKilled,
                FinalBlows = s.FinalBlows, Raids = s.Raids,

                // `train` needs a trainer, so the screen needs to know whether one is here at all
                TrainerNear = TrainVerb.TrainerNear(NearTo(c))
            });
        }

        /// <summary>
        /// Their own score sheet -- the same recomputation `score` runs, nothing decided here.
        /// </summary>
        private void OnScore(NetworkConnectionToClient conn, ScoreRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null) { conn.Send(default(ScoreResponse)); return; }

            ScoreSheet s = ScoreSheet.For(c);

            var offense = new List<ScoreBarRow>();
            // The wielded proficiency bar is added only when there is one, so Offense holds two or
            // three rows.
            if (s.WieldedProficiency is ScoreBar wielded) offense.Add(Row(wielded));
            offense.Add(Row(s.HitBonus));
            offense.Add(Row(s.DamageBonus));

            var armor = new List<ArmourRow>();
            foreach (ArmourRating rating in s.Armour)
            {
                armor.Add(new ArmourRow
                {
                    Category = ScoreListing.NameOf(rating.Category),
                    Description = rating.Description,
                    Percent = rating.Percent,
                    ArmourClass = rating.ArmourClass
                });
            }

            conn.Send(new ScoreResponse
            {
                Strategy = s.Strategy.ToString(),
                Offense = offense.ToArray(),
                Defense = new[] { Row(s.Parry), Row(s.Dodge) },
                Armour = armor.ToArray()
            });
        }

        private static ScoreBarRow Row(ScoreBar bar)
        {
            return new ScoreBarRow { Label = bar.Label, Percent = bar.Percent, Value = bar.Value, Max = bar.Max };
        }

        /// <summary>
        /// `train` from the attribute window: the <b>same</b> path `train` takes, with the
        /// characters standing nearby, and the same wordings told back to the player.
        /// </summary>
        private void OnTrain(NetworkConnectionToClient conn, TrainRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null) return;

            // The target number is cast unchecked. TrainVerb.WordFor and Train handle what it maps
            // to.
            TrainTarget target = (TrainTarget)message.Target;

            foreach (string line in TrainVerb.Train(c, TrainVerb.WordFor(target), NearTo(c)))
                Messenger.Send(c, GameMessage.System(line));

            var view = conn.identity != null ? conn.identity.GetComponent<CharacterView>() : null;
            // The projection is pushed before the attribute reply, so the body's state is current
            // when the sheet goes out.
            if (view != null) view.PushProjection();

            OnAttribute(conn, default);
        }

        /// <summary>
        /// The characters within <see cref="NearRange"/> of this one, including themselves.
        /// </summary>
        private static List<Character> NearTo(Character who)
        {
            var near = new List<Character>();
            if (who == null) return near;

            var anchor = CharacterRegistry.ViewFor(who);
            if (anchor == null) return near;

            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view == null || view.Character == null) continue;
                // The distance is 3D on the transforms and not on the Character's X and Y. A view
                // exactly NearRange away is counted as near, and the anchor itself is always
                // included at distance 0.
                if (Vector3.Distance(view.transform.position, anchor.transform.position) > NearRange) continue;
                near.Add(view.Character);
            }
            return near;
        }

        private void OnSkillbook(NetworkConnectionToClient conn, SkillbookRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null)
            {
                conn.Send(new SkillbookResponse { Skills = Array.Empty<SkillbookRow>() });
                return;
            }

            var rows = new List<SkillbookRow>();
            foreach (string name in SkillEffects.Names)
            {
                // Only skills the character can use are listed, in SkillEffects.Names order.
                if (!SkillUse.CanUse(c, name)) continue;
                rows.Add(new SkillbookRow
                {
                    Id = name,
                    Label = ToolbarLayout.ShortLabel(name),
                    Percent = SkillLookup.Of(c, name),
                    Mana = SkillUse.ManaCost(c, name),
                    IsSpell = SkillLookup.IsSpell(name)
                });
            }
            conn.Send(new SkillbookResponse { Skills = rows.ToArray() });
        }

        private void OnToolbarSet(NetworkConnectionToClient conn, ToolbarSetRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }
            Character c = CharacterFor(conn);
            if (c == null) return;

            // Kind 0 or an empty id clears the slot with a default action.
            ToolbarAction action = message.Kind == 0 || string.IsNullOrEmpty(message.Id)
                ? default
                : new ToolbarAction
                {
                    Id = message.Id,
                    Kind = (ToolbarActionKind)message.Kind,
                    ShortLabel = ToolbarLayout.ShortLabel(message.Id)
                };
            ToolbarLayout.Set(c, message.Slot, action);

            // the player's own combat controller holds the toolbar copy; refresh it so the
            // bar updates straight away
            var combat = conn.identity != null ? conn.identity.GetComponent<PlayerCombatInput>() : null;
            if (combat != null) combat.SendToolbar();
        }

        private void OnToolbarMove(NetworkConnectionToClient conn, ToolbarMoveRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }
            Character c = CharacterFor(conn);
            if (c == null) return;

            ToolbarLayout.Swap(c, message.From, message.To);

            var combat = conn.identity != null ? conn.identity.GetComponent<PlayerCombatInput>() : null;
            if (combat != null) combat.SendToolbar();
        }

        private void OnInventoryUnequip(NetworkConnectionToClient conn, InventoryUnequipRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null) return;

            // remove whatever is worn in that slot
            var slot = (WearLocation)message.Slot;
            // An out-of-range slot is caught before the cast value is used, and gets the same
            // wording as a missing item.
            List<string> said = message.Slot >= 0 && message.Slot < Carrying.MaxWear
                ? ItemVerbs.RemoveItem(c, c.WornAt(slot))
                : new List<string> { "You do not have that item." };

            foreach (string line in said)
                Messenger.Send(c, GameMessage.System(line));

            OnEquipment(conn, default);
            SendInventory(conn);
        }

        private void OnInventoryDrop(NetworkConnectionToClient conn, InventoryDropRequest message)
        {
            Act(conn, message.Handle, (actor, item) => ItemVerbs.DropItem(actor, item));
        }

        private void OnInventoryStore(NetworkConnectionToClient conn, InventoryStoreRequest message)
        {
            int containerHandle = message.ContainerHandle;
            Act(conn, message.Handle, (actor, item) =>
            {
                Item container = InventoryListing.Find(actor, containerHandle);
                // The container is looked up by handle among carried items, so storing into
                // something that is not carried is refused.
                return container == null
                    ? new List<string> { "You do not have that item." }
                    : ItemVerbs.PutItem(actor, item, container);
            });
        }

        /// <summary>
        /// What may be done with one carried item, row for row as the rules offer it. A handle
        /// that names nothing carried gets an empty menu, which the client does not open.
        /// </summary>
        private void OnItemMenu(NetworkConnectionToClient conn, ItemMenuRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            Item item = c != null ? InventoryListing.Find(c, message.Handle) : null;
            var rows = new List<ItemMenuRow>();
            if (item != null)
            {
                foreach (ItemMenuEntry entry in ItemMenu.For(c, item))
                {
                    rows.Add(new ItemMenuRow
                    {
                        Action = (byte)entry.Action,
                        Label = entry.Label,
                        Enabled = entry.Enabled,
                        Reason = entry.Reason ?? "",
                        Magic = entry.Magic
                    });
                }
            }
            conn.Send(new ItemMenuResponse
            {
                Handle = message.Handle,
                Title = item != null ? item.ShortDescription : "",
                Rows = rows.ToArray()
            });
        }

        /// <summary>
        /// A row of the item menu chosen. Only a row the menu offers now, and enabled, is carried
        /// out: equipping and dropping act on that very item, the rest go as the command the
        /// action is sent as.
        /// </summary>
        private void OnInventoryAction(NetworkConnectionToClient conn, InventoryActionRequest message)
        {
            var action = (ItemAction)message.Action;
            Act(conn, message.Handle, (actor, item) =>
            {
                bool offered = false;
                foreach (ItemMenuEntry entry in ItemMenu.For(actor, item))
                    if (entry.Action == action && entry.Enabled) offered = true;
                if (!offered) return new List<string> { "You can't do that now." };

                if (action == ItemAction.Equip) return ItemVerbs.WearItem(actor, item);
                if (action == ItemAction.Drop) return ItemVerbs.DropItem(actor, item);

                string verb = ItemUse.VerbName(action);
                string keyword = item.Template.Name.Split(' ')[0];
                string spell = SpellFor(action);
                CommandDispatcher.Execute(actor, spell != null
                    ? verb + " '" + spell + "' " + keyword
                    : verb + " " + keyword);
                return new List<string>();
            });
        }

        /// <summary>The spell an item menu's magic row casts, or null for a row that casts none.</summary>
        private static string SpellFor(ItemAction action)
        {
            switch (action)
            {
                case ItemAction.Fireproof: return "fireproof";
                case ItemAction.EnchantArmour: return "enchant armor";
                case ItemAction.EnchantWeapon: return "enchant weapon";
                case ItemAction.CreateWater: return CreationSpells.CreateWaterEntry.Name;
                case ItemAction.Recharge: return RechargeSpell.Entry.Name;
                default: return null;
            }
        }

        /// <summary>
        /// Every verb the inventory panel can drive starts the same way: find the named item
        /// among what the player is carrying, or say it is gone -- then run the verb, then
        /// tell the player. ``verb`` is the one thing that differs.
        /// </summary>
        private void Act(NetworkConnectionToClient conn, int handle,
            Func<Character, Item, List<string>> verb)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null) return;

            Item item = InventoryListing.Find(c, handle);
            // A stale handle gets the message and a fresh inventory; the verb does not run.
            List<string> said = item != null ? verb(c, item)
                                             : new List<string> { "You do not have that item." };

            foreach (string line in said)
                Messenger.Send(c, GameMessage.System(line));

            SendInventory(conn);
        }

        /// <summary>
        /// Ships what the player is carrying as a finished, ordered list -- the same
        /// ``InventoryListing`` ``inventory`` reads, so the panel and the command cannot
        /// disagree about what is on the character or where each thing sits.
        /// </summary>
        private void SendInventory(NetworkConnectionToClient conn)
        {
            Character c = CharacterFor(conn);
            if (c == null)
            {
                conn.Send(new InventoryResponse { Items = Array.Empty<InventoryItemRow>() });
                return;
            }

            var rows = new List<InventoryItemRow>();
            foreach (InventoryRow row in InventoryListing.Rows(c))
            {
                rows.Add(new InventoryItemRow
                {
                    Handle = row.Item.InstanceId,
                    Depth = row.Depth,
                    Group = (int)row.Group,
                    IsContainer = row.IsContainer,
                    CanEquip = Equipment.ChooseSlot(c, row.Item.Template) != WearLocation.None,
                    Display = ItemListing.Describe(c, row.Item),
                    Vnum = row.Item.Template.Vnum,
                    Type = (int)row.Item.Template.Type,
                    Detail = string.Join("\n", IdentifyListing.Describe(row.Item))
                });
            }

            conn.Send(new InventoryResponse
            {
                Items = rows.ToArray(),
                Gold = c.Gold,
                Silver = c.Silver,
                Weight = Carrying.CarriedWeight(c),
                MaxWeight = Carrying.MaxWeight(c),
                Count = Carrying.CarriedCount(c),
                MaxCount = Carrying.MaxCount(c)
            });
        }

        // --- batchmode harness ----------------------------------------------------------

        /// <summary>
        /// Arranges a screenshot when the command line asks for one, or does nothing.
        /// </summary>
        private void StartScreenshot()
        {
            if (string.IsNullOrWhiteSpace(Options.Screenshot)) return;

            var go = new GameObject("Screenshot");
            var cap = go.AddComponent<ScreenshotOnCue>();
            cap.Path = Options.Screenshot;
            cap.AfterSeconds = Options.ScreenshotAfterSeconds;
        }

        /// <summary>
        /// `-bots`: a load harness driving that many bots.
        ///
        /// Takes the first registered prefab rather than naming one.
        /// </summary>
        private void StartLoadHarness()
        {
            // Zero or a negative count means no harness.
            if (Options.Bots <= 0) return;

            // The first registered spawn prefab serves as the body for bots, repopulated mobiles
            // and loaded mobiles alike.
            GameObject prefab = spawnPrefabs.Count > 0 ? spawnPrefabs[0] : null;
            if (prefab == null)
            {
                UnityEngine.Debug.LogWarning("[SelroVan] -bots was asked for but there is no spawn prefab" +
                    " to use. No harness.");
                return;
            }

            var go = new GameObject("LoadHarness");
            var harness = go.AddComponent<LoadHarness>();
            harness.Bots = Options.Bots;
            harness.Spread = Options.Spread == BotSpread.Cluster
                ? LoadHarness.Placement.Cluster
                : LoadHarness.Placement.World;
            harness.CsvPath = Options.LoadCsv;
            harness.BotPrefab = prefab;
        }

        private void OnCommand(NetworkConnectionToClient conn, CommandRequest message)
        {
            if (AccountAuthenticator.AccountFor(conn) == null) { conn.Disconnect(); return; }

            Character c = CharacterFor(conn);
            if (c == null) return;

            // clamp before parsing: a line is at most 256 characters
            string line = message.Line ?? "";
            if (line.Length > CommandParsing.MaxInputLength)
                line = line.Substring(0, CommandParsing.MaxInputLength);

            CommandDispatcher.Execute(c, line);

            // ask once, here, for every inventory verb at once
            InventoryChanged.Notify(c);
        }

        /// <summary>
        /// The inventory greets a change with the same fetch the panel's Refresh makes,
        /// but without anybody having to think about it.
        /// </summary>
        private void PushInventoryFor(Character character)
        {
            if (character == null) return;

            var view = CharacterRegistry.ViewFor(character);
            if (view == null || view.connectionToClient == null) return;

            SendInventory(view.connectionToClient);
        }

        /// <summary>
        /// Every item on the ground and every item a living character carries, where it is.
        /// </summary>
        private static IEnumerable<SelroVan.Rules.World.LocatedItem> LocatedItems()
        {
            foreach (GroundItem lying in Ground.All)
                yield return new SelroVan.Rules.World.LocatedItem { Item = lying.Item, X = lying.X, Y = lying.Y };
            foreach (Character carrier in CharacterRegistry.Living)
                foreach (Item item in carrier.Inventory)
                    yield return new SelroVan.Rules.World.LocatedItem { Item = item, Carrier = carrier, X = carrier.X, Y = carrier.Y };
        }

        private static Character CharacterFor(NetworkConnectionToClient conn)
        {
            // A connection with no identity has no character yet, for example while at character
            // select.
            if (conn?.identity == null) return null;

            var view = conn.identity.GetComponent<CharacterView>();
            return view != null ? view.Character : null;
        }

        /// <summary>
        /// The character they say they want, checked and then spawned as their networked body.
        /// </summary>
        private void OnCharacterSelect(NetworkConnectionToClient conn, CharacterSelectRequest message)
        {
            string account = AccountAuthenticator.AccountFor(conn);
            if (account == null)
            {
                conn.Disconnect();
                return;
            }

            // A connection that already owns a body is refused before any load. Without this check
            // a second select could spawn a second body for one connection.
            if (conn.identity != null)
            {
                conn.Send(new CharacterSelectFailed { Message = "You are already playing a character." });
                return;
            }

            // ownership is checked here on the server, with the account the connection authenticated as
            // and never with one sent down from the client, so a character name alone is not enough to
            // walk into somebody else's life
            CharacterRecord record;
            if (!Store.Characters.TryLoad(message.Name, out record))
            {
                conn.Send(new CharacterSelectFailed { Message = "No such character." });
                return;
            }

            // The comparison is ordinal and so case-sensitive. An account named in different case
            // from the record's owner is refused, and the reply is the same "No such character." a
            // missing name gets, so a stranger cannot tell the two apart.
            if (!string.Equals(record.Account, account, StringComparison.Ordinal))
            {
                UnityEngine.Debug.LogWarning("[SelroVan] Account '" + account + "' tried to select '" + record.Name +
                    "', which belongs to '" + record.Account + "'.");
                conn.Send(new CharacterSelectFailed { Message = "No such character." });
                return;
            }

            // This check covers every connection, so one character cannot be in the world twice,
            // whether from two clients of the same account or from a stale session.
            if (IsAlreadyPlaying(record.Name))
            {
                conn.Send(new CharacterSelectFailed { Message = "That character is already playing." });
                return;
            }

            // `wizlock`: made <i>before</i> the body is conjured, so a refused selection leaves
            // nothing to clean up. Trust governs it, falling back to level.
            if (!ServerLocks.MayLogIn(record.Trust > 0 ? record.Trust : record.Level))
            {
                conn.Send(new CharacterSelectFailed { Message = "The game is wizlocked." });
                return;
            }

            // a denied character (`deny`) cannot get back in; enforced here on the server
            if ((record.PlayerFlags & (int)SelroVan.Rules.Flags.PlrFlags.Deny) != 0)
            {
                UnityEngine.Debug.Log("[SelroVan] Denied character '" + record.Name + "' was refused at character select.");
                conn.Send(new CharacterSelectFailed { Message = "That character has been denied access." });
                return;
            }

            // Spawn can still refuse on a missing prefab or view; in that case it sends its own
            // failure message.
            Spawn(conn, record);
        }

        /// <summary>
        /// Whether somebody under this name is in the world right now, on <i>any</i> connection.
        /// </summary>
        private bool IsAlreadyPlaying(string name)
        {
            foreach (PlayingCharacter other in playing.Values)
            {
                if (string.Equals(other.Character.Name, name, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Conjures the character body for an authenticated connection, gives it the saved state,
        /// binds it to the engine-side ``Character``, and lets Mirror replicate it to everybody.
        /// </summary>
        private void Spawn(NetworkConnectionToClient conn, CharacterRecord record)
        {
            // ToCharacter builds a fresh Character from the record. The record is kept alongside
            // it in `playing`, and every later save writes back into that same record.
            Character character = CharacterMapping.ToCharacter(record);

            // a character saved mid-fight must not stand up still fighting
            character.Position = Position.Standing;
            // Standing is set before ClampPools, so whatever the clamp depends on sees a standing
            // character.
            character.ClampPools();

            if (playerPrefab == null)
            {
                UnityEngine.Debug.LogError("[SelroVan] No player prefab assigned; cannot spawn.");
                conn.Send(new CharacterSelectFailed { Message = "The server is misconfigured." });
                return;
            }

            // The body is placed at the saved coordinates, which may change below.
            // ApplyPositionToTransform runs after any relocation and moves the transform to the
            // final spot.
            GameObject go = UnityEngine.Object.Instantiate(
                playerPrefab, new Vector3(character.X, character.Y, 0f), Quaternion.identity);
            go.name = character.Name;

            var view = go.GetComponent<CharacterView>();
            if (view == null)
            {
                UnityEngine.Debug.LogError("[SelroVan] Player prefab has no CharacterView; cannot spawn.");
                UnityEngine.Object.Destroy(go);
                conn.Send(new CharacterSelectFailed { Message = "The server is misconfigured." });
                return;
            }

            // Bind runs before any relocation, so the view holds this Character and later edits to
            // X and Y reach it through ApplyPositionToTransform.
            view.Bind(character);

            // (0,0) is the default for a character that has never been saved, not its real
            // position. Anywhere else must be walkable ground in the loaded map, or they are recalled.
            bool neverSaved = character.X == 0f && character.Y == 0f;
            // A saved position is checked against the loaded map only when a map is active.
            // Without an active WorldGrid the saved coordinates are trusted as they stand, because
            // there is nothing to check them against.
            if (!neverSaved && WorldGrid.Active != null && !WorldGrid.Active.Grid.IsWalkable(character.X, character.Y))
            {
                UnityEngine.Debug.Log("[SelroVan] '" + character.Name + "' was saved at (" + character.X.ToString("0.#") + ", " +
                    character.Y.ToString("0.#") + "), which is not walkable in the loaded map. Recalling them.");
                neverSaved = true;
            }

            if (neverSaved)
            {
                // a new character goes to their kingdom's recall room; failing that, to whatever
                // ground is walkable
                System.Nullable<System.ValueTuple<float, float>> to =
                    KingdomRooms.RecallPosition(character.Kingdom);

                // A recall room wins over the grid search. Only when the kingdom has no recall
                // room, and a map is loaded, is the character placed on any walkable ground. With
                // neither one, the character stays at its coordinates, (0,0) for a new character.
                if (to != null)
                {
                    character.X = to.Value.Item1;
                    character.Y = to.Value.Item2;
                }
                else if (WorldGrid.Active != null)
                {
                    UnityEngine.Debug.LogWarning("[SelroVan] No recall room for " + character.Kingdom +
                        " in the loaded map, so '" + character.Name +
                        "' is being placed on whatever ground is walkable.");

                    Vector2 found = WorldGrid.Active.FindSpawnPoint();
                    character.X = found.x;
                    character.Y = found.y;
                }
            }

            view.ApplyPositionToTransform();

            // The character is entered in `playing` before any save. SaveOne finds the character
            // only through this table, so the save at the end of Spawn would do nothing if this
            // line came after it.
            playing[conn.connectionId] = new PlayingCharacter { Character = character, Record = record };
            LoadBank(character.Account);

            // a character is not let in dead: they come back at the floor, not healthy
            character.Health = Math.Max(character.Health, 1);

            // The flag is set on the record, and the mapping copies the character into that same
            // record. The spawn save below therefore writes Online = true together with the
            // character's current state.
            record.Online = true;
            NetworkServer.AddPlayerForConnection(conn, go);

            CharacterView.ExchangeLabelsOnEntry(view);

            UnityEngine.Debug.Log("[SelroVan] '" + character.Name + "' entered the world at (" +
                character.X.ToString("0.##") + ", " + character.Y.ToString("0.##") + "). " +
                playing.Count.ToString() + " character(s) playing, " +
                NetworkServer.connections.Count.ToString() + " connection(s).");

            // not on the timer: a character who has just arrived must not be lost if the
            // server were to die before the next timed save
            SaveOne(conn.connectionId, "spawn");
        }

        /// <summary>
        /// On the save interval: characters, the warscore and banks are saved and expired bans
        /// lifted. Repopulation runs on its own clock.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Nothing runs on a client-only process or once the store has closed.
            if (!NetworkServer.active || storeDisposed) return;

            if (Time.time >= nextSaveTime)
            {
                // The next save is scheduled from now, not from the old deadline, so a long frame
                // shifts later saves back instead of bunching them up.
                nextSaveTime = Time.time + Config.SaveIntervalSeconds;
                SaveAllOnline("interval");
                SaveWarscore();
                SaveBanks();

                // Expired bans are swept on the save clock, so a ban can outlast its expiry by up
                // to one save interval.
                SweepBans();
            }

            TickRepopulation();
            PushGroups();
        }

        /// <summary>what each connection was last told of its group, so a roster goes out only when it changed</summary>
        private readonly Dictionary<int, string> sentGroups = new Dictionary<int, string>();

        /// <summary>
        /// Tells each player who else is in their group: on entering the world, and again
        /// whenever the group's make-up changes. An empty roster means no group.
        /// </summary>
        private void PushGroups()
        {
            // A connection that has left the world is forgotten, so its next entry is told again.
            foreach (int connectionId in new List<int>(sentGroups.Keys))
                if (!playing.ContainsKey(connectionId)) sentGroups.Remove(connectionId);

            foreach (KeyValuePair<int, PlayingCharacter> entry in playing)
            {
                Character c = entry.Value.Character;
                List<Character> others = SelroVan.Rules.Groups.GroupRoster.Others(c, c.Group);
                int shown = Math.Min(others.Count, SelroVan.Rules.Groups.GroupRoster.MaxFrames);

                var rows = new GroupMemberRow[shown];
                var key = new System.Text.StringBuilder();
                for (int i = 0; i < shown; i++)
                {
                    Character member = others[i];
                    CharacterView memberView = CharacterRegistry.ViewFor(member);
                    rows[i] = new GroupMemberRow
                    {
                        NetId = memberView != null ? memberView.netId : 0,
                        Name = member.Name,
                        Level = member.Level,
                        Health = member.Health, MaxHealth = member.MaxHealth,
                        Mana = member.Mana, MaxMana = member.MaxMana,
                        Stamina = member.Stamina, MaxStamina = member.MaxStamina,
                        Affects = Array.Empty<CharacterView.AffectBadge>()
                    };
                    key.Append(member.Name).Append('/').Append(rows[i].NetId).Append(';');
                }

                string said;
                if (sentGroups.TryGetValue(entry.Key, out said) && said == key.ToString()) continue;

                CharacterView view = CharacterRegistry.ViewFor(c);
                if (view == null || view.connectionToClient == null) continue;
                sentGroups[entry.Key] = key.ToString();
                view.connectionToClient.Send(new GroupResponse { Members = rows });
            }
        }

        /// <summary>
        /// Repopulates every area file, every 100 seconds.
        /// </summary>
        private void TickRepopulation()
        {
            if (Time.time < nextRepopTime) return;
            // The next pass is set before the work, so a pass that throws still waits the full 100
            // seconds before the next one.
            nextRepopTime = Time.time + Repopulator.SecondsPerAreaPulse;

            string dir = AreasDirectory();
            if (!Directory.Exists(dir)) return;

            IRandomSource random = CombatService.Active != null && CombatService.Active.Random != null
                    ? CombatService.Active.Random
                    : new SystemRandomSource();

            // where everyone is standing this tick -- gathered once for the whole sweep rather
            // than once per area file, because players move between files as well as within one
            var players = new List<ValueTuple<float, float>>();

            // and what is standing where, so a limit is counted over the whole world
            var population = new WorldPopulation();

            foreach (CharacterView view in CharacterRegistry.All)
            {
                Character character = view == null ? null : view.Character;
                // Dead characters count neither as players nor toward the population.
                if (character == null || character.IsDead) continue;

                if (!character.IsNpc)
                {
                    players.Add(new ValueTuple<float, float>(character.X, character.Y));
                }
                else if (character.MobVnum > 0 && WorldRooms.TryRoomAt(character.X, character.Y, out int room))
                {
                    population.Add(character.MobVnum, room);
                }
            }

            // an object lying on the ground counts the same way a mobile does
            foreach (GroundItem pile in Ground.All)
            {
                if (pile.Item?.Template != null && WorldRooms.TryRoomAt(pile.X, pile.Y, out int room))
                    population.Add(pile.Item.Template.Vnum, room);
            }

            int spawned = 0;

            foreach (string path in Directory.GetFiles(dir, "*.are"))
            {
                try
                {
                    // Each file is read from disk again on every tick, so an edited area file
                    // takes effect on the next pass.
                    AreaFile file = AreaReader.Read(File.ReadAllText(path), Path.GetFileName(path));

                    // The rooms are registered again before the tick, so the room lookups for this
                    // file use the file as it was just read.
                    WorldRooms.Register(file);

                    // Repopulators are keyed by full path, so a renamed file starts with fresh
                    // bookkeeping.
                    ResetResult result = Repopulation(path).Tick(file, random, players, population);

                    foreach (PendingMobile entry in result.Mobiles)
                    {
                        if (GiveBody(entry)) spawned++;
                    }

                    foreach (PendingObject entry in result.Objects)
                    {
                        Ground.Put(entry.Item, entry.X, entry.Y);
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning("[SelroVan] Repopulating '" + Path.GetFileName(path) + "' failed: " + ex.Message);
                }
            }

            if (spawned > 0)
                UnityEngine.Debug.Log("[SelroVan] Repopulation spawned " + spawned.ToString() + " creature(s).");
        }

        /// <summary>
        /// One repopulator per area file, kept between ticks, so each file's spawn bookkeeping
        /// survives from one pass to the next.
        /// </summary>
        private readonly Dictionary<string, Repopulator> repopulators = new Dictionary<string, Repopulator>();

        private Repopulator Repopulation(string path)
        {
            Repopulator repopulator;
            if (!repopulators.TryGetValue(path, out repopulator))
            {
                repopulator = new Repopulator();
                repopulators[path] = repopulator;
            }
            return repopulator;
        }

        /// <summary>
        /// Writes one playing character back to their saved record.
        /// </summary>
        private void SaveOne(int connectionId, string reason)
        {
            if (storeDisposed) return;

            PlayingCharacter entry;
            if (!playing.TryGetValue(connectionId, out entry)) return;

            try
            {
                // ToRecord writes into the record held in `playing`, which is the same object
                // later saves reuse.
                CharacterMapping.ToRecord(entry.Character, entry.Record);
                Store.Characters.Save(entry.Record);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[SelroVan] Saving '" + entry.Character.Name + "' (" + reason + ") failed: " + ex);
            }
        }

        // --- the war ledger ------------------------------------------------------------

        /// <summary>
        /// The ledger is one row of counters per kingdom, so it is loaded whole rather than
        /// row by row, replacing what ``Warscore`` held.
        /// </summary>
        private void LoadWarscore()
        {
            Warscore.Clear();
            foreach (WarscoreRecord record in Store.War.Load())
            {
                Kingdom kingdom = (Kingdom)record.Kingdom;
                // A kingdom number that Warscore cannot index is skipped rather than restored.
                if (!Warscore.Indexable(kingdom)) continue;

                Warscore.Restore(kingdom, new WarTally
                {
                    Killed = record.Killed,
                    Lost = record.Lost,
                    LegendsKilled = record.LegendsKilled,
                    LegendsLost = record.LegendsLost,
                    Raids = record.Raids,
                    BeenRaided = record.BeenRaided
                });
            }
        }

        // --- banks ------------------------------------------------------------------------

        /// <summary>
        /// One account's bank the first time it is wanted.
        /// </summary>
        private void LoadBank(string account)
        {
            if (string.IsNullOrWhiteSpace(account) || storeDisposed) return;
            // A bank already in memory is not loaded again, so a second login keeps the live
            // balance.
            if (Banks.Known(account)) return;

            Banks.Restore(account, BankMapping.ToBank(Store.Banks.Load(account)));
        }

        /// <summary>
        /// Every bank in memory goes back out.
        /// </summary>
        private void SaveBanks()
        {
            if (storeDisposed) return;

            foreach (KeyValuePair<string, Bank> account in Banks.All)
                Store.Banks.Save(BankMapping.ToRecord(account.Key, account.Value));
        }

        private void SaveWarscore()
        {
            // A start that failed has no store (or has closed it) by the time OnStopServer saves.
            if (storeDisposed || Store == null) return;

            // Only the kingdoms in WarReports.Columns are written.
            foreach (Kingdom kingdom in WarReports.Columns)
            {
                WarTally tally = Warscore.Of(kingdom);
                Store.War.Save(new WarscoreRecord
                {
                    Kingdom = (int)kingdom,
                    Killed = tally.Killed,
                    Lost = tally.Lost,
                    LegendsKilled = tally.LegendsKilled,
                    LegendsLost = tally.LegendsLost,
                    Raids = tally.Raids,
                    BeenRaided = tally.BeenRaided
                });
            }
        }

        // --- bans -----------------------------------------------------------------

        /// <summary>
        /// Every stored ban is back in the table before anybody can connect.
        ///
        /// A ban that did not survive a restart would let somebody walk straight back in the first
        /// time the server was rebooted.
        /// </summary>
        private void LoadBans()
        {
            var loaded = new List<BanEntry>();
            foreach (BanRecord row in Store.Bans.Load())
            {
                var kind = (BanSubject)row.Kind;
                // An unknown kind is logged and dropped, but its row stays in the store.
                if (kind != BanSubject.Account && kind != BanSubject.Address)
                {
                    UnityEngine.Debug.LogWarning("[SelroVan] Ban on '" + row.Subject + "' has unknown kind " +
                        row.Kind + "; ignored.");
                    continue;
                }

                loaded.Add(new BanEntry
                {
                    Kind = kind,
                    Subject = row.Subject,
                    Reason = row.Reason ?? "",
                    SetBy = row.SetBy ?? "",
                    Authority = row.Authority,
                    SetAt = ParseInstant(row.SetAt) ?? DateTime.UtcNow,
                    ExpiresAt = ParseInstant(row.ExpiresAt)
                });
            }
            BanList.Restore(loaded);

            if (loaded.Count > 0)
                UnityEngine.Debug.Log("[SelroVan] " + loaded.Count.ToString() + " ban(s) in force.");
        }

        /// <summary>
        /// `ban` -- in force and on disk together, then anybody it catches goes now rather than
        /// being left to discover it at their next login.
        /// </summary>
        private void SetBan(BanEntry entry)
        {
            if (entry == null) return;

            // The ban is in force in memory before it is stored, and the ejection runs last.
            BanList.Set(entry);
            Store.Bans.Save(new BanRecord
            {
                Kind = (int)entry.Kind,
                Subject = entry.Subject,
                Reason = entry.Reason ?? "",
                SetBy = entry.SetBy ?? "",
                Authority = entry.Authority,
                SetAt = Instant(entry.SetAt),
                ExpiresAt = entry.ExpiresAt.HasValue ? Instant(entry.ExpiresAt.Value) : null
            });

            Eject(entry);
        }

        private void LiftBan(BanSubject kind, string subject)
        {
            BanList.Lift(kind, subject);
            Store.Bans.Remove((int)kind, subject);
        }

        /// <summary>
        /// Disconnects every connection the entry catches, by account or by address, after saving
        /// its character.
        /// </summary>
        private int Eject(BanEntry entry)
        {
            if (entry == null) return 0;

            var offenders = new List<NetworkConnectionToClient>();
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
            {
                if (conn == null) continue;
                // A connection with no account can still be caught by its address.
                string account = AccountAuthenticator.AccountFor(conn);
                if (entry.CatchesAccount(account) || entry.CatchesAddress(conn.address))
                    offenders.Add(conn);
            }

            foreach (NetworkConnectionToClient conn in offenders)
            {
                // The save runs before the disconnect. OnServerDisconnect then saves the character
                // again from the same `playing` entry.
                SaveOne(conn.connectionId, "banned");
                conn.Disconnect();
            }
            return offenders.Count;
        }

        /// <summary>
        /// Lifts every ban that has expired, so a ban ends whether or not anybody logs in to look.
        /// </summary>
        private void SweepBans()
        {
            // Each expired ban is lifted in memory and removed from the store.
            foreach (BanEntry ended in BanList.Expired(DateTime.UtcNow))
                LiftBan(ended.Kind, ended.Subject);
        }

        /// <summary>
        /// The build stamp: the application version if one is set, then when the rules assembly
        /// was written.
        /// </summary>
        private static string BuildStamp()
        {
            string version = Application.version;

            string built;
            if (Application.isEditor)
            {
                built = "editor";
            }
            else
            {
                try
                {
                    string rules = Path.Combine(Application.dataPath, "Managed", "SelroVan.Rules.dll");
                    // A missing file reads as written in 1601 rather than throwing.
                    built = File.Exists(rules)
                        ? File.GetLastWriteTimeUtc(rules).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                        : "unknown";
                }
                catch (Exception)
                {
                    built = "unknown";
                }
            }

            // With version "1.2" and a build time of 2024-05-01 10:00 the stamp reads "1.2
            // (2024-05-01 10:00)". With no version it is only the time, "editor" or "unknown".
            return string.IsNullOrEmpty(version) ? built : version + " (" + built + ")";
        }

        /// <summary>
        /// `report` -- into the server's own record.
        /// </summary>
        private long FileReport(PlayerReport report)
        {
            // Returns 0 when there is no store or the insert fails, the same value OnFeedback
            // sends for a report that was not filed.
            if (report == null || Store == null) return 0;

            try
            {
                long id = Store.Reports.Add(new ReportRecord
                {
                    Kind = (int)report.Kind,
                    CharName = report.Character,
                    Account = report.Account,
                    Level = report.Level,
                    ClassName = report.ClassName,
                    RaceName = report.RaceName,
                    Kingdom = (int)report.Kingdom,
                    X = report.X,
                    Y = report.Y,
                    Build = report.Build,
                    Body = report.Body,
                    Filed = report.Filed
                });
                // The id is written back onto the report passed in.
                report.Id = id;

                UnityEngine.Debug.Log("[SelroVan] " + ReportVerbs.NameOf(report.Kind) + " #" + id + " from " +
                    report.Character + ": " + report.Body);
                return id;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[SelroVan] Could not store a report: " + ex);
                return 0;
            }
        }

        private IReadOnlyList<PlayerReport> ReadReports()
        {
            var all = new List<PlayerReport>();
            if (Store == null) return all;

            try
            {
                foreach (ReportRecord row in Store.Reports.Load())
                    all.Add(new PlayerReport
                    {
                        Id = row.Id, Kind = (ReportKind)row.Kind,
                        Character = row.CharName ?? "", Account = row.Account ?? "",
                        Level = row.Level, ClassName = row.ClassName ?? "", RaceName = row.RaceName ?? "",
                        Kingdom = (Kingdom)row.Kingdom, X = row.X, Y = row.Y,
                        Build = row.Build ?? "", Body = row.Body ?? "", Filed = row.Filed ?? ""
                    });
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[SelroVan] Could not read the reports: " + ex);
            }
            return all;
        }

        /// <summary>
        /// Writes the filed reports as a page in doc/reports/.
        /// </summary>
        private void WriteReportPage()
        {
            if (Store == null) return;

            try
            {
                // An empty store writes no page.
                if (Store.Reports.Count() == 0) return;

                var all = ReadReports();
                if (all.Count == 0) return;

                string dir = ReportsDirectory();
                Directory.CreateDirectory(dir);

                // The next file name is chosen from the existing html pages, so older pages are
                // not overwritten.
                string file = ReportPage.NextFileName(Directory.GetFiles(dir, "*.html"));
                string path = Path.Combine(dir, file);

                File.WriteAllText(path, ReportPage.Render(all, Instant(DateTime.UtcNow), BuildStamp()));
                UnityEngine.Debug.Log("[SelroVan] Wrote " + all.Count + " report(s) to " + path);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[SelroVan] Could not write the report page: " + ex);
            }
        }

        /// <summary>
        /// doc/reports reached by walking up from the current directory, or a reports folder
        /// under the data path if there is no doc/ anywhere above.
        /// </summary>
        private static string ReportsDirectory()
        {
            // The walk stops at the first doc folder above the current directory, and reaches the
            // filesystem root before falling back.
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "doc");
                if (Directory.Exists(candidate)) return Path.Combine(candidate, "reports");
            }
            return Path.Combine(Application.dataPath, "reports");
        }

        /// <summary>
        /// Round-trippable, UTC, and text rather than a DateTime in the column.
        /// </summary>
        private static string Instant(System.DateTime value)
        {
            // The "o" format gives a round-trip ISO 8601 string. A value marked Local is converted
            // to UTC first; a value marked Unspecified is treated as local time by
            // ToUniversalTime.
            return value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        private static DateTime? ParseInstant(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;

            DateTime value;
            // Text with no offset is read as UTC and the result is kept in UTC. Unreadable text
            // gives null.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value) ? value : (DateTime?)null;
        }

        private List<TopPlayerEntry> TopPlayersFromStore(int limit)
        {
            var players = new List<TopPlayerEntry>();
            foreach (TopPlayerRecord row in Store.Characters.TopByWarPoints(limit))
            {
                players.Add(new TopPlayerEntry
                {
                    Name = row.Name,
                    Race = row.Race,
                    Kingdom = (Kingdom)row.Side,
                    Level = row.Level,
                    WarPoints = row.WarPoints
                });
            }

            // Ranks are assigned by WarReports.Rank after loading, not by the store.
            return WarReports.Rank(players);
        }

        /// <summary>
        /// `wipe war`'s server side: the stored and live ledger, and every character's war points.
        /// </summary>
        private void WipeWar(WarWipeTarget target)
        {
            if (WarWipeVerb.ClearsLedger(target))
            {
                // The live ledger is cleared along with the stored one, so the next timed save
                // does not restore it.
                WarWipeVerb.ClearLive(target);
                Store.War.Clear();
            }

            if (!WarWipeVerb.ClearsLeaderboard(target)) return;

            Store.Characters.ResetAllWarPoints();

            // and the live copies, or a character who is still connected would write their old
            // figure straight back at the next save
            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view == null || view.Character == null) continue;
                view.Character.WarPoints = 0;
            }
        }

        /// <summary>
        /// Saves every character that is currently in the world.
        ///
        /// The keys are snapshotted first, so the dictionary may change while the saves run.
        /// </summary>
        /// <param name="reason">What prompted this, for the log line.</param>
        public void SaveAllOnline(string reason)
        {
            if (storeDisposed) return;

            // The keys are copied first, so the dictionary can change while the saves run.
            foreach (int connectionId in new List<int>(playing.Keys))
                SaveOne(connectionId, reason);
        }

        /// <summary>
        /// A player is not disconnected when they quit -- they return to character selection.
        ///
        /// Saves the character, takes their body out of the world, and hands the connection
        /// back to the roster without closing it.
        /// </summary>
        public void ReturnToCharacterSelection(NetworkConnectionToClient conn)
        {
            if (conn == null) return;

            PlayingCharacter entry;
            if (playing.TryGetValue(conn.connectionId, out entry))
            {
                // The flag is cleared before the save, so the record is stored as offline.
                entry.Record.Online = false;

                // stood up before the save, so they are not pinned fighting on their next login
                entry.Character.Position = Position.Standing;

                SaveOne(conn.connectionId, "quit");
                // The entry is removed after the save, because SaveOne looks the character up
                // through `playing`.
                playing.Remove(conn.connectionId);
            }

            if (conn.identity != null)
                NetworkServer.RemovePlayerForConnection(conn, true);

            SendCharacterList(conn);
        }

        /// <summary>
        /// ``load mob``: a conjured mobile, given a body the way ``GiveBody`` gives the repopulator's
        /// ones, beside the loader.
        ///
        /// ``false`` is ``load`` saying it did not happen.
        /// </summary>
        public bool SpawnLoadedMobile(Character mob, Character loader)
        {
            if (mob == null || loader == null) return false;
            if (!NetworkServer.active) return false;

            GameObject prefab = spawnPrefabs.Count > 0 ? spawnPrefabs[0] : null;
            if (prefab == null)
            {
                UnityEngine.Debug.LogWarning("[SelroVan] `load mob` has no spawn prefab to use.");
                return false;
            }

            // beside the loader, not at the mobile's home
            Vector2 place = CommandDispatcher.PlaceBeside(loader);
            mob.X = place.x;
            mob.Y = place.y;

            var go = UnityEngine.Object.Instantiate(prefab, new Vector3(place.x, place.y, 0f), Quaternion.identity);
            go.name = mob.Name;

            CharacterView view = go.GetComponent<CharacterView>();
            if (view == null)
            {
                UnityEngine.Debug.LogError("[SelroVan] The mob prefab has no CharacterView; cannot load a mobile.");
                UnityEngine.Object.Destroy(go);
                return false;
            }

            view.Bind(mob);
            view.ApplyPositionToTransform();
            NetworkServer.Spawn(go);

            UnityEngine.Debug.Log("[SelroVan] " + loader.Name + " loaded '" + mob.Name + "' at (" +
                place.x.ToString("0.##") + ", " + place.y.ToString("0.##") + ").");
            return true;
        }

        /// <summary>
        /// Runs the resets of every authored area once at startup: creatures get bodies and
        /// objects are laid on the ground.
        /// </summary>
        private void RunAreaResets()
        {
            if (!NetworkServer.active) return;
            string dir = AreasDirectory();
            if (!Directory.Exists(dir)) return;

            IRandomSource random = CombatService.Active != null && CombatService.Active.Random != null
                    ? CombatService.Active.Random
                    : new SystemRandomSource();

            int spawnedBodies = 0;
            int placedObjects = 0;

            foreach (string path in Directory.GetFiles(dir, "*.are"))
            {
                try
                {
                    AreaFile file = AreaReader.Read(File.ReadAllText(path), Path.GetFileName(path));
                    // The startup reset passes 4f and null, a separate path from the repopulator,
                    // which tracks its own state per file.
                    ResetResult result = ResetRunner.RunAll(file, random, 4f, null);

                    foreach (PendingMobile entry in result.Mobiles)
                    {
                        if (GiveBody(entry)) spawnedBodies++;
                    }

                    foreach (PendingObject entry in result.Objects)
                    {
                        Ground.Put(entry.Item, entry.X, entry.Y);
                        placedObjects++;
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning("[SelroVan] Resets for '" + Path.GetFileName(path) +
                        "' failed: " + ex.Message);
                }
            }

            if (spawnedBodies > 0)
                UnityEngine.Debug.Log("[SelroVan] Resets populated the world with " + spawnedBodies.ToString() + " creature(s).");

            if (placedObjects > 0)
                UnityEngine.Debug.Log("[SelroVan] Resets laid " + placedObjects.ToString() + " object(s) on the ground.");
        }

        /// <summary>
        /// Gives a pending mobile a networked body and spawns it.
        ///
        /// false when a body could not be made.
        /// </summary>
        private bool GiveBody(PendingMobile pending)
        {
            GameObject prefab = spawnPrefabs.Count > 0 ? spawnPrefabs[0] : null;
            // A missing prefab or mobile returns false, so the caller does not count a body.
            if (prefab == null || pending.Mobile == null) return false;

            // A body scattered onto a room's wall stands on the nearest clear spot instead.
            if (WorldGrid.Active != null && SelroVan.Rules.Movement.Placement.TryClearNear(WorldGrid.Active.Grid,
                    pending.X, pending.Y, out pending.X, out pending.Y, SelroVan.Rules.Movement.Footprint.RadiusOf(pending.Mobile)))
            {
                pending.Mobile.X = pending.X;
                pending.Mobile.Y = pending.Y;
            }

            var go = UnityEngine.Object.Instantiate(prefab, new Vector3(pending.X, pending.Y, 0f), Quaternion.identity);
            go.name = pending.Mobile.Name;

            var view = go.GetComponent<CharacterView>();
            if (view == null)
            {
                UnityEngine.Object.Destroy(go);
                return false;
            }

            view.Bind(pending.Mobile);
            view.ApplyPositionToTransform();
            NetworkServer.Spawn(go);
            return true;
        }

        /// <summary>
        /// A client dropped. The character's entry is saved and forgotten; a connection that had
        /// already returned to the roster (``ReturnToCharacterSelection``) has nothing left to save.
        /// </summary>
        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            PlayingCharacter entry;
            if (playing.TryGetValue(conn.connectionId, out entry))
            {
                // This mirrors ReturnToCharacterSelection. A connection that has already quit has
                // no entry here, so nothing is saved twice.
                entry.Record.Online = false;

                // a body that drops is not left fighting; stood up here, the save then
                // persists that with them
                entry.Character.Position = Position.Standing;

                SaveOne(conn.connectionId, "disconnect");
                playing.Remove(conn.connectionId);
            }

            // they can never answer again
            AccountAuthenticator.Forget(conn);

            base.OnServerDisconnect(conn);
        }

        /// <summary>
        /// On *server* shutdown: save everyone, write the ledger and banks, drop the hooks and
        /// tables this server set up, write the report page and release the database.
        /// </summary>
        public override void OnStopServer()
        {
            // The online flags are cleared before the saves, so every record goes out as offline.
            foreach (PlayingCharacter entry in playing.Values)
                entry.Record.Online = false;

            SaveAllOnline("shutdown");
            SaveWarscore();
            SaveBanks();

            // `playing` is cleared after the saves. Clearing it first would leave SaveAllOnline
            // with nothing to save.
            playing.Clear();
            NetworkServer.UnregisterHandler<CharacterListRequest>();
            NetworkServer.UnregisterHandler<CharacterCreateRequest>();
            NetworkServer.UnregisterHandler<CharacterSelectRequest>();
            NetworkServer.UnregisterHandler<FeedbackRequest>();

            CommandDispatcher.LeaveWorld = null;
            LoadVerb.SpawnIntoWorld = null;
            CommandDispatcher.TopPlayers = null;
            CommandDispatcher.WipeWar = null;
            CommandDispatcher.ResetWindows = null;
            CommandDispatcher.SetBan = null;
            CommandDispatcher.LiftBan = null;
            CommandDispatcher.FileReport = null;
            CommandDispatcher.ReadReports = null;

            BanList.Clear();
            ServerLocks.Clear();
            Banks.Clear();

            InventoryChanged.Push = null;
            SelroVan.Rules.World.Population.Everyone = null;
            SelroVan.Rules.World.Population.Items = null;
            CharacterRegistry.Clear();
            CharacterView.ForgetAllLabels();

            // Every character is offline now, so render what was filed this session.
            WriteReportPage();
            CloseStore();
            base.OnStopServer();
        }

        /// <summary>
        /// Last-chance saves for the process exiting without
        /// <see cref="NetworkManager.StopServer"/> running first.
        /// </summary>
        public override void OnApplicationQuit()
        {
            // Saves run only while the server is active. After a normal StopServer the store is
            // already closed, and the writes below do nothing. The store is closed after the base
            // call, which stops the server, so the shutdown save still finds it open.
            if (NetworkServer.active) SaveAllOnline("quit");
            WriteReportPage();
            base.OnApplicationQuit();
            CloseStore();
        }

        /// <summary>
        /// The backstop: a store left open holds a file lock (SQLite) or a pool (Postgres).
        /// </summary>
        public override void OnDestroy()
        {
            CloseStore();
            base.OnDestroy();
        }

        private void CloseStore()
        {
            // Repeated calls are harmless: once the store is closed, or if it was never opened,
            // this returns at once.
            if (storeDisposed || Store == null) return;

            // set first, so nothing goes on to use the store being disposed
            storeDisposed = true;

            try { Store.Dispose(); }
            catch (Exception ex) { UnityEngine.Debug.LogError("[SelroVan] Closing the database failed: " + ex); }

            Store = null;
        }

        private void WipeDatabaseIfTesting()
        {
            if (Config == null) return;
            if (!Persistence.DatabaseWipe.ShouldWipe(Config.Mode, Config.Provider)) return;

            string path = Path.Combine(WorkingDirectory(), Config.DatabasePath);
            foreach (string file in Persistence.DatabaseWipe.FilesFor(path))
            {
                try
                {
                    if (File.Exists(file)) File.Delete(file);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning("[SelroVan] Could not wipe '" + file + "': " + ex.Message);
                    // The first file that cannot be deleted stops the wipe, and the files after it
                    // are not tried.
                    return;
                }
            }

            UnityEngine.Debug.Log("[SelroVan] TEST MODE: wiped '" + path +
                "' at startup. Accounts and characters from the previous run are gone.");
        }

        /// <summary>a character in the world and the record it is saved to</summary>
        private class PlayingCharacter
        {
            public Character Character;
            public CharacterRecord Record;
        }
    }
}
