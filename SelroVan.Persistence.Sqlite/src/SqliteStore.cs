using System;
using System.Collections.Generic;
using SelroVan.Persistence;

namespace SelroVan.Persistence.Sqlite
{
    /* The durable store, backed by SQLite through sqlite-net. */

    public sealed class SqliteStore : IStore, IDisposable
    {
        /// <summary>
        /// The single connection behind every store; it is closed only by Dispose.
        /// </summary>
        readonly SQLite.SQLiteConnection connection;
        /// <summary>
        /// Kept from construction and read only by Migrate. It is not checked here, so a bad path
        /// only shows up when migrations are loaded.
        /// </summary>
        readonly string migrationsDirectory;

        public IAccountStore  Accounts    { get; private set; }
        public ICharacterStore Characters { get; private set; }

        public IWarStore      War      { get; private set; }
        public IWindowStore   Windows  { get; private set; }
        public IBanStore      Bans     { get; private set; }
        public IReportStore   Reports  { get; private set; }
        public IBankStore     Banks    { get; private set; }

        /// <summary>
        /// Only the database path is checked. The migrations directory may be anything until
        /// Migrate reads it.
        /// </summary>
        public SqliteStore(string databasePath, string migrationsDirectory)
        {
            if (string.IsNullOrEmpty(databasePath))
                throw new ArgumentException("No database path.", "databasePath");

            this.migrationsDirectory = migrationsDirectory;

            connection = new SQLite.SQLiteConnection(databasePath, true);

            // SQLite turns foreign key enforcement off by default and sets it per connection. It
            // has to be switched on here, before any store runs a statement.
            connection.Execute("PRAGMA foreign_keys = ON");

            /* Write-ahead logging, so that a reader is not blocked
               while a write is in progress. */
            connection.ExecuteScalar<string>("PRAGMA journal_mode = WAL");
            // Under WAL, NORMAL syncs less often than FULL. A power loss can drop the latest
            // commits but leaves the file consistent.
            connection.Execute("PRAGMA synchronous = NORMAL");

            Accounts   = new SqliteAccountStore(connection);
            Characters = new SqliteCharacterStore(connection);
            War        = new SqliteWarStore(connection);
            Windows    = new SqliteWindowStore(connection);
            Bans       = new SqliteBanStore(connection);
            Reports    = new SqliteReportStore(connection);
            Banks      = new SqliteBankStore(connection);
        }

        /* Applies the migrations found in the migrations directory.
           Call it once at start-up, before reading or writing anything. */
        public int Migrate()
        {
            // Reads the migration list fresh from disk on each call.
            IReadOnlyList<Migration> all = MigrationFiles.LoadFrom(migrationsDirectory);

            // Returns whatever SchemaMigrator.Run gives back. The target is made here so the
            // migrator works on the same connection as the stores.
            return SchemaMigrator.Run(new SqliteMigrationTarget(connection), all);
        }

        public void Dispose()
        {
            // Closes the connection that every store holds. Any store call made after this fails.
            if (connection != null)
                connection.Close();
        }
    }

    /// <summary>
    /// Lets the migrator query and change the schema through the shared connection, without knowing
    /// about SQLite.
    /// </summary>
    internal sealed class SqliteMigrationTarget : IMigrationTarget
    {
        readonly SQLite.SQLiteConnection connection;

        internal SqliteMigrationTarget(SQLite.SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public void EnsureVersionTable()
        {
            // Safe to run on every start because of IF NOT EXISTS. Version is the primary key, so
            // the same version cannot be recorded twice.
            connection.Execute(
                "CREATE TABLE IF NOT EXISTS schema_version ("
              + "  version  INTEGER NOT NULL, "
              + "  name     TEXT    NOT NULL, "
              + "  checksum INTEGER NOT NULL, "
              + "  applied  TEXT    NOT NULL, "
              + "  PRIMARY KEY (version))");
        }

        /// <summary>
        /// Needs EnsureVersionTable to have run first, since the query fails on a missing table. On
        /// a new database it returns an empty list.
        /// </summary>
        public IReadOnlyList<AppliedMigration> AppliedMigrations()
        {
            // The aliases match VersionRow's property names, which is how sqlite-net fills the
            // rows. Only version and checksum are read back; name and applied time are written but
            // never loaded.
            List<VersionRow> rows = connection.Query<VersionRow>(
                "SELECT version AS Version, checksum AS Checksum FROM schema_version "
              + "ORDER BY version");

            // Sized from the row count, and ordered by ascending version because of the ORDER BY.
            List<AppliedMigration> applied = new List<AppliedMigration>(rows.Count);
            foreach (VersionRow row in rows)
                applied.Add(new AppliedMigration(row.Version, row.Checksum));

            return applied;
        }

        public void Apply(Migration migration)
        {
            /* Migration and its record commit together, or neither
               does - so a crash mid-apply cannot leave a half-changed
               schema that the next start then tries to change again. */
            connection.RunInTransaction(delegate
            {
                // The script is split and each statement is executed on its own. If any statement
                // throws, the transaction is rolled back and the exception passes to the caller,
                // so no version row is written.
                foreach (string statement in SqlStatements.Split(migration.Sql))
                    connection.Execute(statement);

                // Writing the record inside the same delegate is what ties it to the schema
                // change. Re-applying an already recorded version breaks the primary key and rolls
                // the whole migration back.
                connection.Execute(
                    "INSERT INTO schema_version (version, name, checksum, applied) "
                  + "VALUES (?, ?, ?, ?)",
                    migration.Version, migration.Name, migration.Checksum, Timestamps.Now());
            });
        }

        /// <summary>
        /// Checksum is a long because SQLite INTEGER values are 64-bit.
        /// </summary>
        class VersionRow
        {
            public int  Version  { get; set; }
            public long Checksum { get; set; }
        }
    }

