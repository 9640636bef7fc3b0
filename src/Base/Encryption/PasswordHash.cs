using System;
using System.Security.Cryptography;

namespace Syncfusion.Server.Base.Encryption
{
    /// <summary>
    /// Salted PBKDF2 (HMAC-SHA256) password hashes, stored as Base64 of salt followed by hash.
    /// </summary>
    public static class PasswordHash
    {
        private const int SaltSize = 16;

        private const int HashSize = 32;

        private const int Iterations = 10000;

        /// <summary>
        /// Hashes the password with a new random salt.
        /// </summary>
        public static string HashPassword(string password)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            var hash = Derive(password, salt);
            var output = new byte[SaltSize + HashSize];
            Buffer.BlockCopy(salt, 0, output, 0, SaltSize);
            Buffer.BlockCopy(hash, 0, output, SaltSize, HashSize);
            return Convert.ToBase64String(output);
        }

        private static byte[] Derive(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(HashSize);
            }
        }
    }
}
