/*
 * Decodes a Base64 DER certificate with BouncyCastle and returns its subject public key as a
 * three-entry JSON dictionary.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities.Encoders;
using Pridevio.Utils;

namespace Pridevio.Security
{
    /// <summary>
    /// 证书数据的转换
    /// </summary>
    public static class ConvertUtil
    {
        /// <summary>
        /// 证书（Base64，UTCert.ToUtcX509Cert 的 TbsPublicKey）中 tbsCertificate 的证书公钥（subjectPublicKeyInfo）转换为字典的JSON：
        /// algorithm（公钥算法OID）、parameters（参数，如SM2曲线OID）、publicKey（公钥，十六进制）
        /// </summary>
        public static string ToTbsPublicKey(string certBase64)
        {
            if (string.IsNullOrEmpty(certBase64))
            {
                return null;
            }
            // Malformed Base64 or ASN.1 makes this line throw, and nothing here catches it.
            SubjectPublicKeyInfo info = X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(Convert.FromBase64String(certBase64))).SubjectPublicKeyInfo;
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("algorithm", info.Algorithm.Algorithm.Id);
            // Only an OID parameter, which is the form an EC curve identifier takes, gets a value;
            // absent or other parameter forms are stored as null.
            dict.Add("parameters", info.Algorithm.Parameters is DerObjectIdentifier ? ((DerObjectIdentifier)info.Algorithm.Parameters).Id : null);
            // GetBytes gives the BIT STRING's content bytes, which are written as lowercase hex.
            dict.Add("publicKey", Hex.ToHexString(info.PublicKeyData.GetBytes()));
            return JsonUtil.Serialize(dict);
        }
    }
}
