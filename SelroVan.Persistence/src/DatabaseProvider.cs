/*
 * The backend that ServerConfig's provider setting parses to; Sqlite is 0 and Postgres is
 * implicitly 1.
 */
namespace SelroVan.Persistence
{
    public enum DatabaseProvider
    {
        Sqlite = 0,
        Postgres,
    }
}