    /* ------------------------------------------------------------------
       Accounts.
       ------------------------------------------------------------------ */

    internal sealed class SqliteAccountStore : IAccountStore
    {
        readonly SQLite.SQLiteConnection connection;

        internal SqliteAccountStore(SQLite.SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public bool TryLoad(string name, out AccountRecord account)
        {
            // ON CONFLICT(name) in Save needs a unique key on name, so this finds at most one row.
            List<AccountRow> rows = connection.Query<AccountRow>(
                "SELECT name AS Name, password_hash AS PasswordHash, created AS Created, "
              + "       last_login AS LastLogin, banned AS Banned FROM accounts WHERE name = ?",
                name);

            if (rows.Count == 0)
            {
                account = null;
                return false;
            }

            AccountRow row = rows[0];
            // Timestamps are stored as text and parsed back. Banned is stored as 0 or 1, and any
            // non-zero value reads as true.
            account = new AccountRecord
            {
                Name         = row.Name,
                PasswordHash = row.PasswordHash,
                Created      = Timestamps.Parse(row.Created),
                LastLogin    = Timestamps.Parse(row.LastLogin),
                Banned       = row.Banned != 0,
            };
            return true;
        }

        public void Save(AccountRecord account)
        {
            if (account == null) throw new ArgumentNullException("account");

            // Created is left out of the update list, so the creation time from the first insert
            // is kept. For example, re-saving an account with a different Created changes only the
            // hash, last login and ban flag.
            connection.Execute(
                "INSERT INTO accounts (name, password_hash, created, last_login, banned) "
              + "VALUES (?, ?, ?, ?, ?) "
              + "ON CONFLICT(name) DO UPDATE SET "
              + "  password_hash = excluded.password_hash, "
              + "  last_login    = excluded.last_login, "
              + "  banned        = excluded.banned",
                account.Name,
                account.PasswordHash,
                Timestamps.Format(account.Created),
                Timestamps.Format(account.LastLogin),
                account.Banned ? 1 : 0);
        }

        public bool Exists(string name)
        {
            // Counts matching rows rather than loading one; any count above zero means the name is
            // taken.
            return connection.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM accounts WHERE name = ?", name) > 0;
        }

        class AccountRow
        {
            public string Name         { get; set; }
            public string PasswordHash { get; set; }
            public string Created      { get; set; }
            public string LastLogin    { get; set; }
            public int    Banned       { get; set; }
        }
    }

    /* ------------------------------------------------------------------
       War - the score each kingdom has accumulated.
       ------------------------------------------------------------------ */

    internal sealed class SqliteWarStore : IWarStore
    {
        readonly SQLite.SQLiteConnection connection;

