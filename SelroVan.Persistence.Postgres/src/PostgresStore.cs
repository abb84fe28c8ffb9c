/*
 * Implements IStore and IDisposable, but the constructor throws NotSupportedException, so no
 * instance can be created and no other member can run through normal construction.
 */
using System;

namespace SelroVan.Persistence.Postgres
{
    /// <summary>
    /// Stub for the Postgres backend. Every member throws until a real
    /// implementation exists.
    /// </summary>
    public sealed class PostgresStore : IStore, IDisposable
    {
        /// <summary>
        /// One message is shared by the constructor, every store property and Migrate, so each
        /// failure points the caller to the SQLite backend.
        /// </summary>
        private const string NotImplemented =
            "The Postgres backend is not implemented yet. Configure the SQLite backend " +
            "instead (see BOOTSTRAP.md §2: SQLite first, Postgres behind the same " +
            "interface later).";

        /// <summary>
        /// connectionString is never read, because the throw happens before any field is set.
        /// </summary>
        public PostgresStore(string connectionString)
        {
            throw new NotSupportedException(NotImplemented);
        }

        public IAccountStore Accounts => throw new NotSupportedException(NotImplemented);
        public ICharacterStore Characters => throw new NotSupportedException(NotImplemented);
        public IWarStore War => throw new NotSupportedException(NotImplemented);
        public IWindowStore Windows => throw new NotSupportedException(NotImplemented);
        public IBanStore Bans => throw new NotSupportedException(NotImplemented);
        public IReportStore Reports => throw new NotSupportedException(NotImplemented);
        public IBankStore Banks => throw new NotSupportedException(NotImplemented);

        public int Migrate()
        {
            throw new NotSupportedException(NotImplemented);
        }

        /// <summary>
        /// The class holds no connection or other resource, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
