using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Syncfusion.Server.Base.Encryption
{
    /// <summary>
    /// AES encryption of stored secrets (connection strings) and of values sent for one client.
    /// </summary>
    public class TokenCryptography
    {
        private readonly byte[] _key;

        private readonly byte[] _initVector;

        public TokenCryptography(byte[] key, byte[] initVector)
        {
            _key = key;
            _initVector = initVector;
        }

        /// <summary>
        /// Encrypts the text with the key and init vector; returns Base64. Null or empty text is returned as is.
        /// </summary>
        public string DoEncryption(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(plainText), _key, _initVector, true));
        }

        /// <summary>
        /// Reverses DoEncryption. Null or empty text is returned as is.
        /// </summary>
        public string Decrypt(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
            {
                return encryptedText;
            }
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(encryptedText), _key, _initVector, false));
        }

        /// <summary>
        /// Encrypts the text for one client: the AES key is SHA-256 of the key bytes followed by the client ip,
        /// the init vector is random. Returns Base64 of init vector + cipher text.
        /// </summary>
        public string Encrypt(string plainText, string clientIp)
        {
            var initVector = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(initVector);
            }
            var cipher = Transform(Encoding.UTF8.GetBytes(plainText ?? string.Empty), ClientKey(clientIp), initVector, true);
            var output = new byte[initVector.Length + cipher.Length];
            Buffer.BlockCopy(initVector, 0, output, 0, initVector.Length);
            Buffer.BlockCopy(cipher, 0, output, initVector.Length, cipher.Length);
            return Convert.ToBase64String(output);
        }

        /// <summary>
        /// Reverses Encrypt(string, string) for the same client ip.
        /// </summary>
        public string Decrypt(string encryptedText, string clientIp)
        {
            var input = Convert.FromBase64String(encryptedText);
            if (input.Length < 32)
            {
                throw new CryptographicException("The encrypted value is too short.");
            }
            var initVector = new byte[16];
            var cipher = new byte[input.Length - initVector.Length];
            Buffer.BlockCopy(input, 0, initVector, 0, initVector.Length);
            Buffer.BlockCopy(input, initVector.Length, cipher, 0, cipher.Length);
            return Encoding.UTF8.GetString(Transform(cipher, ClientKey(clientIp), initVector, false));
        }

        private byte[] ClientKey(string clientIp)
        {
            var ip = Encoding.UTF8.GetBytes(clientIp ?? string.Empty);
            var material = new byte[_key.Length + ip.Length];
            Buffer.BlockCopy(_key, 0, material, 0, _key.Length);
            Buffer.BlockCopy(ip, 0, material, _key.Length, ip.Length);
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(material);
            }
        }

        internal static byte[] Transform(byte[] data, byte[] key, byte[] initVector, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = initVector;
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                using (var output = new MemoryStream())
                {
                    using (var stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    return output.ToArray();
                }
            }
        }
    }
}
