namespace SelroVan.Persistence
{
    /// <summary>One schema migration: a numbered .sql file of the migrations folder.</summary>
    public class Migration
    {
        /// <summary>The number the file name starts with; migrations apply in this order.</summary>
        public int Version { get; set; }
        /// <summary>The rest of the file name, without the extension.</summary>
        public string Name { get; set; }
        /// <summary>Fingerprint of the text, so an applied migration that was edited is noticed.</summary>
        public long Checksum { get; set; }
        /// <summary>The statements, as the file holds them.</summary>
        public string Sql { get; set; }
    }

    /// <summary>A migration the database records as applied.</summary>
    public class AppliedMigration
    {
        /// <summary>Records an applied version and the checksum it had when applied.</summary>
        public AppliedMigration(int version, long checksum)
        {
            Version = version;
            Checksum = checksum;
        }

        /// <summary>The applied version.</summary>
        public int Version { get; }
        /// <summary>The checksum the migration had when it was applied.</summary>
        public long Checksum { get; }
    }
}
