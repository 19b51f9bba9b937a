namespace Tallatix.Common
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Win32;

    /// <summary>
    /// Reversible encoding of strings, such as database passwords and tickets.
    /// </summary>
    /// <remarks>
    /// AES-128 in CBC mode with the installation's key (the registry value EncodeKey, in Base64) and a zero IV, in
    /// Base64: the same string always gives the same code, since codes are compared and used as database passwords.
    /// </remarks>
    public static class Encryption
    {
        /// <summary>
        /// Read once, on the class's first use. Where the registry value is missing,
        /// FromBase64String gets null and every use of the class fails with a
        /// TypeInitializationException.
        /// </summary>
        private static readonly byte[] Key = Convert.FromBase64String(
            (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Tallatix", "EncodeKey", null));

        public static string EncodeString(string value)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(value), true));
        }

        public static string DecodeString(string value)
        {
            // Input that is not Base64 throws a FormatException, and a code made with another key
            // usually fails the padding check with a CryptographicException.
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(value), false));
        }

        private static byte[] Transform(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = new byte[16];
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
