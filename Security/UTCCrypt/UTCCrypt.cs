/*
 * Signs text as CMS with a certificate from the CurrentUser\My store and verifies such signatures,
 * answering JSON. The four public methods lead into two private workers. Sign picks the
 * certificate through FindCert and builds attached or detached SignedData with that certificate
 * embedded. Verify checks each signer only against certificates carried inside the message. Signer
 * and verifier both turn text into bytes with Encoding.Default, so a detached check fails if the
 * machine's encodings differ.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using ZalneLio;

namespace UTCCrypt
{
    /// <summary>
    /// CMS (PKCS#7) signing and verification with the key's certificate: the certificate whose
    /// subject is the given DN, with its private key, in the CurrentUser\My store (the key's CSP,
    /// after the caller's login). Answers JSON {Code, Message, Result}, Code "0" on success; text
    /// is signed in the system's default encoding, as the callers read it back.
    /// </summary>
    public class UTCCrypt
    {
        public const string SHA1 = "SHA1";

        /// <summary>Attached CMS of content, Result = Base64.</summary>
        public string SignMsg(string content, string dn, string hashAlg)
        {
            return Sign(content, dn, hashAlg, true);
        }

        /// <summary>Detached CMS over data, Result = Base64.</summary>
        public string SignMsgDetached(string data, string dn, string hashAlg)
        {
            return Sign(data, dn, hashAlg, false);
        }

        /// <summary>Verifies an attached CMS (Base64); Result = the signed content.</summary>
        public string VerifyMsg(string signedMsg)
        {
            return Verify(signedMsg, null);
        }

        /// <summary>Verifies a detached CMS (Base64) over data.</summary>
        public string VerifyMsgDetached(string signedMsg, string data)
        {
            return Verify(signedMsg, data);
        }

        private static string Sign(string content, string dn, string hashAlg, bool attached)
        {
            Return ret = new Return();
            X509Certificate2 cert = FindCert(dn);
            if (cert == null)
            {
                // A missing certificate is answered with the E0x05000003 code built by UTCENUM,
                // not through ret, and no signing is tried.
                return JsonConvert.SerializeObject(UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003)));
            }
            try
            {
                CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
                // Only the exact text "SHA1" selects SHA-1. Anything else, including "sha1" or
                // null, signs with SHA-256.
                generator.AddSigner(DotNetUtilities.GetRsaKeyPair((RSA)cert.PrivateKey).Private, DotNetUtilities.FromX509Certificate(cert),
                    hashAlg == SHA1 ? CmsSignedGenerator.DigestSha1 : CmsSignedGenerator.DigestSha256);
                // Embedding the signer certificate is what lets Verify find it through
                // EnumerateMatches without any store.
                generator.AddCertificates(CollectionUtilities.CreateStore(new[] { DotNetUtilities.FromX509Certificate(cert) }));
                // attached true puts the content inside the CMS. With false, the verifier must
                // pass the same text to VerifyMsgDetached.
                CmsSignedData signed = generator.Generate(new CmsProcessableByteArray(Encoding.Default.GetBytes(content)), attached);
                ret.Code = "0";
                ret.Result = Convert.ToBase64String(signed.GetEncoded());
            }
            catch (Exception ex)
            {
                ret.Code = CODECLA.E0x05100003.DES();
                ret.Message = ex.Message;
            }
            return JsonConvert.SerializeObject(ret);
        }

        private static string Verify(string signedMsg, string data)
        {
            Return ret = new Return();
            try
            {
                CmsSignedData signed = data == null ? new CmsSignedData(Convert.FromBase64String(signedMsg))
                    : new CmsSignedData(new CmsProcessableByteArray(Encoding.Default.GetBytes(data)), Convert.FromBase64String(signedMsg));
                // Each signer adds 1 per matching certificate that verifies and subtracts the
                // signer count per one that fails. For example, two signers with one match each,
                // one good and one bad, give 1 - 2 = -1, which is a failure. No matching
                // certificate leaves 0, which also fails.
                int verified = 0;
                foreach (SignerInformation signer in signed.GetSignerInfos().GetSigners())
                {
                    foreach (Org.BouncyCastle.X509.X509Certificate cert in signed.GetCertificates().EnumerateMatches(signer.SignerID))
                        verified += signer.Verify(cert) ? 1 : -signed.GetSignerInfos().Count;
                }
                if (verified > 0)
                {
                    ret.Code = "0";
                    // Detached checks echo the caller's data. Attached checks decode the embedded
                    // bytes with Encoding.Default.
                    ret.Result = data ?? Encoding.Default.GetString((byte[])signed.SignedContent.GetContent());
                    return JsonConvert.SerializeObject(ret);
                }
            }
            catch (Exception ex)
            {
                ret.Message = ex.Message;
            }
            // Both exceptions and failed checks end here with E0x05100006, keeping any exception
            // text as the message.
            ret.Code = CODECLA.E0x05100006.DES();
            ret.Message = ret.Message ?? "验证安全数字签名失败";
            return JsonConvert.SerializeObject(ret);
        }

        private static X509Certificate2 FindCert(string dn)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    // An empty dn takes the first certificate with a private key in store order.
                    // Otherwise either form of the subject name may match.
                    if (cert.HasPrivateKey && (string.IsNullOrEmpty(dn) || cert.SubjectName.Name == dn || cert.Subject == dn))
                        return cert;
                }
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
