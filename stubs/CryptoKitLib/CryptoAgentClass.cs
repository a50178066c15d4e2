// Stand-in for the CFCA CryptoKit certificate-enrolment control (vendor COM interop assembly
// Interop.CryptoKitLib.dll, class CryptoKitLib.CryptoAgentClass), written from its callers
// (Pridevio/Utils/UTCWinApiAndComR.cs, privedor/Service.CFCA.cs): only the members they call, doing the
// enrolment on the stand-in key, a PKCS#11 token. Mono's CurrentUser\My store stands in for the key's CSP.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;

namespace CryptoKitLib
{
    /// <summary>
    /// Key pair generation, PKCS#10 request and certificate import for one container at a time.
    /// A failed call throws a COMException (as a COM method's failure HRESULT does) and
    /// GetLastErrorDesc describes it.
    /// </summary>
    public class CryptoAgentClass
    {
        private string _cspName;
        private int _keyLength;
        private string _keyAlgorithm;
        private string _container = string.Empty;
        private string _lastError = string.Empty;

        /// <summary>
        /// Remembers the CSP and the key length of the next key pair.
        /// </summary>
        public bool CFCA_SetCSPInfo(int length, string csp)
        {
            _lastError = string.Empty;
            if (length <= 0 || string.IsNullOrEmpty(csp))
            {
                _lastError = new CspException(0x80070057, "E_INVALIDARG", "CSP \"" + csp + "\", key length " + length).Message;
                return false;
            }
            _keyLength = length;
            _cspName = csp;
            _container = string.Empty;
            return true;
        }

        /// <summary>
        /// Remembers the key algorithm of the next key pair: "RSA" or "SM2" (any case).
        /// </summary>
        public bool CFCA_SetKeyAlgorithm(string alg)
        {
            _lastError = string.Empty;
            string name = (alg ?? string.Empty).ToUpperInvariant();
            if (name != "RSA" && name != "SM2")
            {
                _lastError = new CspException(0x80090008, "NTE_BAD_ALGID", "key algorithm \"" + alg + "\"").Message;
                return false;
            }
            _keyAlgorithm = name;
            return true;
        }

        /// <summary>
        /// The container of this enrolment (named when first asked for, or by the request); a new
        /// enrolment begins with CFCA_SetCSPInfo.
        /// </summary>
        public string CFCA_GetContainer()
        {
            if (_container.Length == 0 && _cspName != null)
                _container = Guid.NewGuid().ToString("B").ToUpperInvariant();
            return _container;
        }

        /// <summary>
        /// Generates a key pair on the key in a new container and returns a PKCS#10 request for it,
        /// signed with SHA-1 and RSA, base64 (DER). type: 1, one signing certificate (what the callers
        /// pass); flags: the callers pass 0.
        /// </summary>
        public string CFCA_PKCS10CertRequisition(string dn, int type, int flags)
        {
            return Run(() => Request(dn, type, CKM.CKM_SHA1_RSA_PKCS, PkcsObjectIdentifiers.Sha1WithRsaEncryption));
        }

        /// <summary>
        /// As CFCA_PKCS10CertRequisition, the request signed with MD5 and RSA.
        /// </summary>
        public string CFCA_PKCS10CertRequisitionwithMD5(string dn, int type, int flags)
        {
            return Run(() => Request(dn, type, CKM.CKM_MD5_RSA_PKCS, PkcsObjectIdentifiers.MD5WithRsaEncryption));
        }

        /// <summary>
        /// Puts the signing certificate (base64 DER) into its container on the key, under the
        /// container's CKA_ID, once its public key is found to be the container's; and into
        /// CurrentUser\My with the container's private key, as the CSP would make it usable.
        /// </summary>
        public bool CFCA_ImportSignCert(int type, string cert, string container)
        {
            return Run(() => Import(type, cert, container));
        }

