/*
 * Static helpers for the seal code: Base64 and UTF-8 conversion, re-encoding certificates through
 * BouncyCastle, and mapping algorithm OIDs to short names.
 */
using Pridevio.Utils;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using System;
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;

namespace Pridevio.GBS
{
    internal class GBUtil
    {
        /// <summary>
        /// Unlike the other members, this is an instance method, so callers need a GBUtil object.
        /// </summary>
        internal Org.BouncyCastle.Asn1.DerGeneralizedTime ConvertToGBTime(DateTime dt)
        {
            return new DerGeneralizedTime(dt);
        }

        /// <summary>
        /// 将二进制数据转换为Base64编码的字符
        /// </summary>
        /// <param name="bytes">原始数据</param>
        /// <returns>Base64编码字符</returns>
        internal static string ByteToBase64(byte[] bytes)
        {
            // Null yields an empty string instead of throwing; this is how a null certificate in
            // SignHashBySM2Key becomes an empty value.
            if (bytes == null)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(Base64.Encode(bytes));
        }

        /// <summary>
        /// 将Base64编码字符转换为二进制数据
        /// </summary>
        /// <param name="b64">Base64编码字符</param>
        /// <returns>原始二进制数据</returns>
        internal static byte[] Base64ToByte(string b64)
        {
            return Base64.Decode(b64);
        }
        /// <summary>
        /// 将字符串转换为二进制数据
        /// </summary>
        /// <param name="str">原始字符串</param>
        /// <returns>原始二进制数据</returns>
        internal static byte[] StrToByte(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }
        /// <summary>
        /// 解析数字证书的原始数据，并返回标准包装后的X509证书的数据
        /// </summary>
        /// <param name="certBytes"></param>
        /// <returns></returns>
        internal static byte[] ToX509Certificate(byte[] certBytes)
        {
            X509CertificateParser cFac = new X509CertificateParser();
            // Parses the certificate bytes and returns the DER encoding produced by BouncyCastle.
            return cFac.ReadCertificate(certBytes).GetEncoded();
        }
        /// <summary>
        /// 将证书算法OID转换为通用名字，比如国密算法返回SM2
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        internal static string ToCertAlgorithm(string oid)
        {
            if (string.IsNullOrEmpty(oid))
            {
                return string.Empty;
            }
            // Matching uses Contains, not a prefix test, so 1.2.840.113549.1.1.11 returns RSA and
            // 1.2.156.10197.1.501 returns SM2; any other OID comes back unchanged.
            if (oid.Contains("1.2.840.113549.1.1"))
            {
                return "RSA";
            }
            else if (oid.Contains("1.2.156.10197.1"))
            {
                return "SM2";
            }
            return oid;
        }
    }
}
