using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace SelroVan.Persistence
{
    /// <summary>
    /// Salted PBKDF2 (SHA-256) password hashes, written as `pbkdf2-sha256$iterations$salt$hash`
    /// with salt and hash in base64. The iteration count travels in the string, so a hash made at
    /// an older cost still verifies and <see cref="NeedsRehash"/> can tell it is old.
    /// </summary>
    public static class PasswordHasher
    {
        private const string Scheme = "pbkdf2-sha256";
        private const int SaltBytes = 16;
        private const int HashBytes = 32;

        /// <summary>A new hash of the password with a fresh random salt.</summary>
        public static string Hash(string password, int iterations)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            if (iterations <= 0) throw new ArgumentOutOfRangeException(nameof(iterations));

            byte[] salt = RandomNumberGenerator.GetBytes(SaltBytes);
            byte[] hash = Derive(password, salt, iterations, HashBytes);
            return Scheme + "$" + iterations.ToString(CultureInfo.InvariantCulture) + "$"
                + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash);
        }

        /// <summary>Whether the password is the one the hash was made from. A malformed or missing
        /// hash verifies nothing.</summary>
        public static bool Verify(string password, string hash)
        {
            if (password == null || !TryRead(hash, out int iterations, out byte[] salt, out byte[] expected))
                return false;
            byte[] actual = Derive(password, salt, iterations, expected.Length);
            return CryptographicOperations.FixedTimeEquals(actual, expected);
        }

        /// <summary>Whether the hash was made with fewer iterations than wanted now (or cannot be read).</summary>
        public static bool NeedsRehash(string hash, int iterations)
        {
            return !TryRead(hash, out int stored, out _, out _) || stored < iterations;
        }

        private static byte[] Derive(string password, byte[] salt, int iterations, int length)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, iterations,
                HashAlgorithmName.SHA256, length);
        }

        private static bool TryRead(string text, out int iterations, out byte[] salt, out byte[] hash)
        {
            iterations = 0;
            salt = null;
            hash = null;
            if (string.IsNullOrEmpty(text)) return false;

            string[] parts = text.Split('$');
            if (parts.Length != 4 || parts[0] != Scheme) return false;
            if (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out iterations)
                || iterations <= 0)
                return false;
            try
            {
                salt = Convert.FromBase64String(parts[2]);
                hash = Convert.FromBase64String(parts[3]);
            }
            catch (FormatException)
            {
                return false;
            }
            return hash.Length > 0;
        }
    }
}