        public string CFCA_GetVersion()
        {
            _lastError = string.Empty;
            return typeof(CryptoAgentClass).Assembly.GetName().Version + " (stand-in over PKCS#11 " + Token.ModulePath + ")";
        }

        /// <summary>
        /// The stand-in asks the user nothing: key pairs can be generated whenever a key is inserted.
        /// </summary>
        public bool CFCA_HavePermissiontoGenerateKeyPair()
        {
            try
            {
                return Run(() =>
                {
                    if (Token.TokenSlots().Count == 0)
                        throw new CspException(0x8010000C, "SCARD_E_NO_SMARTCARD", "no key is inserted (no token in any slot of " + Token.ModulePath + ")");
                    return true;
                });
            }
            catch (CspException)
            {
                return false;
            }
        }

        /// <summary>
        /// The stand-in's enrolment needs no CFCA certificate chain installed, so the check passes.
        /// </summary>
        public bool CFCA_CheckCertificateChain()
        {
            _lastError = string.Empty;
            return true;
        }

        public string GetLastErrorDesc()
        {
            return _lastError;
        }

        private T Run<T>(Func<T> operation)
        {
            _lastError = string.Empty;
            try
            {
                return operation();
            }
            catch (Exception ex)
            {
                CspException failure = ex as CspException ?? new CspException(0x80090020, "NTE_FAIL", ex.Message, ex);
                _lastError = failure.Message;
                throw failure;
            }
        }

