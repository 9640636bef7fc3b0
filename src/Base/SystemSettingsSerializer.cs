using System.IO;
using System.Text;
using Newtonsoft.Json;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;
using Syncfusion.Server.Base.Encryption;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Reads and writes the server configuration file (SystemSettings as JSON).
    /// </summary>
    public class SystemSettingsSerializer
    {
        /// <summary>
        /// Reads the settings; null when the file is missing. With keepEncrypted the connection string in
        /// SqlConfiguration stays as stored (encrypted); otherwise it is decrypted.
        /// </summary>
        public SystemSettings Deserialize(string path, bool keepEncrypted)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return null;
            }
            var settings = JsonConvert.DeserializeObject<SystemSettings>(File.ReadAllText(path, Encoding.UTF8));
            if (settings != null && !keepEncrypted && settings.SqlConfiguration != null && !string.IsNullOrEmpty(settings.SqlConfiguration.ConnectionString))
            {
                var tokenCryptography = new TokenCryptography(TokenCryptoServiceKeys.KeyBytes, TokenCryptoServiceKeys.InitVectorBytes);
                settings.SqlConfiguration.ConnectionString = tokenCryptography.Decrypt(settings.SqlConfiguration.ConnectionString);
            }
            return settings;
        }

        /// <summary>
        /// Writes the settings as indented JSON, leaving out null values. The connection string is written as given.
        /// </summary>
        public static void Serialize(SystemSettings settings, string path)
        {
            var json = JsonConvert.SerializeObject(settings, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            File.WriteAllText(path, json, new UTF8Encoding(false));
        }
    }
}