        public SqliteWarStore(SQLite.SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Returns every kingdom's row in kingdom order, mapped straight onto WarscoreRecord.
        /// </summary>
        public IReadOnlyList<WarscoreRecord> Load()
        {
            return connection.Query<WarscoreRecord>(
                "SELECT kingdom AS Kingdom, killed AS Killed, lost AS Lost, "
              + "       legends_killed AS LegendsKilled, legends_lost AS LegendsLost, "
              + "       raids AS Raids, been_raided AS BeenRaided FROM warscore ORDER BY kingdom");
        }

        public void Save(WarscoreRecord tally)
        {
            // A null tally is dropped without an error.
            if (tally == null) return;

            // The columns are overwritten, not added to, so the record must carry running totals.
            // For example, saving Killed = 5 over a stored 3 leaves 5, not 8.
            connection.Execute(
                "INSERT INTO warscore (kingdom, killed, lost, legends_killed, legends_lost,"
              + "                       raids, been_raided) VALUES (?,?,?,?,?,?,?) "
              + "ON CONFLICT(kingdom) DO UPDATE SET "
              + "  killed = excluded.killed, lost = excluded.lost, "
              + "  legends_killed = excluded.legends_killed, legends_lost = excluded.legends_lost, "
              + "  raids = excluded.raids, been_raided = excluded.been_raided",
                tally.Kingdom, tally.Killed, tally.Lost,
                tally.LegendsKilled, tally.LegendsLost, tally.Raids, tally.BeenRaided);
        }

        public void Clear()
        {
            // Removes every kingdom's score. The next Load returns an empty list until new tallies
            // are saved.
            connection.Execute("DELETE FROM warscore");
        }
    }

    /* ------------------------------------------------------------------
       Window positions - kept per account.
       ------------------------------------------------------------------ */

    internal sealed class SqliteWindowStore : IWindowStore
    {
        readonly SQLite.SQLiteConnection connection;

        internal SqliteWindowStore(SQLite.SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public IReadOnlyList<WindowRecord> Load(string account)
        {
            // An empty or null account returns an empty list and runs no query.
            if (string.IsNullOrEmpty(account))
                return new List<WindowRecord>();

            return connection.Query<WindowRecord>(
                "SELECT account AS Account, window AS Window, x AS X, y AS Y "
              + "FROM account_windows WHERE account = ? ORDER BY window",
                account);
        }

        public void Save(WindowRecord window)
        {
            // Invalid input is ignored silently, so callers get no sign that nothing was written.
            if (window == null || string.IsNullOrEmpty(window.Account))
                return;

            /* A window with no name cannot be looked up again. */
            if (string.IsNullOrEmpty(window.Window)) return;

            // The key is the account and window name together, so each window keeps one position
            // per account, and a later save moves it.
            connection.Execute(
                "INSERT INTO account_windows (account, window, x, y) VALUES (?,?,?,?) "
              + "ON CONFLICT(account, window) DO UPDATE SET x = excluded.x, y = excluded.y",
                window.Account, window.Window, window.X, window.Y);
        }

        public void Clear(string account)
        {
            // Ignoring an empty account also keeps this from running a delete with no account to
            // match.
            if (string.IsNullOrEmpty(account)) return;

            connection.Execute(
                "DELETE FROM account_windows WHERE account = ?", account);
        }
    }

    /* ------------------------------------------------------------------
       An account's shared bank.
       ------------------------------------------------------------------ */

    internal sealed class SqliteBankStore : IBankStore
    {
        readonly SQLite.SQLiteConnection connection;

        internal SqliteBankStore(SQLite.SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Always returns a record, never null. For an empty account, gold, silver and items keep
        /// BankRecord's defaults and no query runs.
        /// </summary>
        public BankRecord Load(string account)
        {
            BankRecord bank = new BankRecord { Account = account };
            if (string.IsNullOrEmpty(account)) return bank;

            List<BankRecord> rows = connection.Query<BankRecord>(
                "SELECT account AS Account, gold AS Gold, silver AS Silver "
              + "FROM account_bank WHERE account = ?",
                account);
            // An account with no bank row keeps the default gold and silver, but its items are
            // still queried.
            if (rows.Count > 0)
            {
                bank.Gold   = rows[0].Gold;
                bank.Silver = rows[0].Silver;
            }

            // Items come back in slot order, and the list is empty when the account has none.
            bank.Items = connection.Query<BankItemRow>(
                "SELECT slot AS Slot, vnum AS Vnum, name AS Name, condition AS Condition "
              + "FROM account_bank_items WHERE account = ? ORDER BY slot",
                account);

            return bank;
        }

        public void Save(BankRecord bank)
        {
            if (bank == null || string.IsNullOrEmpty(bank.Account))
                return;

            // The balance and the item list change together: a failure in any insert rolls back
            // the balance update and the delete too.
            connection.RunInTransaction(delegate
            {
                connection.Execute(
                    "INSERT INTO account_bank (account, gold, silver) VALUES (?,?,?) "
                  + "ON CONFLICT(account) DO UPDATE SET gold = excluded.gold, silver = excluded.silver",
                    bank.Account, bank.Gold, bank.Silver);

                /* The whole deposit is replaced: deleting the rows first
                   keeps a second save from leaving two copies behind. */
                connection.Execute("DELETE FROM account_bank_items WHERE account = ?",
                    bank.Account);

                // A null item list is treated as empty, so the save clears the deposit. For
                // example, saving slots 1 and 2 and then only slot 1 leaves just slot 1 after the
                // delete and re-insert. A null item name is stored as an empty string.
                foreach (BankItemRow row in bank.Items ?? new List<BankItemRow>())
                    connection.Execute(
                        "INSERT INTO account_bank_items (account, slot, vnum, name, condition) "
                      + "VALUES (?,?,?,?,?)",
                        bank.Account, row.Slot, row.Vnum, row.Name ?? "", row.Condition);
            });
        }
    }

