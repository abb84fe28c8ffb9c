/*
 * Exercises the SQLite-backed store end to end, plus the password hasher, the server config file
 * and the command-line parser. Each test gets a fresh database file in its own temporary folder:
 * the constructor creates the store and migrates it with the shipped migrations, and Dispose
 * closes it and removes the folder. The migration tests copy single migration files into a private
 * folder and point a second store at it, so they can edit or add files without touching the
 * shipped set. The repository tests save records through one store property and read them back
 * through the same one.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using SelroVan.Persistence;
using SelroVan.Persistence.Sqlite;
using SelroVan.Rules;
using SelroVan.Rules.Items;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>The store against a real SQLite file in a temporary folder, migrated with the
    /// shipped migrations folder.</summary>
    public sealed class StoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, and the Guid suffix gives each
        /// instance its own folder, so no test sees another test's rows.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selrovan-store-" + Guid.NewGuid().ToString("N"));
        private readonly SqliteStore store;
        private readonly int firstMigrate;

        public StoreTests()
        {
            Directory.CreateDirectory(folder);
            // The migrations folder is resolved from this source file's location, so the tests use
            // the folder in the repository rather than a copy next to the build output.
            store = new SqliteStore(Path.Combine(folder, "test.db"), ShippedMigrations());
            // The count is kept so MigratingTwiceAppliesOnce can check what the constructor's
            // first run applied.
            firstMigrate = store.Migrate();
        }

        public void Dispose()
        {
            // The store is closed before the folder is deleted, so the database file is no longer
            // held open when the delete runs.
            store.Dispose();
            // A failed delete is ignored, so cleanup cannot turn a passing test into a failure.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private static string ShippedMigrations([CallerFilePath] string here = "")
        {
            // CallerFilePath gives the compile-time path of this file; going up two levels from
            // tests/SelroVan.Tests reaches the repository root.
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));
            return Path.Combine(root, "Assets", "StreamingAssets", "selrovan", "migrations");
        }

        [Fact]
        public void MigratingTwiceAppliesOnce()
        {
            // A fresh database with the shipped folder applies exactly one migration, and a second
            // run applies none.
            Assert.Equal(1, firstMigrate);
            Assert.Equal(0, store.Migrate());
        }

        [Fact]
        public void AnAppliedMigrationThatWasEditedIsRefused()
        {
            string copy = Path.Combine(folder, "migrations");
            Directory.CreateDirectory(copy);
            string file = Path.Combine(copy, "0001_initial.sql");
            File.Copy(Path.Combine(ShippedMigrations(), "0001_initial.sql"), file);
            // A separate database is used, so the edit below only affects migrations recorded in
            // other.db.
            using (var other = new SqliteStore(Path.Combine(folder, "other.db"), copy))
            {
                Assert.Equal(1, other.Migrate());
                // Changing the text of a file that has already been applied must make the next
                // Migrate throw rather than quietly carry on.
                File.AppendAllText(file, "\nCREATE TABLE extra (id INTEGER);\n");
                Assert.Throws<InvalidOperationException>(() => other.Migrate());
            }
        }

        [Fact]
        public void AMigrationFileWithoutAVersionInItsNameIsStillApplied()
        {
            string copy = Path.Combine(folder, "migrations");
            Directory.CreateDirectory(copy);
            File.Copy(Path.Combine(ShippedMigrations(), "0001_initial.sql"), Path.Combine(copy, "0001_initial.sql"));
            // The file name has no version prefix, yet it is still counted, so the two files give
            // a result of 2.
            File.WriteAllText(Path.Combine(copy, "extra.sql"), "CREATE TABLE extra (id INTEGER);\n");
            using (var other = new SqliteStore(Path.Combine(folder, "other.db"), copy))
                Assert.Equal(2, other.Migrate());
        }

        [Fact]
        public void AnAccountSavesAndLoads()
        {
            var created = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            store.Accounts.Save(new AccountRecord
            {
                Name = "alice", PasswordHash = "hash", Created = created, LastLogin = created, Banned = true,
            });

            Assert.True(store.Accounts.TryLoad("alice", out AccountRecord account));
            Assert.Equal("hash", account.PasswordHash);
            Assert.Equal(created, account.Created);
            Assert.True(account.Banned);
            Assert.False(store.Accounts.Exists("bob"));
        }

        [Fact]
        public void ACharacterSavesListsAndLoadsWithItsItems()
        {
            // The item catalog is static and shared across tests, so these tests use vnums in the
            // 9901xx range that no other template here uses.
            ItemCatalog.Register(new ItemTemplate { Vnum = 990101, Name = "storetest helm" });
            ItemCatalog.Register(new ItemTemplate { Vnum = 990102, Name = "storetest bag" });
            ItemCatalog.Register(new ItemTemplate { Vnum = 990103, Name = "storetest gem" });

            var c = new Character
            {
                Name = "Tester", Account = "alice", ClassName = "warrior", Level = 3,
                Kingdom = CharacterCreation.ResolveKingdom(Kingdom.Tier, "human"),
                Alignment = CharacterCreation.StartingAlignment(Kingdom.Tier, "human"),
                WarPoints = 42,
            };
            Assert.True(CharacterCreation.ApplyRace(c, "human"));
            CharacterCreation.ApplyStartingPools(c);
            Item helm = ItemCatalog.Create(990101);
            helm.WornAt = WearLocation.Head;
            // The helm is both marked with its wear location and placed in the character's head
            // slot, so the round trip can read it back from that slot.
            c.SetWornAt(WearLocation.Head, helm);
            Item bag = ItemCatalog.Create(990102);
            c.Inventory.Add(bag);
            // The gem goes inside the bag, so the saved record must keep items nested inside
            // containers as well as top-level items.
            Assert.True(Containers.PutIn(ItemCatalog.Create(990103), bag));

            store.Characters.Save(CharacterMapping.NewRecord(c));

            Assert.Equal(new[] { "Tester" }, store.Characters.NamesForAccount("alice"));
            Assert.True(store.Characters.TryLoad("Tester", out CharacterRecord record));
            // The loaded record is mapped back to a Character, so the checks below cover both the
            // store and CharacterMapping in both directions.
            Character back = CharacterMapping.ToCharacter(record);
            Assert.Equal(3, back.Level);
            // Strength is compared with the original rather than a fixed number, so the check
            // holds whatever ApplyRace sets for a human.
            Assert.Equal(c.BaseStat(Stat.Strength), back.BaseStat(Stat.Strength));
            Assert.Equal(990101, back.WornAt(WearLocation.Head).Template.Vnum);
            Item bagBack = Assert.Single(back.Inventory);
            Assert.Equal(990102, bagBack.Template.Vnum);
            Assert.Equal(990103, Assert.Single(bagBack.Contents).Template.Vnum);

            // Only one character exists in this fresh database, so a top-10 query returns exactly
            // Tester, carrying the 42 war points set above.
            TopPlayerRecord top = Assert.Single(store.Characters.TopByWarPoints(10));
            Assert.Equal("Tester", top.Name);
            Assert.Equal(42, top.WarPoints);
        }

        [Fact]
        public void ADeletedCharacterKeepsItsNameButIsGone()
        {
            store.Characters.Save(new CharacterRecord { Name = "Gone", Account = "alice", Class = "mage", Race = "elf" });
            store.Characters.Delete("Gone");

            Assert.False(store.Characters.TryLoad("Gone", out _));
            Assert.Empty(store.Characters.NamesForAccount("alice"));
            // After deletion the character can't be loaded or listed, but NameTaken still reports
            // the name as used.
            Assert.True(store.Characters.NameTaken("Gone"));
        }

        [Fact]
        public void ABankRoundTripsAndASecondSaveReplacesItsItems()
        {
            var bank = new BankRecord { Account = "alice", Gold = 7, Silver = 30 };
            bank.Items.Add(new BankItemRow { Slot = 0, Vnum = 5, Name = "a", Condition = 80 });
            bank.Items.Add(new BankItemRow { Slot = 1, Vnum = 6, Name = "b", Condition = 90 });
            store.Banks.Save(bank);
            bank.Items.RemoveAt(1);
            // The second save has only slot 0. Loading back exactly one item with condition 80
            // shows that a save replaces the stored item rows instead of adding to them.
            store.Banks.Save(bank);

            BankRecord back = store.Banks.Load("alice");
            Assert.Equal(7, back.Gold);
            Assert.Equal(30, back.Silver);
            Assert.Equal(80, Assert.Single(back.Items).Condition);
        }

        [Fact]
        public void ABanRoundTripsAndIsLifted()
        {
            store.Bans.Save(new BanRecord { Kind = 1, Subject = "mallory", Reason = "spam", SetBy = "admin", Authority = 75, SetAt = "2024-05-01T12:00:00Z" });

            BanRecord ban = Assert.Single(store.Bans.Load());
            Assert.Equal("spam", ban.Reason);
            Assert.Null(ban.ExpiresAt);
            // Remove returns true when a ban is removed and false once there is nothing left to
            // remove.
            Assert.True(store.Bans.Remove(1, "mallory"));
            Assert.Empty(store.Bans.Load());
            Assert.False(store.Bans.Remove(1, "mallory"));
        }

        [Fact]
        public void AReportGetsItsIdAndLoadsBack()
        {
            // Add returns the id of the new row, and the loaded report must carry that same id.
            long id = store.Reports.Add(new ReportRecord { Kind = 2, CharName = "Tester", Body = "the door sticks", X = 1.5f, Y = -2f });

            ReportRecord report = Assert.Single(store.Reports.Load());
            Assert.Equal(id, report.Id);
            Assert.Equal("the door sticks", report.Body);
            Assert.Equal(1.5f, report.X);
            Assert.Equal(1, store.Reports.Count());
        }

        [Fact]
        public void AWindowPositionIsUpdatedInPlace()
        {
            store.Windows.Save(new WindowRecord { Account = "alice", Window = "inventory", X = 0.1f, Y = 0.2f });
            // The second save for the same account and window replaces the first, so one row
            // remains with the later Y of 0.75.
            store.Windows.Save(new WindowRecord { Account = "alice", Window = "inventory", X = 0.5f, Y = 0.75f });

            WindowRecord window = Assert.Single(store.Windows.Load("alice"));
            Assert.Equal(0.75f, window.Y);
        }

        [Fact]
        public void TheWarLedgerRoundTrips()
        {
            store.War.Save(new WarscoreRecord { Kingdom = 1, Killed = 4, Lost = 2, BeenRaided = 1 });
            // Saving the same kingdom again replaces its tally, so Killed reads 5, not 4 and not a
            // sum of the two saves.
            store.War.Save(new WarscoreRecord { Kingdom = 1, Killed = 5, Lost = 2, BeenRaided = 1 });

            WarscoreRecord tally = Assert.Single(store.War.Load());
            Assert.Equal(5, tally.Killed);
            Assert.Equal(1, tally.BeenRaided);
        }

        [Fact]
        public void APasswordHashVerifiesOnlyItsPassword()
        {
            // The second argument is the cost the hash is made with: a hash made at 1000 needs
            // rehashing when 2000 is asked for, but not when 1000 is asked for again.
            string hash = PasswordHasher.Hash("correct horse", 1000);

            Assert.True(PasswordHasher.Verify("correct horse", hash));
            Assert.False(PasswordHasher.Verify("wrong horse", hash));
            Assert.True(PasswordHasher.NeedsRehash(hash, 2000));
            Assert.False(PasswordHasher.NeedsRehash(hash, 1000));
        }

        [Fact]
        public void TheDefaultConfigFileParsesBack()
        {
            string path = Path.Combine(folder, ServerConfig.DefaultFileName);
            // LoadOrCreate writes the default file at this path, and parsing that text back must
            // give port 7777, the SQLite provider and selrovan.db.
            ServerConfig.LoadOrCreate(path);

            ServerConfig read = ServerConfig.Parse(File.ReadAllText(path));
            Assert.Equal(7777, read.Port);
            Assert.Equal(DatabaseProvider.Sqlite, read.Provider);
            Assert.Equal("selrovan.db", read.DatabasePath);
        }

        [Fact]
        public void AnUnknownConfigKeyFailsWithItsLine()
        {
            var error = Assert.Throws<InvalidOperationException>(() => ServerConfig.Parse("# comment\nport = 7000\nprot = 1\n"));
            Assert.Contains("line 3", error.Message);
        }

        [Fact]
        public void TheCommandLineIsReadAndABadValueIsReported()
        {
            // The single-dash "-bots" is still read, giving Bots = 3.
            CommandLineOptions options = CommandLineOptions.Parse(new[]
            {
                "game", "--host", "--port", "7001", "--autologin", "--account", "alice", "--character", "Tester", "-bots", "3",
            });
            Assert.Equal(StartMode.Host, options.Mode);
            Assert.Equal((ushort)7001, options.Port);
            Assert.True(options.AutoLogin && options.AutoSelectCharacter);
            Assert.Equal(3, options.Bots);

            // A port that is not a number makes Parse throw an ArgumentException rather than fall
            // back to a default.
            Assert.Throws<ArgumentException>(() => CommandLineOptions.Parse(new[] { "game", "--port", "seventy" }));
        }
    }
}
