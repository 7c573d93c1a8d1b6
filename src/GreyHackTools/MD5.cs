using System;

namespace GreyHackTools
{
    public static class MD5
    {
        /// <summary>
        /// The MD5 of the bytes as a lower-case hex string.
        /// </summary>
        public static string Calculate(byte[] data)
        {
            return Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(data));
        }
    }
}
