/*
 * Reads and writes save files under the data directory, either as UTF-8 text or encrypted with
 * AES. Read failures return null instead of throwing, so callers treat a missing, unreadable or
 * undecryptable file as absent. Encrypted files hold Base64 of a random IV followed by the
 * ciphertext. The key is derived from Constants.EncryptPassword and Salt, so Encrypt and Decrypt
 * must share NewAes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace 猫娘
{
    /// <summary>
    /// 存档读写：路径相对于 Constants.DataDir；.nyasave 用 AES 加密（密钥由 EncryptPassword 派生）。
    /// 文件缺失或读不出时返回 null。
    /// </summary>
    public static class SaveHelper
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("猫娘的小本本~salt");

        public static string GetPath(string relativePath)
        {
            return Path.Combine(Constants.DataDir, relativePath);
        }

        public static bool FileExists(string relativePath)
        {
            return File.Exists(GetPath(relativePath));
        }

        public static string ReadFirstLine(string relativePath)
        {
            string text = ReadAllText(relativePath);
            if (text == null) return null;
            // Returns the first line trimmed, or null for empty text.
            using (var reader = new StringReader(text)) return reader.ReadLine()?.Trim();
        }

        public static string ReadAllText(string relativePath)
        {
            // Any exception, not only a missing file, yields null.
            try { return File.ReadAllText(GetPath(relativePath), Encoding.UTF8); }
            catch { return null; }
        }

        public static void WriteAllText(string relativePath, string text)
        {
            string path = GetPath(relativePath);
            // Creates missing parent folders so first-time saves succeed.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text, Encoding.UTF8);
        }

        public static string LoadEncrypted(string relativePath)
        {
            string raw = ReadAllText(relativePath);
            if (raw == null) return null;
            // Surrounding whitespace such as a trailing newline is trimmed before Base64 decoding,
            // and decryption failures become null.
            try { return Decrypt(raw.Trim()); }
            catch (CryptoHelpException) { return null; }
        }

        public static void SaveEncrypted(string relativePath, string text)
        {
            WriteAllText(relativePath, Encrypt(text));
        }

        public static void DeleteDataDir()
        {
            // Deletes the whole data directory recursively; a missing directory is left alone.
            if (Directory.Exists(Constants.DataDir)) Directory.Delete(Constants.DataDir, true);
        }

        private static Aes NewAes()
        {
            Aes aes = Aes.Create();
            // PBKDF2 with 1000 iterations gives a 32-byte key, so AES runs with a 256-bit key. The
            // same inputs always yield the same key.
            using (var kdf = new Rfc2898DeriveBytes(Constants.EncryptPassword, Salt, 1000))
                aes.Key = kdf.GetBytes(32);
            return aes;
        }

        // 随机 IV 放在密文前面，整体 Base64
        public static string Encrypt(string plain)
        {
            using (Aes aes = NewAes())
            {
                // A fresh IV on each call means the same text encrypts differently each time.
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plain);
                byte[] cipher;
                using (ICryptoTransform enc = aes.CreateEncryptor()) cipher = enc.TransformFinalBlock(data, 0, data.Length);
                byte[] all = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, all, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, all, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(all);
            }
        }

        public static string Decrypt(string encoded)
        {
            try
            {
                byte[] all = Convert.FromBase64String(encoded);
                using (Aes aes = NewAes())
                {
                    // The IV length is the block size in bytes, 16 for AES, which matches what
                    // Encrypt prepends.
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Buffer.BlockCopy(all, 0, iv, 0, iv.Length);
                    aes.IV = iv;
                    using (ICryptoTransform dec = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(dec.TransformFinalBlock(all, iv.Length, all.Length - iv.Length));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                // Bad Base64, a wrong key or padding, and data shorter than an IV all surface as
                // CryptoHelpException, which LoadEncrypted turns into null.
                throw new CryptoHelpException("存档无法解密: " + ex.Message);
            }
        }
    }
}
