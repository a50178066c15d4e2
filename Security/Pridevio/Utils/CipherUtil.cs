using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Utilities.Encoders;

namespace Pridevio.Utils
{
    /// <summary>
    /// SM3 digests and PKCS#7 unwrapping, over BouncyCastle.
    /// </summary>
    static class CipherUtil
    {
        /// <summary>
        /// SM3 digest of the UTF-8 text as 64 lowercase hex digits (callers upper-case it).
        /// </summary>
        public static string SM3DigestHMac(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? "");
            SM3Digest sm3 = new SM3Digest();
            sm3.BlockUpdate(data, 0, data.Length);
            byte[] hash = new byte[sm3.GetDigestSize()];
            sm3.DoFinal(hash, 0);
            return Hex.ToHexString(hash);
        }

        /// <summary>
        /// Takes a Base64 PKCS#7 SignedData that carries its content (the "UESP7D=" envelope of a
        /// digest) and returns that content as text, in the named encoding or UTF-8 when charset
        /// is empty.
        /// </summary>
        public static string DevelopMsgPKCS7(string p7, string charset)
        {
            CmsSignedData signedData = new CmsSignedData(Convert.FromBase64String(p7));
            MemoryStream content = new MemoryStream();
            signedData.SignedContent.Write(content);
            Encoding encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
            return encoding.GetString(content.ToArray());
        }
    }
}
