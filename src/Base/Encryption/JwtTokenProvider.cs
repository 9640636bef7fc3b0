using System;
using Newtonsoft.Json.Linq;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;

namespace Syncfusion.Server.Base.Encryption
{
    /// <summary>
    /// Issues the HS256 token a new tenant site receives on its startup URL.
    /// </summary>
    public class JwtTokenProvider
    {
        /// <summary>
        /// How long a startup token stays valid.
        /// </summary>
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

        /// <summary>
        /// Returns a JWT whose payload holds the token's properties (as named in TenantStartupToken) plus
        /// iat and exp, signed with TokenCryptoServiceKeys.KeyBytes.
        /// </summary>
        public string GenerateToken(TenantStartupToken startupToken)
        {
            var payload = JObject.FromObject(startupToken);
            var now = DateTime.UtcNow;
            payload["iat"] = JsonWebToken.UnixTime(now);
            payload["exp"] = JsonWebToken.UnixTime(now.Add(Lifetime));
            return JsonWebToken.Encode(payload, TokenCryptoServiceKeys.KeyBytes);
        }
    }
}