    /* ------------------------------------------------------------------
       Bans, keyed by kind and subject.
       ------------------------------------------------------------------ */

    internal sealed class SqliteBanStore : IBanStore
    {
        readonly SQLite.SQLiteConnection connection;

        internal SqliteBanStore(SQLite.SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public IReadOnlyList<BanRecord> Load()
        {
            // Returns every ban, grouped by kind and then ordered by subject within each kind.
            return connection.Query<BanRecord>(
                "SELECT kind AS Kind, subject AS Subject, reason AS Reason, set_by AS SetBy, "
              + "       authority AS Authority, set_at AS SetAt, expires_at AS ExpiresAt FROM bans "
              + "ORDER BY kind, subject");
        }

        public void Save(BanRecord ban)
        {
            // Like the other stores, invalid records are skipped quietly and not reported.
            if (ban == null || string.IsNullOrEmpty(ban.Subject)) return;

            /* Kind and subject together are the key; the rest is replaced. */
            if (ban.Kind <= 0) return;

            // Null text fields are written as empty strings. Authority and ExpiresAt are passed
            // through as they are.
            connection.Execute(
                "INSERT INTO bans (kind, subject, reason, set_by, authority, set_at, expires_at) "
              + "VALUES (?,?,?,?,?,?,?) "
              + "ON CONFLICT(kind, subject) DO UPDATE SET "
              + "  reason = excluded.reason, set_by = excluded.set_by, "
              + "  authority = excluded.authority, set_at = excluded.set_at, "
              + "  expires_at = excluded.expires_at",
                ban.Kind, ban.Subject, ban.Reason ?? "", ban.SetBy ?? "",
                ban.Authority, ban.SetAt ?? "", ban.ExpiresAt);
        }

        public bool Remove(int kind, string subject)
        {
            // Returns true only when a row was actually deleted, so removing a ban that does not
            // exist gives false.
            if (string.IsNullOrEmpty(subject)) return false;

            return connection.Execute(
                "DELETE FROM bans WHERE kind = ? AND subject = ?", kind, subject) > 0;
        }
    }

    /* ------------------------------------------------------------------
       Reports the players file.
       ------------------------------------------------------------------ */

    internal sealed class SqliteReportStore : IReportStore
    {
        readonly SQLite.SQLiteConnection connection;

        internal SqliteReportStore(SQLite.SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Returns 0 when nothing is filed, which happens for a null report or an empty body.
        /// Otherwise it returns the new row's id.
        /// </summary>
        public long Add(ReportRecord report)
        {
            if (report == null || string.IsNullOrEmpty(report.Body))
                return 0;

            // Optional text fields become empty strings, while Body is sure to be non-empty here.
            connection.Execute(
                "INSERT INTO reports (kind, char_name, account, level, class_name, race_name, "
              + "                     kingdom, x, y, build, body, filed) "
              + "VALUES (?,?,?,?,?,?,?,?,?,?,?,?)",
                report.Kind, report.CharName ?? "", report.Account ?? "", report.Level,
                report.ClassName ?? "", report.RaceName ?? "", report.Kingdom, report.X, report.Y,
                report.Build ?? "", report.Body, report.Filed ?? "");

            // last_insert_rowid belongs to this connection, so reading it straight after the
            // insert gives that insert's id. A write made between the two on the shared connection
            // would change it.
            return connection.ExecuteScalar<long>("SELECT last_insert_rowid()");
        }

        public IReadOnlyList<ReportRecord> Load()
        {
            // Ordered by id, so reports come back in the order they were inserted.
            return connection.Query<ReportRecord>(
                "SELECT id AS Id, kind AS Kind, char_name AS CharName, account AS Account, "
              + "       level AS Level, class_name AS ClassName, race_name AS RaceName, "
              + "       kingdom AS Kingdom, x AS X, y AS Y, build AS Build, body AS Body, "
              + "       filed AS Filed FROM reports ORDER BY id");
        }

        public int Count()
        {
            // Counts every report of every kind.
            return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM reports");
        }
    }
}
