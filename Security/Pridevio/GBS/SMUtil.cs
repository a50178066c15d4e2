/*
 * Verifies SM2 signatures with BouncyCastle, taking the public key from a certificate.
 */
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Pridevio.Entities;
using Pridevio.Utils.NLog;
using Org.BouncyCastle.Crypto.Generators;

namespace Pridevio.GBS
{
    /// <summary>
    /// 国密商密算法 SM
    /// </summary>
    internal class SMUtil
    {

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="pubKey"></param>
        /// <param name="sigData"></param>
        /// <param name="pbData"></param>
        /// <returns></returns>
        public static bool VerifySigner(byte[] pubKey, byte[] sigData, byte[] pbData)
        {

            SM2Signer x509 = new SM2Signer();
            X509CertificateParser cFac = new X509CertificateParser();

            // pubKey must be a whole certificate, not a bare key, and the cast throws if its key
            // is not an elliptic-curve key.
            ECPublicKeyParameters ecPub = (ECPublicKeyParameters)cFac.ReadCertificate(pubKey).GetPublicKey();
         

            // Verification uses a fixed UTF-8 user ID, so only signatures produced with that same
            // ID will verify.
            x509.Init(false, new Org.BouncyCastle.Crypto.Parameters.ParametersWithID(ecPub, System.Text.Encoding.UTF8.GetBytes("1234567812345678")));
            x509.BlockUpdate(pbData, 0, pbData.Length);
            // A mismatch returns false rather than throwing.
            return x509.VerifySignature(sigData);
        }
    }
}
