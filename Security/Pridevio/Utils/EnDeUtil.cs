using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Pridevio.Utils
{
    /// <summary>
    /// The project's own text ciphers. Text goes in and out as UTF-8; cipher text is Base64.
    /// Whoever writes and whoever reads a value (this library, the programs, the servers) must use
    /// the same form and key.
    /// </summary>
    static class EnDeUtil
    {
        /// <summary>
        /// Key of URC4Encrypt/URC4Decrypt. The vendor's key is not in the code: this placeholder
        /// stands in for it, like UTCKEYTAG.utckey.
        /// </summary>
        private const string URC4Key = "REPLACE_WITH_URC4_KEY";

        /// <summary>
        /// MD5 of the UTF-8 text, as 32 lowercase hex digits.
        /// </summary>
        public static string GetMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// RC4 of the UTF-8 text under the UTF-8 key, as Base64.
        /// </summary>
        public static string Rc4Encrypt(string text, string key)
        {
            return Convert.ToBase64String(Rc4(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(key)));
        }

        /// <summary>
        /// Reverses Rc4Encrypt: Base64 in, UTF-8 text out.
        /// </summary>
        public static string Rc4Decrypt(string cipher, string key)
        {
            return Encoding.UTF8.GetString(Rc4(Convert.FromBase64String(cipher), Encoding.UTF8.GetBytes(key)));
        }

        /// <summary>
        /// Rc4Encrypt under the built-in key.
        /// </summary>
        public static string URC4Encrypt(string text)
        {
            return Rc4Encrypt(text, URC4Key);
        }

        /// <summary>
        /// Rc4Decrypt under the built-in key.
        /// </summary>
        public static string URC4Decrypt(string cipher)
        {
            return Rc4Decrypt(cipher, URC4Key);
        }

        /// <summary>
        /// RSA (PKCS#1 v1.5) of the UTF-8 text, as Base64. pubKey is either the public key as
        /// .NET XML text (&lt;RSAKeyValue&gt;...) or an X.509 certificate (DER or PEM).
        /// </summary>
        public static string RsaEncrypt(string text, byte[] pubKey)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            string xml = Encoding.UTF8.GetString(pubKey).Trim().TrimStart('\uFEFF');
            if (xml.StartsWith("<"))
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(xml);
                    return Convert.ToBase64String(rsa.Encrypt(data, false));
                }
            }
            using (X509Certificate2 cert = new X509Certificate2(pubKey))
            {
                RSA rsa = (RSA)cert.PublicKey.Key;
                return Convert.ToBase64String(rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1));
            }
        }

        /// <summary>
        /// Would decrypt RsaEncrypt's output with the product's built-in RSA private key. That key
        /// is not part of the code, so this always throws; callers treat the exception as a
        /// licence ID that cannot be read.
        /// </summary>
        public static string RsaDecrypt(string cipher, bool fOAEP = false)
        {
            throw new CryptographicException("RsaDecrypt: the built-in RSA private key is not supplied");
        }

        private static byte[] Rc4(byte[] data, byte[] key)
        {
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }
            byte[] output = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
                output[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
            }
            return output;
        }
    }
}
