using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace zalrador
{
    /// <summary>
    /// Symmetric encryption of short strings (the saved password). The blob is base64 of
    /// salt (16) + IV (16) + AES-256-CBC cipher text + HMAC-SHA256 (32) over all before it; both
    /// keys come from the key string through PBKDF2 with the salt.
    /// </summary>
    static class Hide
    {
        // The key string is a constant of the program, so more rounds would mostly cost time (Mono).
        const int SALT = 16, IV = 16, MAC = 32, ROUNDS = 2000;

        static void derive(string key, byte[] salt, out byte[] ekey, out byte[] mkey)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(key ?? "", salt, ROUNDS, HashAlgorithmName.SHA256))
            {
                ekey = kdf.GetBytes(32);
                mkey = kdf.GetBytes(32);
            }
        }

        public static string EncryptString(string plain, string key)
        {
            byte[] salt = new byte[SALT];
            byte[] iv = new byte[IV];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
                rng.GetBytes(iv);
            }
            byte[] ekey, mkey;
            derive(key, salt, out ekey, out mkey);
            byte[] data = Encoding.UTF8.GetBytes(plain ?? "");
            byte[] cipher;
            using (Aes aes = Aes.Create())
            using (ICryptoTransform t = aes.CreateEncryptor(ekey, iv))
                cipher = t.TransformFinalBlock(data, 0, data.Length);
            byte[] body = salt.Concat(iv).Concat(cipher).ToArray();
            byte[] mac;
            using (HMACSHA256 h = new HMACSHA256(mkey))
                mac = h.ComputeHash(body);
            return Convert.ToBase64String(body.Concat(mac).ToArray());
        }

        /// <summary>
        /// "" for a null, empty, garbled or tampered blob, or one made with another key.
        /// </summary>
        public static string DecryptString(string blob, string key)
        {
            if (string.IsNullOrEmpty(blob)) return "";
            try
            {
                byte[] all = Convert.FromBase64String(blob);
                if (all.Length < SALT + IV + 16 + MAC) throw new CryptographicException("blob too short");
                int n = all.Length - MAC;
                byte[] ekey, mkey;
                derive(key, all.Take(SALT).ToArray(), out ekey, out mkey);
                byte[] mac;
                using (HMACSHA256 h = new HMACSHA256(mkey))
                    mac = h.ComputeHash(all, 0, n);
                int diff = 0;
                for (int i = 0; i < MAC; i++)
                    diff |= mac[i] ^ all[n + i];
                if (diff != 0) throw new CryptographicException("blob does not match its key");
                using (Aes aes = Aes.Create())
                using (ICryptoTransform t = aes.CreateDecryptor(ekey, all.Skip(SALT).Take(IV).ToArray()))
                    return Encoding.UTF8.GetString(t.TransformFinalBlock(all, SALT + IV, n - SALT - IV));
            }
            catch (Exception e)
            {
                if (!(e is FormatException || e is CryptographicException)) throw;
                stat.imsg("hide: cannot decrypt saved text: {0}", e.Message);
                return "";
            }
        }
    }
}
