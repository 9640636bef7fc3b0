using System;
using System.Security.Cryptography;
using System.Text;

namespace Syncfusion.Server.Base.Encryption
{
    /// <summary>
    /// AES with the server's own fixed key, for values the server later reads back (a new password in transit).
    /// </summary>
    public class Cryptography
    {
        private static readonly byte[] Key =
        {
            0x25, 0xCA, 0xFA, 0xC7, 0xCE, 0xAE, 0x13, 0xED, 0x68, 0x15, 0x21, 0xE6, 0x63, 0x1B, 0xDF, 0xD0,
            0x15, 0x71, 0x3C, 0xCF, 0x7F, 0x79, 0x45, 0xBA, 0x23, 0x14, 0x78, 0x9B, 0x9F, 0xF2, 0x75, 0x20
        };

        /// <summary>
        /// Encrypts the UTF-8 text; returns a random 16-byte init vector followed by the cipher text.
        /// </summary>
        public byte[] Encryption(string plainText)
        {
            var initVector = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(initVector);
            }
            var cipher = TokenCryptography.Transform(Encoding.UTF8.GetBytes(plainText ?? string.Empty), Key, initVector, true);
            var output = new byte[initVector.Length + cipher.Length];
            Buffer.BlockCopy(initVector, 0, output, 0, initVector.Length);
            Buffer.BlockCopy(cipher, 0, output, initVector.Length, cipher.Length);
            return output;
        }

        /// <summary>
        /// Reverses Encryption.
        /// </summary>
        public string Decryption(byte[] encrypted)
        {
            if (encrypted == null || encrypted.Length < 32)
            {
                throw new CryptographicException("The encrypted value is too short.");
            }
            var initVector = new byte[16];
            var cipher = new byte[encrypted.Length - initVector.Length];
            Buffer.BlockCopy(encrypted, 0, initVector, 0, initVector.Length);
            Buffer.BlockCopy(encrypted, initVector.Length, cipher, 0, cipher.Length);
            return Encoding.UTF8.GetString(TokenCryptography.Transform(cipher, Key, initVector, false));
        }
    }
}
