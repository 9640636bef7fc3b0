using TokenKeys = Syncfusion.Server.Base.DataClasses.CryptoService.Keys.TokenCryptoServiceKeys;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// The crypto keys of the server as a value, for code that takes the whole key set
    /// (CryptoService.Keys.TokenCryptoServiceKeys.KeyBytes, or CryptoService.Keys passed on).
    /// </summary>
    public static class CryptoService
    {
        private static readonly KeySet KeyValues = new KeySet();

        public static KeySet Keys
        {
            get { return KeyValues; }
        }

        /// <summary>
        /// The server's key sets.
        /// </summary>
        public sealed class KeySet
        {
            private readonly TokenKeySet _tokenKeys = new TokenKeySet();

            /// <summary>
            /// The keys of the token encryption.
            /// </summary>
            public TokenKeySet TokenCryptoServiceKeys
            {
                get { return _tokenKeys; }
            }
        }

        /// <summary>
        /// Key and initialisation vector of the token encryption; copies of
        /// DataClasses.CryptoService.Keys.TokenCryptoServiceKeys.
        /// </summary>
        public sealed class TokenKeySet
        {
            public byte[] KeyBytes
            {
                get { return TokenKeys.KeyBytes; }
            }

            public byte[] InitVectorBytes
            {
                get { return TokenKeys.InitVectorBytes; }
            }
        }
    }
}
