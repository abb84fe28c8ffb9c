using System;
using System.Collections.Generic;

namespace SelroVan.Persistence
{
    /// <summary>Brings a database's schema up to date through an <see cref="IMigrationTarget"/>.</summary>
    public static class SchemaMigrator
    {
        /// <summary>
        /// Applies, in ascending version order, every migration the target has not recorded, each
        /// in its own transaction through <see cref="IMigrationTarget.Apply"/>, and returns how
        /// many it applied. An applied migration whose checksum no longer matches its file is an
        /// error: the schema would no longer be what the file says.
        /// </summary>
        public static int Run(IMigrationTarget target, IReadOnlyList<Migration> migrations)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            target.EnsureVersionTable();

            var applied = new Dictionary<int, long>();
            foreach (AppliedMigration done in target.AppliedMigrations())
                applied[done.Version] = done.Checksum;

            var pending = new List<Migration>();
            foreach (Migration migration in migrations ?? Array.Empty<Migration>())
            {
                if (applied.TryGetValue(migration.Version, out long checksum))
                {
                    if (checksum != migration.Checksum)
                        throw new InvalidOperationException(
                            "Migration " + migration.Version + " (" + migration.Name + ") was changed after it "
                            + "was applied. Add a new migration instead of editing an applied one.");
                    continue;
                }
                pending.Add(migration);
            }

            pending.Sort((a, b) => a.Version.CompareTo(b.Version));
            foreach (Migration migration in pending)
                target.Apply(migration);
            return pending.Count;
        }
    }
}
