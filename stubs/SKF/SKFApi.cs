// Stand-in for the vendors' SKF (GM/T 0016) libraries SKF_.NET (CFSKFApi, LMSKFApi, USSKFApi), written from their
// callers: one device with one application and one container, whose SM2 key pair (one pair for signing and
// encryption), certificate and user PIN are the files sm2.key, sm2.cer and pin in $UTCEKACI_DIR/sm2/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace SKF_.NET
{
    public class CFSKFApi : SKFApi { }
    public class LMSKFApi : SKFApi { }
    public class USSKFApi : SKFApi { }

    /// <summary>
    /// The SKF calls of the three vendors' libraries, over the one stand-in device. All return SAR_OK or an error code.
    /// </summary>
    public abstract class SKFApi
    {
        public const uint SAR_OK = 0;
        public const uint USER_TYPE = 1;
        public const uint SGD_SM3 = 1;
        const uint SAR_INVALIDHANDLEERR = 0x0A000005, SAR_INVALIDPARAMERR = 0x0A000006,
            SAR_INDATALENERR = 0x0A000010, SAR_BUFFER_TOO_SMALL = 0x0A000020, SAR_DEVICE_REMOVED = 0x0A000023,
            SAR_PIN_INCORRECT = 0x0A000024, SAR_PIN_LOCKED = 0x0A000025, SAR_USER_NOT_LOGGED_IN = 0x0A00002D;
        const string DevName = "SM2Key", AppName = "SM2APP", ConName = "SM2Container";
        const uint hDevice = 1, hApp = 2, hCon = 3, MaxRetry = 10;

        public struct Struct_ECCPUBLICKEYBLOB { public uint BitLen; public byte[] XCoordinate; public byte[] YCoordinate; }
        public struct Struct_ECCSIGNATUREBLOB { public byte[] r; public byte[] s; }

        static readonly X9ECParameters Sm2 = GMNamedCurves.GetByName("sm2p256v1");
        static readonly Dictionary<uint, SM3Digest> hashes = new Dictionary<uint, SM3Digest>();
        static uint nextHash = 0x100, retry = MaxRetry;
        static bool loggedIn;
        static ECPrivateKeyParameters key;
        static byte[] cert;

        static string Dir => Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? "/tmp/security-standin", "sm2");

        /// <summary>
        /// bPresent is ignored here; in GM/T 0016 it chooses between listing only the devices now
        /// present (TRUE) and all supported devices (FALSE). This stub lists its one device in
        /// either case, as long as sm2.key exists.
        /// </summary>
        public static uint SKF_EnumDev(bool bPresent, StringBuilder szNameList, ref uint pulSize)
        {
            if (!File.Exists(Path.Combine(Dir, "sm2.key"))) return SAR_DEVICE_REMOVED;
            szNameList?.Append(DevName);
            pulSize = (uint)DevName.Length + 2;
            return SAR_OK;
        }

        public static uint SKF_ConnectDev(string szName, ref uint phDev)
        {
            if (szName != DevName || !File.Exists(Path.Combine(Dir, "sm2.key"))) return SAR_DEVICE_REMOVED;
            using (var reader = File.OpenText(Path.Combine(Dir, "sm2.key")))
                key = (ECPrivateKeyParameters)new PemReader(reader).ReadObject();
            cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Dir, "sm2.cer"))).GetEncoded();
            loggedIn = false;
            phDev = hDevice;
            return SAR_OK;
        }

        public static uint SKF_DisConnectDev(uint hDev)
        {
            if (hDev != hDevice) return SAR_INVALIDHANDLEERR;
            loggedIn = false;
            return SAR_OK;
        }

        public static uint SKF_CloseApplication(uint hApplication)
        {
            return hApplication != hApp ? SAR_INVALIDHANDLEERR : SAR_OK;
        }

        public static uint SKF_CloseContainer(uint hContainer)
        {
            return hContainer != hCon ? SAR_INVALIDHANDLEERR : SAR_OK;
        }

        public static uint SKF_EnumApplication(uint hDev, byte[] szAppName, ref uint pulSize)
        {
            return hDev != hDevice ? SAR_INVALIDHANDLEERR : Output(Encoding.UTF8.GetBytes(AppName + "\0\0"), szAppName, ref pulSize);
        }

        public static uint SKF_OpenApplication(uint hDev, string szAppName, ref uint phApplication)
        {
            if (hDev != hDevice) return SAR_INVALIDHANDLEERR;
            if (szAppName != AppName) return SAR_INVALIDPARAMERR;
            phApplication = hApp;
            return SAR_OK;
        }

        public static uint SKF_VerifyPIN(uint hApplication, uint ulPINType, StringBuilder szPIN, ref uint pulRetryCount)
        {
            if (hApplication != hApp) return SAR_INVALIDHANDLEERR;
            if (ulPINType != USER_TYPE) return SAR_INVALIDPARAMERR;
            if (retry == 0) { pulRetryCount = 0; return SAR_PIN_LOCKED; }
            if (szPIN?.ToString() != File.ReadAllText(Path.Combine(Dir, "pin")).Trim())
            {
                pulRetryCount = --retry;
                return retry == 0 ? SAR_PIN_LOCKED : SAR_PIN_INCORRECT;
            }
            pulRetryCount = retry = MaxRetry;
            loggedIn = true;
            return SAR_OK;
        }

        public static uint SKF_EnumContainer(uint hApplication, byte[] szContainerName, ref uint pulSize)
        {
            return hApplication != hApp ? SAR_INVALIDHANDLEERR : Output(Encoding.UTF8.GetBytes(ConName + "\0\0"), szContainerName, ref pulSize);
        }

        public static uint SKF_OpenContainer(uint hApplication, StringBuilder szContainerName, ref uint phContainer)
        {
            if (hApplication != hApp) return SAR_INVALIDHANDLEERR;
            if (szContainerName?.ToString() != ConName) return SAR_INVALIDPARAMERR;
            phContainer = hCon;
            return SAR_OK;
        }

        /// <summary>
        /// bSignFlag is ignored, so the container's single certificate is returned either way.
        /// Under GM/T 0016, TRUE exports the signing certificate and FALSE exports the encryption
        /// certificate.
        /// </summary>
        public static uint SKF_ExportCertificate(uint hContainer, bool bSignFlag, byte[] pbCert, ref uint pulCertLen)
        {
            return hContainer != hCon ? SAR_INVALIDHANDLEERR : Output(cert, pbCert, ref pulCertLen);
        }

        /// <summary>ECCPUBLICKEYBLOB: BitLen (4 bytes, little-endian), X and Y (64 bytes each, right-aligned).</summary>
        public static uint SKF_ExportPublicKey(uint hContainer, bool bSignFlag, byte[] pbBlob, ref uint pulBlobLen)
        {
            // bSignFlag is ignored here too, so the same public key comes back for either value.
            // Under GM/T 0016, TRUE exports the signing public key and FALSE exports the
            // encryption public key.
            if (hContainer != hCon) return SAR_INVALIDHANDLEERR;
            ECPoint q = Sm2.G.Multiply(key.D).Normalize();
            byte[] blob = new byte[132];
            BitConverter.GetBytes(256u).CopyTo(blob, 0);
            BigIntegers.AsUnsignedByteArray(64, q.AffineXCoord.ToBigInteger()).CopyTo(blob, 4);
            BigIntegers.AsUnsignedByteArray(64, q.AffineYCoord.ToBigInteger()).CopyTo(blob, 68);
            return Output(blob, pbBlob, ref pulBlobLen);
        }

        /// <summary>SM3; with a public key and an ID it first hashes in Z (GM/T 0009 preprocessing).</summary>
        public static uint SKF_DigestInit(uint hDev, uint ulAlgID, ref Struct_ECCPUBLICKEYBLOB pPubKey, byte[] pucID, uint ulIDLen, ref uint phHash)
        {
            if (hDev != hDevice) return SAR_INVALIDHANDLEERR;
            if (ulAlgID != SGD_SM3) return SAR_INVALIDPARAMERR;
            var digest = new SM3Digest();
            if (pucID != null && ulIDLen > 0)
            {
                ECPoint q = Sm2.Curve.CreatePoint(new BigInteger(1, pPubKey.XCoordinate), new BigInteger(1, pPubKey.YCoordinate));
                digest.Update((byte)(ulIDLen * 8 >> 8));
                digest.Update((byte)(ulIDLen * 8));
                digest.BlockUpdate(pucID, 0, (int)ulIDLen);
                foreach (ECFieldElement e in new[] { Sm2.Curve.A, Sm2.Curve.B, Sm2.G.AffineXCoord, Sm2.G.AffineYCoord, q.AffineXCoord, q.AffineYCoord })
                    digest.BlockUpdate(e.GetEncoded(), 0, 32);
                byte[] z = DigestUtilities.DoFinal(digest);
                digest.BlockUpdate(z, 0, z.Length);
            }
            hashes[phHash = nextHash++] = digest;
            return SAR_OK;
        }

        /// <summary>Plain SM3 (no public key).</summary>
        public static uint SKF_DigestInit(uint hDev, uint ulAlgID, byte[] pPubKey, byte[] pucID, uint ulIDLen, ref uint phHash)
        {
            var none = new Struct_ECCPUBLICKEYBLOB();
            return SKF_DigestInit(hDev, ulAlgID, ref none, null, 0, ref phHash);
        }

        public static uint SKF_DigestUpdate(uint hHash, byte[] pbData, uint ulDataLen)
        {
            if (!hashes.TryGetValue(hHash, out SM3Digest digest)) return SAR_INVALIDHANDLEERR;
            digest.BlockUpdate(pbData, 0, (int)ulDataLen);
            return SAR_OK;
        }

        public static uint SKF_DigestFinal(uint hHash, byte[] pHashData, ref uint pulHashLen)
        {
            if (!hashes.TryGetValue(hHash, out SM3Digest digest)) return SAR_INVALIDHANDLEERR;
            if (pHashData == null || pulHashLen < 32 || pHashData.Length < 32) return Output(new byte[32], pHashData, ref pulHashLen);
            hashes.Remove(hHash);
            return Output(DigestUtilities.DoFinal(digest), pHashData, ref pulHashLen);
        }

        public static uint SKF_Digest(uint hHash, byte[] pbData, uint ulDataLen, byte[] pbHashData, ref uint pulHashLen)
        {
            uint rv = SKF_DigestUpdate(hHash, pbData, ulDataLen);
            return rv != SAR_OK ? rv : SKF_DigestFinal(hHash, pbHashData, ref pulHashLen);
        }

        /// <summary>SM2 signature of a 32-byte digest: r and s right-aligned in 64 bytes each.</summary>
        public static uint SKF_ECCSignData(uint hContainer, byte[] pbData, uint ulDataLen, ref Struct_ECCSIGNATUREBLOB pSignature)
        {
            if (hContainer != hCon) return SAR_INVALIDHANDLEERR;
            if (!loggedIn) return SAR_USER_NOT_LOGGED_IN;
            if (pbData == null || ulDataLen != 32 || pbData.Length < 32) return SAR_INDATALENERR;
            BigInteger n = Sm2.N, d = key.D, e = new BigInteger(1, pbData, 0, 32), k, r, s;
            var random = new SecureRandom();
            do
            {
                k = BigIntegers.CreateRandomInRange(BigInteger.One, n.Subtract(BigInteger.One), random);
                r = e.Add(Sm2.G.Multiply(k).Normalize().AffineXCoord.ToBigInteger()).Mod(n);
                s = d.Add(BigInteger.One).ModInverse(n).Multiply(k.Subtract(r.Multiply(d))).Mod(n);
            } while (r.SignValue == 0 || r.Add(k).Equals(n) || s.SignValue == 0);
            pSignature.r = BigIntegers.AsUnsignedByteArray(64, r);
            pSignature.s = BigIntegers.AsUnsignedByteArray(64, s);
            return SAR_OK;
        }

        /// <summary>LM's call with a key choice: the container's one key pair signs either way.</summary>
        public static uint SKF_ECCSignDataEx(uint hContainer, bool bSignFlag, byte[] pbData, uint ulDataLen, ref Struct_ECCSIGNATUREBLOB pSignature)
        {
            return SKF_ECCSignData(hContainer, pbData, ulDataLen, ref pSignature);
        }

        /// <summary>Copies value out: with no buffer only its length; SAR_BUFFER_TOO_SMALL when it does not fit.</summary>
        static uint Output(byte[] value, byte[] buffer, ref uint length)
        {
            if (buffer != null && (length < value.Length || buffer.Length < value.Length)) { length = (uint)value.Length; return SAR_BUFFER_TOO_SMALL; }
            if (buffer != null) value.CopyTo(buffer, 0);
            length = (uint)value.Length;
            return SAR_OK;
        }
    }
}
