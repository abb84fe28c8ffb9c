using System;
using System.Collections.Generic;
using SelroVan.Rules;

namespace SelroVan.Persistence
{
    /// <summary>
    /// Everything the server's rules must not see, but every deployment must store.
    ///
    /// The interface is what lets the rules be compiled and tested without a database.
    /// </summary>
    public interface IStore : IDisposable
    {
        ICharacterStore Characters { get; }
        IAccountStore Accounts { get; }
        IWarStore War { get; }
        IWindowStore Windows { get; }
        IBanStore Bans { get; }
        IReportStore Reports { get; }
        IBankStore Banks { get; }

        /// <summary>Brings the schema up to date, applying every migration not yet
        /// applied in version order, and returns how many it applied.
        ///
        /// Idempotent: a second call applies nothing.</summary>
        int Migrate();
    }

    /// <summary>What a migration runner needs from a database: a table recording
    /// the applied versions, the list of them, and a way to apply one.</summary>
    public interface IMigrationTarget
    {
        /// <summary>
        /// Must be safe to call before any migration exists, since it creates the table that
        /// records them.
        /// </summary>
        void EnsureVersionTable();
        IReadOnlyList<AppliedMigration> AppliedMigrations();
        void Apply(Migration migration);
    }

    /// <summary>Character records, one per named character.</summary>
    public interface ICharacterStore
    {
        /// <summary>Load by name.</summary>
        bool TryLoad(string name, out CharacterRecord character);
        /// <summary>Insert or update.</summary>
        void Save(CharacterRecord character);
        /// <summary>Names on an account, in the order created.</summary>
        IReadOnlyList<string> NamesForAccount(string account);
        /// <summary>
        /// Lets registration check for a clash before a Save would overwrite an existing character.
        /// </summary>
        bool NameTaken(string name);
        void Delete(string name);
        /// <summary>Highest war points first. The leaderboard.</summary>
        IReadOnlyList<TopPlayerRecord> TopByWarPoints(int limit);
        /// <summary>
        /// Affects every character, online or not.
        /// </summary>
        void ResetAllWarPoints();
        /// <summary>A crash leaves rows marked online that no longer are; sweep at startup.</summary>
        void ClearAllOnlineFlags();
    }

    /// <summary>Accounts. Kept separate from characters.</summary>
    public interface IAccountStore
    {
        bool TryLoad(string name, out AccountRecord account);
        void Save(AccountRecord account);
        bool Exists(string name);
    }

    /// <summary>The scoreboard. Server-global, one tally per side.</summary>
    public interface IWarStore
    {
        /// <summary>Every side's tally. Empty before the first battle.</summary>
        IReadOnlyList<WarscoreRecord> Load();
        void Save(WarscoreRecord tally);
        /// <summary>Remove every stored tally.</summary>
        void Clear();
    }

    /// <summary>Window arrangements, per account (they are account-global client state).</summary>
    public interface IWindowStore
    {
        IReadOnlyList<WindowRecord> Load(string account);
        void Save(WindowRecord window);
        void Clear(string account);
    }

    /// <summary>Bans.</summary>
    public interface IBanStore
    {
        IReadOnlyList<BanRecord> Load();
        void Save(BanRecord ban);
        /// <summary>
        /// Returns whether a matching ban existed; kind and subject together identify one ban.
        /// </summary>
        bool Remove(int kind, string subject);
    }

    /// <summary>Reports, appended as submitted.</summary>
    public interface IReportStore
    {
        /// <summary>
        /// Returns the stored identifier of the new report.
        /// </summary>
        long Add(ReportRecord report);
        IReadOnlyList<ReportRecord> Load();
        int Count();
    }

    /// <summary>Banked silver, one row per account.</summary>
    public interface IBankStore
    {
        /// <summary>
        /// Returns a record rather than Try form, so an account with no row must still yield a
        /// value.
        /// </summary>
        BankRecord Load(string account);
        void Save(BankRecord bank);
    }
}
