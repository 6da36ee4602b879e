// Stand-in for the maker's NASCrypt library (not to be had here): the string encryption that the
// wizard applies to what it sends to the licence web service. AES from the framework, with the key
// derived from the password; the salt and IV travel in front of the cipher text.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NASCrypt
{
    public static class SiCASCrypt
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string EncryptString(string text, string password)
        {
            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                byte[] salt = new byte[SaltSize];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(salt);
                }
                aes.Key = DeriveKey(password, salt, aes.KeySize / 8);
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptString(string cipher, string password)
        {
            byte[] data = Convert.FromBase64String(cipher);
            using (var aes = Aes.Create())
            {
                int ivSize = aes.BlockSize / 8;
                byte[] salt = new byte[SaltSize];
                byte[] iv = new byte[ivSize];
                Array.Copy(data, 0, salt, 0, SaltSize);
                Array.Copy(data, SaltSize, iv, 0, ivSize);
                aes.Key = DeriveKey(password, salt, aes.KeySize / 8);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, SaltSize + ivSize, data.Length - SaltSize - ivSize);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt, int size)
        {
            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                return derive.GetBytes(size);
            }
        }
    }
}
