using System;
using System.Reflection;
using System.Text;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base.Helpers
{
    /// <summary>
    /// Reads access tokens issued by the identity provider: HS256 JWTs signed with the UTF-8 bytes of the
    /// appSetting "IdPTokenSecret", payload {"email", "name", "exp"} (optionally "given_name", "family_name").
    /// </summary>
    public static class JWTHelper
    {
        /// <summary>
        /// Verifies signature and expiry; returns the token's claims, or null when the token is invalid.
        /// </summary>
        public static IdPAccessToken UnProtect(string accessToken)
        {
            var secret = WebConfigurationManager.AppSettings["IdPTokenSecret"];
            if (string.IsNullOrEmpty(secret))
            {
                LogExtension.LogInfo(string.Empty, "The appSetting IdPTokenSecret is not set; access tokens cannot be verified.", MethodBase.GetCurrentMethod());
                return null;
            }
            var payload = JsonWebToken.Decode(accessToken, Encoding.UTF8.GetBytes(secret));
            if (payload == null)
            {
                LogExtension.LogInfo(string.Empty, "An access token with a bad signature, format or expiry was rejected.", MethodBase.GetCurrentMethod());
                return null;
            }
            return new IdPAccessToken { Claims = payload };
        }

        /// <summary>
        /// The user's email from the token; null when the token is null.
        /// </summary>
        public static IdPUserClaims DeserializeUserClaims(IdPAccessToken token)
        {
            if (token == null || token.Claims == null)
            {
                return null;
            }
            return new IdPUserClaims
            {
                Email = Claim(token.Claims, "email")
            };
        }

        private static string Claim(JObject claims, string name)
        {
            var value = claims[name] as JValue;
            return value == null || value.Value == null ? null : Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A verified access token.
    /// </summary>
    public class IdPAccessToken
    {
        /// <summary>
        /// The token's payload.
        /// </summary>
        public JObject Claims { get; set; }
    }

    /// <summary>
    /// The user named by an access token.
    /// </summary>
    public class IdPUserClaims
    {
        public string Email { get; set; }
    }
}
