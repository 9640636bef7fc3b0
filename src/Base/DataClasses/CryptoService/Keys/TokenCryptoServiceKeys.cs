namespace Syncfusion.Server.Base.DataClasses.CryptoService.Keys
{
    /// <summary>
    /// The fixed key (32 bytes) and initialisation vector (16 bytes) of the token encryption.
    /// Each read returns a new copy.
    /// </summary>
    public static class TokenCryptoServiceKeys
    {
        private static readonly byte[] Key =
        {
            0x5E, 0xB0, 0xC4, 0x9A, 0x4F, 0x77, 0x7C, 0xE5, 0xBB, 0x5A, 0x8A, 0x75, 0x18, 0xEB, 0x10, 0x38,
            0x42, 0x54, 0x8E, 0x1C, 0xCA, 0xF1, 0x9D, 0x5E, 0xF3, 0x34, 0x51, 0x06, 0x3A, 0xCB, 0xAB, 0x0F
        };

        private static readonly byte[] InitVector =
        {
            0xAA, 0xC3, 0xAF, 0x97, 0xE1, 0x34, 0x01, 0x45, 0x1B, 0xC5, 0x93, 0x95, 0xAF, 0xF2, 0x1F, 0xC5
        };

        public static byte[] KeyBytes
        {
            get { return (byte[])Key.Clone(); }
        }

        public static byte[] InitVectorBytes
        {
            get { return (byte[])InitVector.Clone(); }
        }
    }
}
