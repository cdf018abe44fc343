// Replacement of AvoEx's AES encryptor (outside code no registry serves): values are AES-encrypted under
// this replacement's own key, with a random IV, and given as Base64 text.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AvoEx
{
    public static class AesEncryptor
    {
        static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("AvoEx.AesEncryptor replacement key"));

        public static string Encrypt(string value)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            var iv = RandomNumberGenerator.GetBytes(16);
            return Convert.ToBase64String(iv.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), iv)).ToArray());
        }

        public static string Encrypt(int value) => Encrypt(value.ToString(CultureInfo.InvariantCulture));
        public static string Encrypt(float value) => Encrypt(value.ToString(CultureInfo.InvariantCulture));

        public static string DecryptString(string value)
        {
            var data = Convert.FromBase64String(value);
            using var aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        public static int DecryptInt(string value) => int.Parse(DecryptString(value), CultureInfo.InvariantCulture);
        public static float DecryptFloat(string value) => float.Parse(DecryptString(value), CultureInfo.InvariantCulture);
    }
}
