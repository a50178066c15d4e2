using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pridevio.Entities.Enums;

namespace Pridevio.Utils
{
    /// <summary>
    /// Certificate checks on key usage, validity dates and revocation, and DN parsing.
    /// </summary>
    static class CertUtil
    {
        /// <summary>
        /// Parts of a distinguished name.
        /// </summary>
        internal class CDn
        {
            public string CN { get; set; }
        }

        private const X509KeyUsageFlags SignBits = X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation;
        private const X509KeyUsageFlags EncBits = X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyAgreement;

        /// <summary>
        /// From the key usage extension: signing bits only gives SIGN, encryption bits only ENC,
        /// both ENC_DEC, and a certificate without the extension (or with neither) All.
        /// </summary>
        public static CertUsage GetCertUsage(X509Certificate2 cert)
        {
            X509KeyUsageExtension ext = GetKeyUsage(cert);
            if (ext == null)
            {
                return CertUsage.All;
            }
            bool sign = (ext.KeyUsages & SignBits) != 0;
            bool enc = (ext.KeyUsages & EncBits) != 0;
            if (sign && enc)
            {
                return CertUsage.ENC_DEC;
            }
            if (sign)
            {
                return CertUsage.SIGN;
            }
            if (enc)
            {
                return CertUsage.ENC;
            }
            return CertUsage.All;
        }

        /// <summary>
        /// True when the key usage extension has any of the given X509KeyUsageFlags bits (0x80
        /// digital signature, 0x10 data encipherment...). A certificate without the extension is
        /// not restricted, so it passes.
        /// </summary>
        public static bool ChkCertUsage(X509Certificate2 cert, int keyUsage)
        {
            X509KeyUsageExtension ext = GetKeyUsage(cert);
            if (ext == null)
            {
                return true;
            }
            return ((int)ext.KeyUsages & keyUsage) != 0;
        }

        /// <summary>
        /// True only when the chain check reports the certificate revoked. A revocation state that
        /// cannot be learnt (no CRL, offline) is not counted as revoked.
        /// </summary>
        public static bool AreX509CertRevoked(X509Certificate2 cert)
        {
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
                chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(10);
                chain.Build(cert);
                return chain.ChainStatus.Any(s => s.Status == X509ChainStatusFlags.Revoked);
            }
        }

        /// <summary>
        /// Checks that the certificate is there and is within its validity dates now.
        /// </summary>
        public static bool ValidX509Cert(X509Certificate2 cert, out string errMsg)
        {
            errMsg = string.Empty;
            if (cert == null)
            {
                errMsg = "证书为空";
                return false;
            }
            DateTime now = DateTime.Now;
            if (now < cert.NotBefore)
            {
                errMsg = "证书尚未生效";
                return false;
            }
            if (now > cert.NotAfter)
            {
                errMsg = "证书已过期";
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the subject's CN is the company name and one of the subject's values holds
        /// the company code.
        /// </summary>
        public static bool AreCnMatch(string subject, string corpName, string corpCode)
        {
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(corpName) || string.IsNullOrEmpty(corpCode))
            {
                return false;
            }
            if (!corpName.Equals(ParseCDn(subject).CN))
            {
                return false;
            }
            return SplitDn(subject).Any(p => p.Value.Contains(corpCode));
        }

        /// <summary>
        /// The first certificate of CurrentUser\My that has a private key, the given key usage
        /// bits (see ChkCertUsage) and, when dn is given, a subject containing dn; null if none.
        /// </summary>
        public static X509Certificate2 GetAvailableSingleCert(int keyUsage, string dn)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    if (!string.IsNullOrEmpty(dn) && !cert.Subject.Contains(dn))
                    {
                        continue;
                    }
                    if (!cert.HasPrivateKey || !ChkCertUsage(cert, keyUsage))
                    {
                        continue;
                    }
                    return cert;
                }
            }
            finally
            {
                store.Close();
            }
            return null;
        }

        /// <summary>
        /// Reads a DN such as "CN=Name, O=\"A, B\", C=CN". CN is null when the DN has none.
        /// </summary>
        public static CDn ParseCDn(string dn)
        {
            CDn cdn = new CDn();
            foreach (KeyValuePair<string, string> p in SplitDn(dn))
            {
                if (cdn.CN == null && p.Key.Equals("CN", StringComparison.OrdinalIgnoreCase))
                {
                    cdn.CN = p.Value;
                }
            }
            return cdn;
        }

        private static X509KeyUsageExtension GetKeyUsage(X509Certificate2 cert)
        {
            foreach (X509Extension ext in cert.Extensions)
            {
                if (ext.Oid.Value == "2.5.29.15")
                {
                    return ext as X509KeyUsageExtension ?? new X509KeyUsageExtension(ext, ext.Critical);
                }
            }
            return null;
        }

        /// <summary>
        /// Splits a DN at the commas (or semicolons, plus signs) that are outside double quotes and
        /// not escaped; quotes around a value are dropped.
        /// </summary>
        private static List<KeyValuePair<string, string>> SplitDn(string dn)
        {
            List<KeyValuePair<string, string>> parts = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(dn))
            {
                return parts;
            }
            List<string> rdns = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < dn.Length; i++)
            {
                char c = dn[i];
                if (c == '\\' && i + 1 < dn.Length)
                {
                    sb.Append(dn[++i]);
                    continue;
                }
                if (c == '"')
                {
                    quoted = !quoted;
                    continue;
                }
                if (!quoted && (c == ',' || c == ';' || c == '+'))
                {
                    rdns.Add(sb.ToString());
                    sb.Clear();
                    continue;
                }
                sb.Append(c);
            }
            rdns.Add(sb.ToString());
            foreach (string rdn in rdns)
            {
                int eq = rdn.IndexOf('=');
                if (eq > 0)
                {
                    parts.Add(new KeyValuePair<string, string>(rdn.Substring(0, eq).Trim(), rdn.Substring(eq + 1).Trim()));
                }
            }
            return parts;
        }
    }
}
