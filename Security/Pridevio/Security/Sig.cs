/*
 * Signs data with a certificate's RSA private key and checks such signatures with its public key,
 * using PKCS#1 v1.5 padding: signing always hashes with SHA-1, and checking uses the digest the
 * caller names by OID.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Pridevio.Security
{
    /// <summary>
    /// 证书私钥的 PKCS#1 签名与验证（RSA、SHA-1）
    /// </summary>
    public class Sig
    {
        /// <summary>
        /// 用证书的私钥对数据做 PKCS#1 v1.5 签名（SHA-1）；证书没有私钥时返回null
        /// </summary>
        public byte[] SignMsgPkcs1(byte[] data, X509Certificate2 cert)
        {
            // A private key that is not RSA also becomes null through the as cast, so the caller
            // gets null, not an exception.
            RSA rsa = cert.HasPrivateKey ? cert.PrivateKey as RSA : null;
            if (rsa == null)
            {
                return null;
            }
            return rsa.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// 用证书的公钥验证 PKCS#1 v1.5 签名，oid 为摘要算法标识（如 SHA-1 的 1.3.14.3.2.26）
        /// </summary>
        public bool VerifyMsgPkcs1(byte[] data, byte[] signature, X509Certificate2 cert, string oid)
        {
            // The OID's friendly name, upper-cased, names the hash: 1.3.14.3.2.26 gives "sha1", so
            // SHA1.
            HashAlgorithmName hash = new HashAlgorithmName(new Oid(oid).FriendlyName.ToUpperInvariant());
            return cert.GetRSAPublicKey().VerifyData(data, signature, hash, RSASignaturePadding.Pkcs1);
        }
    }
}