        private string Request(string dn, int type, CKM signMechanism, DerObjectIdentifier signatureAlgorithm)
        {
            if (_cspName == null || _keyAlgorithm == null)
                throw new CspException(0x80090017, "NTE_PROV_TYPE_NOT_DEF", "CFCA_SetCSPInfo and CFCA_SetKeyAlgorithm come first");
            if (_keyAlgorithm == "SM2")
                throw new CspException(0x80090008, "NTE_BAD_ALGID", "CSP \"" + _cspName + "\" cannot generate SM2 key pairs (the stand-in key has only RSA)");
            if (type != 1)
                throw new CspException(0x80070057, "E_INVALIDARG", "certificate type " + type + " (only 1, one signing certificate)");
            X509Name subject;
            try
            {
                subject = new X509Name(dn);
            }
            catch (Exception ex)
            {
                throw new CspException(0x80070057, "E_INVALIDARG", "DN \"" + dn + "\": " + ex.Message, ex);
            }

            using (ISession session = Token.OpenUserSession())
            {
                string container = CFCA_GetContainer();
                byte[] id = Encoding.UTF8.GetBytes(container);
                IObjectAttributeFactory a = Token.Factories.ObjectAttributeFactory;
                List<IObjectAttribute> publicTemplate = new List<IObjectAttribute>
                {
                    a.Create(CKA.CKA_TOKEN, true), a.Create(CKA.CKA_PRIVATE, false),
                    a.Create(CKA.CKA_ID, id), a.Create(CKA.CKA_LABEL, container),
                    a.Create(CKA.CKA_VERIFY, true), a.Create(CKA.CKA_ENCRYPT, true),
                    a.Create(CKA.CKA_MODULUS_BITS, (ulong)_keyLength),
                    a.Create(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 0x01, 0x00, 0x01 })
                };
                // Extractable, since CurrentUser\My (the CSP's stand-in) gets a copy at import.
                List<IObjectAttribute> privateTemplate = new List<IObjectAttribute>
                {
                    a.Create(CKA.CKA_TOKEN, true), a.Create(CKA.CKA_PRIVATE, true),
                    a.Create(CKA.CKA_ID, id), a.Create(CKA.CKA_LABEL, container),
                    a.Create(CKA.CKA_SIGN, true), a.Create(CKA.CKA_DECRYPT, true),
                    a.Create(CKA.CKA_SENSITIVE, false), a.Create(CKA.CKA_EXTRACTABLE, true)
                };
                IObjectHandle publicKey, privateKey;
                session.GenerateKeyPair(Token.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN),
                    publicTemplate, privateTemplate, out publicKey, out privateKey);
                try
                {
                    SubjectPublicKeyInfo publicKeyInfo = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(ReadPublicKey(session, publicKey));
                    CertificationRequestInfo info = new CertificationRequestInfo(subject, publicKeyInfo, new DerSet());
                    byte[] signature = session.Sign(Token.Factories.MechanismFactory.Create(signMechanism), privateKey, info.GetDerEncoded());
                    DerSequence request = new DerSequence(info, new AlgorithmIdentifier(signatureAlgorithm, DerNull.Instance), new DerBitString(signature));
                    _container = container;
                    return Convert.ToBase64String(request.GetDerEncoded());
                }
                catch
                {
                    session.DestroyObject(privateKey);
                    session.DestroyObject(publicKey);
                    throw;
                }
            }
        }

        private bool Import(int type, string cert, string container)
        {
            if (type != 1)
                throw new CspException(0x80070057, "E_INVALIDARG", "certificate type " + type + " (only 1, the signing certificate)");
            Org.BouncyCastle.X509.X509Certificate certificate;
            try
            {
                certificate = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(cert));
            }
            catch (Exception ex)
            {
                throw new CspException(0x8009310B, "CRYPT_E_ASN1_BADTAG", "the certificate is not base64 DER: " + ex.Message, ex);
            }
            if (certificate == null)
                throw new CspException(0x8009310B, "CRYPT_E_ASN1_BADTAG", "the certificate is empty");
            RsaKeyParameters certificateKey = certificate.GetPublicKey() as RsaKeyParameters;
            if (certificateKey == null)
                throw new CspException(0x80090008, "NTE_BAD_ALGID", "not an RSA certificate");
            string hashName = MonoHashName(certificate.CertificateStructure.SignatureAlgorithm.Algorithm.Id);
            if (hashName == null)
                throw new CspException(0x80090008, "NTE_BAD_ALGID", "certificate signature algorithm " + certificate.SigAlgName);

            RSAParameters? privateParameters;
            using (ISession session = Token.OpenUserSession())
            {
                byte[] id = Encoding.UTF8.GetBytes(container ?? string.Empty);
                List<IObjectHandle> publicKeys = Token.Find(session, CKO.CKO_PUBLIC_KEY, id);
                List<IObjectHandle> privateKeys = Token.Find(session, CKO.CKO_PRIVATE_KEY, id);
                if (publicKeys.Count == 0 || privateKeys.Count == 0)
                    throw new CspException(0x80090016, "NTE_BAD_KEYSET", "container \"" + container + "\" holds no key pair on the key");
                RsaKeyParameters containerKey = ReadPublicKey(session, publicKeys[0]);
                if (!containerKey.Modulus.Equals(certificateKey.Modulus) || !containerKey.Exponent.Equals(certificateKey.Exponent))
                    throw new CspException(0x80090015, "NTE_BAD_PUBLIC_KEY", "the certificate's public key is not the key pair of container \"" + container + "\"");
                privateParameters = ReadPrivateKey(session, privateKeys[0]);

                foreach (IObjectHandle old in Token.Find(session, CKO.CKO_CERTIFICATE, id))
                    session.DestroyObject(old);
                IObjectAttributeFactory a = Token.Factories.ObjectAttributeFactory;
                session.CreateObject(new List<IObjectAttribute>
                {
                    a.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE), a.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                    a.Create(CKA.CKA_TOKEN, true), a.Create(CKA.CKA_PRIVATE, false),
                    a.Create(CKA.CKA_ID, id), a.Create(CKA.CKA_LABEL, container),
                    a.Create(CKA.CKA_SUBJECT, certificate.SubjectDN.GetEncoded()),
                    a.Create(CKA.CKA_ISSUER, certificate.IssuerDN.GetEncoded()),
                    a.Create(CKA.CKA_SERIAL_NUMBER, new DerInteger(certificate.SerialNumber).GetEncoded()),
                    a.Create(CKA.CKA_VALUE, certificate.GetEncoded())
                });
            }

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(new X509Certificate2(certificate.GetEncoded()));
            }
            finally
            {
                store.Close();
            }
            if (privateParameters != null)
            {
                // Mono finds a stored certificate's private key in the key container named by the hex of
                // the certificate's hash (its signature's digest of the to-be-signed part), where
                // certmgr -importKey puts it.
                byte[] hash;
                using (HashAlgorithm digest = HashAlgorithm.Create(hashName))
                    hash = digest.ComputeHash(certificate.GetTbsCertificate());
                CspParameters keyContainer = new CspParameters { KeyContainerName = BitConverter.ToString(hash).Replace("-", "") };
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keyContainer))
                {
                    rsa.ImportParameters(privateParameters.Value);
                    rsa.PersistKeyInCsp = true;
                }
            }
            return true;
        }

        private static RsaKeyParameters ReadPublicKey(ISession session, IObjectHandle publicKey)
        {
            List<IObjectAttribute> values = session.GetAttributeValue(publicKey, new List<CKA> { CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT });
            return new RsaKeyParameters(false, new BigInteger(1, values[0].GetValueAsByteArray()), new BigInteger(1, values[1].GetValueAsByteArray()));
        }

        /// <summary>
        /// The private key's parts; null when the token does not give them out (a key not made here).
        /// </summary>
        private static RSAParameters? ReadPrivateKey(ISession session, IObjectHandle privateKey)
        {
            List<IObjectAttribute> v = session.GetAttributeValue(privateKey, new List<CKA>
            {
                CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT, CKA.CKA_PRIVATE_EXPONENT, CKA.CKA_PRIME_1,
                CKA.CKA_PRIME_2, CKA.CKA_EXPONENT_1, CKA.CKA_EXPONENT_2, CKA.CKA_COEFFICIENT
            });
            foreach (IObjectAttribute value in v)
                if (value.CannotBeRead)
                    return null;
            byte[] modulus = Unsigned(v[0].GetValueAsByteArray(), 0);
            int half = (modulus.Length + 1) / 2;
            return new RSAParameters
            {
                Modulus = modulus,
                Exponent = Unsigned(v[1].GetValueAsByteArray(), 0),
                D = Unsigned(v[2].GetValueAsByteArray(), modulus.Length),
                P = Unsigned(v[3].GetValueAsByteArray(), half),
                Q = Unsigned(v[4].GetValueAsByteArray(), half),
                DP = Unsigned(v[5].GetValueAsByteArray(), half),
                DQ = Unsigned(v[6].GetValueAsByteArray(), half),
                InverseQ = Unsigned(v[7].GetValueAsByteArray(), half)
            };
        }

        /// <summary>
        /// A big-endian number without leading zeros, left-padded with zeros to length when shorter.
        /// </summary>
        private static byte[] Unsigned(byte[] value, int length)
        {
            byte[] bytes = new BigInteger(1, value).ToByteArrayUnsigned();
            if (bytes.Length >= length)
                return bytes;
            byte[] padded = new byte[length];
            Buffer.BlockCopy(bytes, 0, padded, length - bytes.Length, bytes.Length);
            return padded;
        }

        /// <summary>
        /// The hash Mono takes of a certificate of this signature algorithm (RSA signatures only).
        /// </summary>
        private static string MonoHashName(string signatureOid)
        {
            switch (signatureOid)
            {
                case "1.2.840.113549.1.1.4": return "MD5";
                case "1.2.840.113549.1.1.5":
                case "1.3.14.3.2.29": return "SHA1";
                case "1.2.840.113549.1.1.11": return "SHA256";
                case "1.2.840.113549.1.1.12": return "SHA384";
                case "1.2.840.113549.1.1.13": return "SHA512";
                default: return null;
            }
        }
    }
}
