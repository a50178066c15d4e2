using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;

namespace UTCCrypt.BLL
{
    /// <summary>Result of AtachAPI: Code "0" on success.</summary>
    public class ERet
    {
        public string Code { get; set; }
        public object Result { get; set; }
    }

    /// <summary>
    /// Signed and enveloped files: each file's content in a CMS SignedData, that SignedData in
    /// a CMS EnvelopedData to the given certificate, written (DER) to the file's name plus an ending.
    /// </summary>
    public static class AtachAPI
    {
        /// <summary>The content-encryption algorithm of the envelope (AES-128-CBC).</summary>
        private const string EncOid = "2.16.840.1.101.3.4.1.2";

        /// <summary>Files whose signature of the last GeneralFiles did not verify: path to its hash, to be signed again.</summary>
        public static Dictionary<string, string> dicSignOneStatic = new Dictionary<string, string>();

        /// <summary>Signs src with the key's certificate (signerDn, CurrentUser\My) and envelopes it to encCertB64 into dst.</summary>
        public static ERet GeneralFiles(string src, string dst, string signerDn, string encCertB64, string digestOid, string encOid)
        {
            try
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2 cert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey && c.SubjectName.Name == signerDn);
                store.Close();
                if (cert == null)
                {
                    return new ERet { Code = "0x05000003", Result = "没有找到指定DN对应的证书" };
                }
                CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
                generator.AddSigner(DotNetUtilities.GetRsaKeyPair((RSA)cert.PrivateKey).Private, DotNetUtilities.FromX509Certificate(cert), digestOid);
                generator.AddCertificates(CollectionUtilities.CreateStore(new[] { DotNetUtilities.FromX509Certificate(cert) }));
                byte[] signedData = generator.Generate(new CmsProcessableByteArray(File.ReadAllBytes(src)), true).GetEncoded();
                File.WriteAllBytes(dst, Envelope(signedData, encCertB64, encOid));
                return new ERet { Code = "0", Result = "Success" };
            }
            catch (Exception ex)
            {
                return new ERet { Code = "0x05000000", Result = ex.Message };
            }
        }

        /// <summary>
        /// Writes path + endname for each path whose detached signature (CMS over the file's SHA-1, from
        /// GetFileHash) verifies with signerCert; the others go to dicSignOneStatic. Result "Success" when all were written.
        /// </summary>
        public static ERet GeneralFiles(Dictionary<string, string> pathToSig, string endname, byte[] signerCert, string encCertB64)
        {
            dicSignOneStatic = new Dictionary<string, string>();
            try
            {
                Org.BouncyCastle.X509.X509Certificate signer = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(signerCert);
                foreach (KeyValuePair<string, string> file in pathToSig)
                {
                    byte[] content = File.ReadAllBytes(file.Key);
                    CmsSignedData detached = new CmsSignedData(new CmsProcessableByteArray(content), Convert.FromBase64String(file.Value));
                    if (!detached.GetSignerInfos().GetSigners().All(s => s.Verify(signer)))
                    {
                        dicSignOneStatic[file.Key] = Convert.ToBase64String(SHA1.Create().ComputeHash(content));
                        continue;
                    }
                    SignedData sd = SignedData.GetInstance(detached.ContentInfo.Content);
                    SignedData attached = new SignedData(sd.DigestAlgorithms, new ContentInfo(CmsObjectIdentifiers.Data, new BerOctetString(content)), sd.Certificates, sd.CRLs, sd.SignerInfos);
                    File.WriteAllBytes(file.Key + endname, Envelope(new ContentInfo(CmsObjectIdentifiers.SignedData, attached).GetEncoded(Asn1Encodable.Der), encCertB64, EncOid));
                }
                return new ERet { Code = "0", Result = dicSignOneStatic.Count == 0 ? "Success" : null };
            }
            catch (Exception ex)
            {
                return new ERet { Code = "0x05000000", Result = ex.Message };
            }
        }

        /// <summary>Each file's SHA-1, Base64, by path.</summary>
        public static SortedList<string, string> GetFileHash(List<string> files)
        {
            SortedList<string, string> hashes = new SortedList<string, string>();
            foreach (string file in files)
            {
                hashes[file] = Convert.ToBase64String(SHA1.Create().ComputeHash(File.ReadAllBytes(file)));
            }
            return hashes;
        }

        /// <summary>The hashes kept for another round (dicSignOneStatic).</summary>
        public static SortedList<string, string> GetFileHash(Dictionary<string, string> files)
        {
            return new SortedList<string, string>(files);
        }

        private static byte[] Envelope(byte[] content, string encCertB64, string encOid)
        {
            CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
            generator.AddKeyTransRecipient(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(Convert.FromBase64String(encCertB64)));
            return generator.Generate(new CmsProcessableByteArray(content), encOid).GetEncoded();
        }
    }
}
