/*
 * Computes SM3 hashes with BouncyCastle's SM3 digest.
 */
using Org.BouncyCastle.Crypto.Digests;

namespace Pridevio.Security
{
    /// <summary>
    /// 国密算法
    /// </summary>
    public class SM
    {
        /// <summary>
        /// SM3 摘要（32字节）
        /// </summary>
        public byte[] SM3Digest(byte[] data)
        {
            SM3Digest digest = new SM3Digest();
            byte[] result = new byte[digest.GetDigestSize()];
            // A new digest is made for each call, so calls share no state; null data throws at
            // data.Length.
            digest.BlockUpdate(data, 0, data.Length);
            digest.DoFinal(result, 0);
            return result;
        }
    }
}
