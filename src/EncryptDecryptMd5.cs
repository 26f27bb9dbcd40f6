/*
 * Encrypts and decrypts strings with Triple DES in ECB mode and PKCS7 padding, keyed by the MD5
 * hash of a UTF-8 password. EncryptString turns UTF-8 text into Base64 ciphertext and
 * DecryptString reverses it. Both calls need the same password, and both return an empty string
 * for null or empty input.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WindowsPhoneCommands {
    internal static class EncryptDecryptMd5 {
        public static string EncryptString(string message, string passwordref) {
            if (string.IsNullOrEmpty(message))
                return string.Empty;

            byte[] bytes;
            var utf8 = new UTF8Encoding();
            var md5 = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, which TripleDES accepts as a two-part key. ECB uses no IV, so
            // the same text and password always give the same output.
            byte[] key = md5.ComputeHash(utf8.GetBytes(passwordref));

            var trip = new TripleDESCryptoServiceProvider {
                Key = key,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            byte[] buffer = utf8.GetBytes(message);

            try {
                ICryptoTransform enc = trip.CreateEncryptor();
                bytes = enc.TransformFinalBlock(buffer, 0, buffer.Length);
            }
            finally {
                // Clearing in finally releases both providers even when the transform throws.
                trip.Clear();
                md5.Clear();
            }

            return Convert.ToBase64String(bytes);
        }

        public static string DecryptString(string message, string passwordref) {
            if (string.IsNullOrEmpty(message))
                return string.Empty;

            byte[] bytes;
            var utf8 = new UTF8Encoding();
            var md5 = new MD5CryptoServiceProvider();
            byte[] key = md5.ComputeHash(utf8.GetBytes(passwordref));

            var trip = new TripleDESCryptoServiceProvider {
                Key = key,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            byte[] buffer = Convert.FromBase64String(message);

            try {
                ICryptoTransform enc = trip.CreateDecryptor();
                // A different password usually fails the padding check here and throws
                // CryptographicException.
                bytes = enc.TransformFinalBlock(buffer, 0, buffer.Length);
            }
            finally {
                trip.Clear();
                md5.Clear();
            }

            return utf8.GetString(bytes);
        }
    }
}
