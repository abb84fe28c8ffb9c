using System.Collections.Generic;
using SelroVan.Rules;

namespace SelroVan.Persistence
{
    /// <summary>Test mode's fresh start: the SQLite database is deleted before the store opens it.</summary>
    public static class DatabaseWipe
    {
        /// <summary>Only test mode on SQLite wipes; production never does, and a Postgres database is
        /// not a file to delete.</summary>
        public static bool ShouldWipe(GameMode mode, DatabaseProvider provider)
        {
            return mode == GameMode.Test && provider == DatabaseProvider.Sqlite;
        }

        /// <summary>The database file and the write-ahead log and shared-memory files beside it.</summary>
        public static IReadOnlyList<string> FilesFor(string databasePath)
        {
            return new[] { databasePath, databasePath + "-wal", databasePath + "-shm" };
        }
    }
}
