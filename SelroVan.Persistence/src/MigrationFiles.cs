using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelroVan.Persistence
{
    /// <summary>
    /// Reads the migrations folder: files named `NNNN_name.sql`, where NNNN is the version.
    /// </summary>
    public static class MigrationFiles
    {
        /// <summary>
        /// Every .sql file of the folder as a migration, in ascending version order. A file whose
        /// name does not start with a version is version 0.
        /// </summary>
        public static IReadOnlyList<Migration> LoadFrom(string directory)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                throw new DirectoryNotFoundException("No migrations folder at '" + directory + "'.");

            var migrations = new List<Migration>();
            foreach (string path in Directory.GetFiles(directory, "*.sql"))
            {
                string fileName = Path.GetFileNameWithoutExtension(path);
                int underscore = fileName.IndexOf('_');
                string number = underscore < 0 ? fileName : fileName.Substring(0, underscore);
                int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out int version);

                string sql = File.ReadAllText(path, Encoding.UTF8);
                migrations.Add(new Migration
                {
                    Version = version,
                    Name = underscore < 0 ? fileName : fileName.Substring(underscore + 1),
                    Checksum = Checksum(sql),
                    Sql = sql,
                });
            }

            migrations.Sort((a, b) => a.Version.CompareTo(b.Version));
            return migrations;
        }

        /// <summary>
        /// The first eight bytes of the SHA-256 of the text. Line endings are made plain first, so
        /// a checkout that turns them into CRLF does not look like an edited migration.
        /// </summary>
        public static long Checksum(string sql)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes((sql ?? "").Replace("\r\n", "\n")));
            return BitConverter.ToInt64(hash, 0);
        }
    }
}
