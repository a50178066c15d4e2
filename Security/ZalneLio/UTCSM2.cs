/*
 * Signs data with an SM2 key held on a hardware token, through three SKF driver bindings
 * (CFSKFApi, LMSKFApi and USSKFApi). Each route runs the same session steps: enumerate and connect
 * the device, open the first application, verify the PIN, open the first container, export its
 * signing certificate, hash the input on the device with the public key and a user ID, then sign
 * that digest. The CF and LM routes return r and s concatenated, or null after logging any
 * failure. The US route has a throwing core that returns the signature blob and the certificate,
 * wrapped by methods that return r||s bytes, a hex DER signature or a Base64 ASN.1 signed-data
 * structure. Handles, buffer sizes and the last return code live in instance fields that the
 * methods read and overwrite, so calls on one instance must not overlap.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Pridevio.Entities;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Utilities.Encoders;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.Pkcs;
namespace ZalneLio
{
    /// <summary>
    /// sm2的密
    /// </summary>
    public class UTCSM2
    {

        /// <summary>
        /// Receives the device name list. Each route replaces it with a builder sized from the
        /// length that the first enumeration call reports.
        /// </summary>
        StringBuilder szNameList = new StringBuilder(256);
        /// <summary>
        /// Return code of the most recent SKF call. Zero means success, and non-zero values are
        /// logged or thrown as eight hex digits. SignMsgBySM2KeyUS and GetHexSignMsgBySM2KeyUS read
        /// it after the US core returns.
        /// </summary>
        UInt32 Rtn;
        /// <summary>
        /// Device handle from SKF_ConnectDev. GetBtsSM3 and GetBtsSM3_LM throw while it is zero, so
        /// a route must connect before calling them.
        /// </summary>
        UInt32 phDev;
        /// <summary>
        /// In/out size for the enumeration calls. The call with a null buffer writes the needed
        /// length here, and the same field is then reused for both device and container lists.
        /// </summary>
        uint pulSize = 0x100;
        /// <summary>
        /// Buffer for the application name list. Only the text before its first NUL is used.
        /// </summary>
        byte[] szAppName = new byte[0x400];
        /// <summary>
        /// Capacity of szAppName, passed by ref so the driver can write back the length it used.
        /// The value persists from one call to the next.
        /// </summary>
        uint pulSizeApp = 0x400;
        /// <summary>
        /// Application handle. The PIN is verified against it and containers are enumerated under
        /// it.
        /// </summary>
        uint phApplication;
        /// <summary>
        /// Public key for the CF route's device digest. It is rebuilt from the exported blob only
        /// when that blob is at most 132 bytes; otherwise it keeps whatever it last held.
        /// </summary>
        SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB eccPublickeyCFCA;
        /// <summary>
        /// Filled by GetBtsSM3_LM from the exported signing key just before the LM digest is
        /// initialised.
        /// </summary>
        SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB eccPublickeyLM;
        /// <summary>
        /// Filled by GetBtsSM3 from the exported signing key just before the US digest is
        /// initialised.
        /// </summary>
        SKF_.NET.USSKFApi.Struct_ECCPUBLICKEYBLOB eccPublickeyUS;
        /// <summary>
        /// Capacity for the CF public-key export, passed by ref so the driver writes back the blob
        /// length. That returned length then decides whether GetEccPublicKeyCFCA runs.
        /// </summary>
        uint pulBlobLen = 2048;
        /// <summary>
        /// Container handle holding the signing key and certificate. In mode 1, GetBtsSM3 and
        /// GetBtsSM3_LM throw while it is zero.
        /// </summary>
        uint phContainer;




        /// <summary>
        /// Runs the whole CF session and returns r followed by s, or null. hashData is fed to the
        /// device digest as the message, so the device computes the digest over it with the key and
        /// the user ID. Every failure, including a thrown exception, is logged and becomes null.
        /// Because the early returns sit inside try, the finally block still closes whatever was
        /// opened.
        /// </summary>
        internal byte[] SignMsgBySM2KeyCF(byte[] hashData, string keyPin)
        {
            byte[] signResult = null;
            // Local copies of the handles. Each is set only after its open call succeeds, so the
            // finally block closes just what this call opened. The fields keep their values after
            // return.
            uint hDevCF = 0, hAppCF = 0, hConCF = 0;
            try
            {               
                // The first call passes a null buffer so the driver reports the list size in
                // pulSize. The builder below is sized from it before the second call fills it.
                Rtn = SKF_.NET.CFSKFApi.SKF_EnumDev(true, null, ref pulSize);
                /*---------------------枚举设备名------------------------*/


                if (Rtn != 0)
                {
                    // Codes are logged as eight hex digits; for example, 255 prints as 000000ff.
                    // The early return still runs the finally block.
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8"));
                    return null;
                }

                szNameList = new StringBuilder(Convert.ToInt32(pulSize));

                Rtn = SKF_.NET.CFSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8"));
                    return null;
                }


                /*---------------------连接设备------------------------*/


                Rtn = SKF_.NET.CFSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
                if (Rtn != 0)
                {
                    Globals.logger.Error("连接设备失败:" + Rtn.ToString("x8"));
                    return null;
                }
                hDevCF = phDev;

                /*---------------------获取应用------------------------*/


                Rtn = SKF_.NET.CFSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举应用失败:" + Rtn.ToString("x8"));
                    return null;
                }
                // Decodes the list as UTF-8 and keeps the text before the first NUL, so only the
                // first application is opened. For example, "A\0B\0\0" gives "A"; a buffer with no
                // NUL yields the whole string.
                string appName = Regex.Split(Encoding.UTF8.GetString(szAppName), "\0", RegexOptions.IgnoreCase)[0].ToString();

                Rtn = SKF_.NET.CFSKFApi.SKF_OpenApplication(phDev, appName, ref phApplication);
                if (Rtn != 0)
                {
                    Globals.logger.Error("打开应用失败:" + Rtn.ToString("x8"));
                    return null;
                }
                hAppCF = phApplication;
                // The PIN is verified with type 1 before any container is opened. A failure
                // returns null, and the finally block closes the application and the device.
                StringBuilder pin = new StringBuilder(keyPin);
                UInt32 pulRetryCount = 0xa;
                /*---------------------用户巨登录------------------------*/

                Rtn = SKF_.NET.CFSKFApi.SKF_VerifyPIN(phApplication, 1, pin, ref pulRetryCount);
                if (Rtn != 0)
                {
                    Globals.logger.Error("登录Upin失败:" + Rtn.ToString("x8"));
                    return null;
                }

                /*---------------------得到容器名称------------------------*/

                byte[] szContainerList = new byte[0x400];
                // Reuses pulSize, now for the container list. The null-buffer call sets the needed
                // size, and the 0x400 buffer above is replaced by one of exactly that size.
                Rtn = SKF_.NET.CFSKFApi.SKF_EnumContainer(phApplication, null, ref pulSize);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8"));
                    return null;
                }

                szContainerList = new byte[Convert.ToInt32(pulSize)];

                Rtn = SKF_.NET.CFSKFApi.SKF_EnumContainer(phApplication, szContainerList, ref pulSize);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8"));
                }

                // Same first-name rule as for applications: only the first NUL-terminated
                // container name is opened.
                string container = Regex.Split(Encoding.UTF8.GetString(szContainerList), "\0", RegexOptions.IgnoreCase)[0].ToString();
                StringBuilder controBuilder = new StringBuilder();
                controBuilder.Append(container);                


                Rtn = SKF_.NET.CFSKFApi.SKF_OpenContainer(phApplication, controBuilder, ref phContainer);
                if (Rtn != 0)
                {
                    Globals.logger.Error("打开容器失败:" + Rtn.ToString("x8"));
                    return null;
                }
                hConCF = phContainer;

                /*---------------------导出数字证------------------------*/
                bool bSignFlag = true;
                // Exports the signing certificate (bSignFlag true) into a 4096-byte buffer.
                // pulCert comes back as the real length, and the copy below trims the buffer to
                // it.
                byte[] pbCert = new byte[0x1000];
                uint pulCert = 0x1000;
                Rtn = SKF_.NET.CFSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, pbCert, ref pulCert);
                if (Rtn != 0)
                {
                    Globals.logger.Error("导出证书:" + Rtn.ToString("x8"));
                    return null;
                }
                byte[] cerbts = new byte[pulCert];
                Array.Copy(pbCert, 0, cerbts, 0, pulCert);
                string base64str = Convert.ToBase64String(cerbts);
                // Parsing the trimmed bytes as X.509 throws on a malformed certificate, and the
                // catch turns that into a logged null. The parsed object is only written to the
                // console.
                var xdata = new X509Certificate2(cerbts);

                Console.WriteLine(xdata);
                #region 导出公钥

                bSignFlag = true;

                byte[] pbPubKeyBLOB = new byte[2048];
                Rtn = SKF_.NET.CFSKFApi.SKF_ExportPublicKey(phContainer, bSignFlag, pbPubKeyBLOB, ref pulBlobLen);

                if (Rtn != 0)
                {
                    Globals.logger.Error("导出公钥:" + Rtn.ToString("x8"));
                    return null;
                }

                // Only blobs up to 132 bytes are converted. GetEccPublicKeyCFCA accepts lengths
                // 64, 128 and 132 and throws on any other, which the catch turns into null. For
                // 132 bytes, BitLen comes from the first four bytes, then X and Y from the next 64
                // bytes each.
                if (pulBlobLen <= 132)
                {
                    byte[] PublicBLOB = new byte[pulBlobLen];
                    Array.Copy(pbPubKeyBLOB, 0, PublicBLOB, 0, pulBlobLen);
                    eccPublickeyCFCA = GetEccPublicKeyCFCA(PublicBLOB);
                }

                #endregion

                // User ID given to the digest, encoded with the platform default encoding. For
                // these ASCII digits that gives the same 16 bytes as the UTF-8 encoding in
                // GetBtsSM3 and GetBtsSM3_LM.
                byte[] szUserID = Encoding.Default.GetBytes("1234567812345678");

                #region 构造符合要求的hash

                UInt32 phHash = 0x100;
                // Initialising with the public key and a user ID makes the device hash the data
                // for SM2 signing. A verifier must use the same key and the same ID bytes, here the
                // standard 16-byte default ID that the LM and US routes use too.
                Rtn = SKF_.NET.CFSKFApi.SKF_DigestInit(phDev, 1, ref eccPublickeyCFCA, szUserID, Convert.ToUInt32(szUserID.Length), ref phHash);
                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_DigestInit:" + Rtn.ToString("x8"));
                    return null;
                }

                #endregion

                SKF_.NET.CFSKFApi.Struct_ECCSIGNATUREBLOB signData = new SKF_.NET.CFSKFApi.Struct_ECCSIGNATUREBLOB();
                // hashData is passed whole to SKF_DigestUpdate, so an input of any length is
                // hashed on the device before signing.
                byte[] pbData = hashData;
                uint ulDataLen = Convert.ToUInt32(pbData.Length);
                Rtn = SKF_.NET.CFSKFApi.SKF_DigestUpdate(phHash, pbData, Convert.ToUInt32(pbData.Length));
                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_DigestUpdate:" + Rtn.ToString("x8"));
                    return null;
                }

                // The digest goes to a buffer of its own, so the caller's array stays as given and a
                // message shorter than the digest still fits. ulDataLen is passed by ref, so it
                // carries the digest length into SKF_ECCSignData.
                pbData = new byte[32];
                ulDataLen = 32;
                Rtn = SKF_.NET.CFSKFApi.SKF_DigestFinal(phHash, pbData, ref ulDataLen);
                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_DigestFinal:" + Rtn.ToString("x8"));
                    return null;
                }


                // Signs the digest with the container's signing key. The r and s values arrive in
                // signData.
                Rtn = SKF_.NET.CFSKFApi.SKF_ECCSignData(phContainer, pbData, ulDataLen, ref signData);
                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_ECCSignData:" + Rtn.ToString("x8"));
                    return null;
                }
                
                byte[] r = signData.r;
                byte[] s = signData.s;

                // The output is r followed by s, with no separator or length prefix, so its length
                // is r.Length + s.Length. With 64-byte fields it is 128 bytes, and s starts at
                // offset 64.
                byte[] signresult = new byte[r.Length + s.Length];

                System.Buffer.BlockCopy(r, 0, signresult, 0, r.Length);
                System.Buffer.BlockCopy(s, 0, signresult, r.Length, s.Length);
                signResult = signresult;

            }
            catch (Exception ex)
            {
                // Exceptions from the bindings, the certificate parser or the key conversion end
                // here and yield null.
                Globals.logger.Error(ex);
                signResult = null;
            }
            finally
            {
                // Handles are closed in reverse order of opening, and a zero local skips any
                // handle that was never opened.
                if (hConCF != 0) SKF_.NET.CFSKFApi.SKF_CloseContainer(hConCF);
                if (hAppCF != 0) SKF_.NET.CFSKFApi.SKF_CloseApplication(hAppCF);
                if (hDevCF != 0) SKF_.NET.CFSKFApi.SKF_DisConnectDev(hDevCF);
            }

            return signResult;

        }


        /// <summary>
        /// Runs the LM session and returns r followed by s, or null after logging. Unlike the CF
        /// route it builds no digest inline: it calls GetBtsSM3_LM, which reads the phDev and
        /// phContainer fields this method has just set, and it signs with SKF_ECCSignDataEx. Any
        /// exception, including one thrown by GetBtsSM3_LM, is logged and gives null.
        /// </summary>
        internal byte[] SignMsgBySM2KeyLM(byte[] hashData, string keyPin)
        {
            byte[] signResult = null;
            try
            {
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumDev(true, null, ref pulSize);
                /*---------------------枚举设备名------------------------*/


                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8"));
                    return null;
                }

                szNameList = new StringBuilder(Convert.ToInt32(pulSize));

                Rtn = SKF_.NET.LMSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8"));
                    return null;
                }


                /*---------------------连接设备------------------------*/


                Rtn = SKF_.NET.LMSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
                if (Rtn != 0)
                {
                    Globals.logger.Error("连接设备失败:" + Rtn.ToString("x8"));
                    return null;
                }

                /*---------------------获取应用------------------------*/


                Rtn = SKF_.NET.LMSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举应用失败:" + Rtn.ToString("x8"));
                    return null;
                }
                string appName = Regex.Split(Encoding.UTF8.GetString(szAppName), "\0", RegexOptions.IgnoreCase)[0].ToString();

                Rtn = SKF_.NET.LMSKFApi.SKF_OpenApplication(phDev, appName, ref phApplication);
                if (Rtn != 0)
                {
                    Globals.logger.Error("打开应用失败:" + Rtn.ToString("x8"));
                    return null;
                }
                StringBuilder pin = new StringBuilder(keyPin);
                UInt32 pulRetryCount = 0xa;
                /*---------------------用户巨登录------------------------*/

                Rtn = SKF_.NET.LMSKFApi.SKF_VerifyPIN(phApplication, 1, pin, ref pulRetryCount);
                if (Rtn != 0)
                {
                    Globals.logger.Error("登录Upin失败:" + Rtn.ToString("x8"));
                    return null;
                }

                /*---------------------得到容器名称------------------------*/

                byte[] szContainerList = new byte[0x400];
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumContainer(phApplication, null, ref pulSize);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8"));
                    return null;
                }

                szContainerList = new byte[Convert.ToInt32(pulSize)];

                Rtn = SKF_.NET.LMSKFApi.SKF_EnumContainer(phApplication, szContainerList, ref pulSize);
                if (Rtn != 0)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8"));
                }

                string container = Regex.Split(Encoding.UTF8.GetString(szContainerList), "\0", RegexOptions.IgnoreCase)[0].ToString();
                StringBuilder controBuilder = new StringBuilder();
                controBuilder.Append(container);


                Rtn = SKF_.NET.LMSKFApi.SKF_OpenContainer(phApplication, controBuilder, ref phContainer);
                if (Rtn != 0)
                {
                    Globals.logger.Error("打开容器失败:" + Rtn.ToString("x8"));
                    return null;
                }

                /*---------------------导出数字证------------------------*/
                bool bSignFlag = true;
                byte[] pbCert = new byte[0x1000];
                uint pulCert = 0x1000;
                Rtn = SKF_.NET.LMSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, pbCert, ref pulCert);
                if (Rtn != 0)
                {
                    Globals.logger.Error("导出证书:" + Rtn.ToString("x8"));
                    return null;
                }
                byte[] cerbts = new byte[pulCert];
                Array.Copy(pbCert, 0, cerbts, 0, pulCert);
                string base64str = Convert.ToBase64String(cerbts);
                // As in the CF route, the certificate is only parsed and printed. A parse failure
                // lands in the catch and returns null.
                var xdata = new X509Certificate2(cerbts);

                Console.WriteLine(xdata);

                #region 构造符合要求的hash

                // pulHashLen goes in as 64 and is passed by ref to the device digest. It comes
                // back as the digest length, which is then given to the signing call.
                uint pulHashLen = 64;
                // Mode 1 makes GetBtsSM3_LM export the signing public key and initialise the
                // digest with it and the user ID before hashing hashData. The helper throws on any
                // failure.
                var hashData2 = GetBtsSM3_LM(hashData, ref pulHashLen, 1);

                #endregion
                SKF_.NET.LMSKFApi.Struct_ECCSIGNATUREBLOB signData = new SKF_.NET.LMSKFApi.Struct_ECCSIGNATUREBLOB();

                // bSignFlag is still true from the certificate export, so SKF_ECCSignDataEx uses
                // the signing key pair.
                Rtn = SKF_.NET.LMSKFApi.SKF_ECCSignDataEx(phContainer, bSignFlag, hashData2, pulHashLen, ref signData);
                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                    return null;
                }
                byte[] r = signData.r;
                byte[] s = signData.s;

                // Same r-then-s layout as the CF route: r.Length + s.Length bytes, with s right
                // after r.
                byte[] signresult = new byte[r.Length + s.Length];

                System.Buffer.BlockCopy(r, 0, signresult, 0, r.Length);
                System.Buffer.BlockCopy(s, 0, signresult, r.Length, s.Length);
                signResult = signresult;

            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                signResult = null;
            }
            finally
            {
                // The session this call opened is closed, as the CF route does.
                if (phContainer != 0) SKF_.NET.LMSKFApi.SKF_CloseContainer(phContainer);
                if (phApplication != 0) SKF_.NET.LMSKFApi.SKF_CloseApplication(phApplication);
                if (phDev != 0) SKF_.NET.LMSKFApi.SKF_DisConnectDev(phDev);
                // Zeroing the fields makes GetBtsSM3_LM throw and the next finally block skip
                // closing until a new session sets them again.
                phContainer = phApplication = phDev = 0;
            }

            return signResult;

        }

        /// <summary>
        /// Hashes data on the connected LM device and returns the 32-byte result buffer, with
        /// pulHashLen updated by the driver. It needs a session the caller has already opened:
        /// phDev must be set, and in mode 1 phContainer too. Mode 1 prepares the digest with the
        /// container's signing public key and the user ID; any other value starts a plain digest
        /// with no key or ID. Failures throw an exception whose message starts with the return
        /// code.
        /// </summary>
        internal byte[] GetBtsSM3_LM(byte[] data, ref uint pulHashLen, uint DigestSm2Pretreatment = 0)
        {
            if (phDev == 0)
            {
                throw new Exception("没连接到设备");
            }

            byte[] szUserID = Encoding.UTF8.GetBytes("1234567812345678");
            uint phHash = 0;
            byte[] result = new byte[0x20];
            if (DigestSm2Pretreatment == 1)
            {

                if (phContainer == 0)
                {
                    throw new Exception("打开容器失败");
                }

                // The export writes the real blob length back into pulBlobLen1, and the blob is
                // trimmed to it.
                byte[] pbPubKeyBLOB = new byte[1024];
                uint pulBlobLen1 = Convert.ToUInt32(pbPubKeyBLOB.Length);
                Rtn = SKF_.NET.LMSKFApi.SKF_ExportPublicKey(phContainer, true, pbPubKeyBLOB, ref pulBlobLen1);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "导出公钥失败");
                }
                byte[] PublicBLOB = new byte[pulBlobLen1];
                Array.Copy(pbPubKeyBLOB, 0, PublicBLOB, 0, pulBlobLen1);
                var gydyt = Hex.ToHexString(PublicBLOB);
                // BitLen is fixed at 256 rather than read from the blob's header.
                eccPublickeyLM.BitLen = 256;
                // X is taken from bytes 4..67 and Y from bytes 68..131, which is the 132-byte
                // layout with a 4-byte header. An exported blob shorter than 132 bytes makes
                // Array.Copy throw an ArgumentException.
                byte[] x = new byte[64];
                Array.Copy(PublicBLOB, 4, x, 0, 64);
                byte[] y = new byte[64];
                Array.Copy(PublicBLOB, 68, y, 0, 64);
                eccPublickeyLM.XCoordinate = x;
                eccPublickeyLM.YCoordinate = y;
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestInit(phDev, 1, ref eccPublickeyLM, szUserID, Convert.ToUInt32(szUserID.Length), ref phHash);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "初始化失败");
                }
            }
            else
            {
                // The (byte[])null cast picks the binding overload without the key structure. No
                // key or ID is passed, so the device computes a plain digest of data.
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestInit(phDev, 1, (byte[])null, null, 0, ref phHash);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "初始化失败");
                }
            }

            // Inputs over 1024 bytes go through Update, then Final. Inputs up to 1024 bytes use
            // the one-shot SKF_Digest; for example, 1024 bytes take the single call and 1025 the
            // two-step path. Both write into the same 32-byte result, and a null data throws a
            // NullReferenceException here.
            if (data.Length > 1024)
            {
                uint ulDataLen = Convert.ToUInt32(data.Length);
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestUpdate(phHash, data, ulDataLen);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "更新摘要失败");
                }

                Rtn = SKF_.NET.LMSKFApi.SKF_DigestFinal(phHash, result, ref pulHashLen);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "最终摘要失败");
                }
                return result;
            }
            else if (data.Length <= 1024)
            {
                uint ulDataLen = Convert.ToUInt32(data.Length);
                Rtn = SKF_.NET.LMSKFApi.SKF_Digest(phHash, data, ulDataLen, result, ref pulHashLen);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "短数据摘要失败");
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Same hashing steps as GetBtsSM3_LM, driven through USSKFApi and filling eccPublickeyUS.
        /// It relies on the phDev and phContainer handles opened by GetBLOBSignMsgBySM2KeyUS. The
        /// 1024-byte split, the fixed BitLen of 256, the offsets 4 and 68, and throwing on any
        /// non-zero return code all match the LM helper.
        /// </summary>
        internal byte[] GetBtsSM3(byte[] data, ref uint pulHashLen, uint DigestSm2Pretreatment = 0)
        {
            if (phDev == 0)
            {
                throw new Exception("没连接到设备");
            }

            byte[] szUserID = Encoding.UTF8.GetBytes("1234567812345678");
            uint phHash = 0;
            byte[] result = new byte[0x20];
            if (DigestSm2Pretreatment == 1)
            {

                if (phContainer == 0)
                {
                    throw new Exception("打开容器失败");
                }

                byte[] pbPubKeyBLOB = new byte[1024];
                uint pulBlobLen1 = Convert.ToUInt32(pbPubKeyBLOB.Length);
                Rtn = SKF_.NET.USSKFApi.SKF_ExportPublicKey(phContainer, true, pbPubKeyBLOB, ref pulBlobLen1);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "导出公钥失败");
                }
                byte[] PublicBLOB = new byte[pulBlobLen1];
                Array.Copy(pbPubKeyBLOB, 0, PublicBLOB, 0, pulBlobLen1);
                var gydyt = Hex.ToHexString(PublicBLOB);
                eccPublickeyUS.BitLen = 256;
                byte[] x = new byte[64];
                Array.Copy(PublicBLOB, 4, x, 0, 64);
                byte[] y = new byte[64];
                Array.Copy(PublicBLOB, 68, y, 0, 64);
                eccPublickeyUS.XCoordinate = x;
                eccPublickeyUS.YCoordinate = y;
                Rtn = SKF_.NET.USSKFApi.SKF_DigestInit(phDev, 1, ref eccPublickeyUS, szUserID, Convert.ToUInt32(szUserID.Length), ref phHash);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "初始化失败");
                }
            }
            else
            {
                Rtn = SKF_.NET.USSKFApi.SKF_DigestInit(phDev, 1, (byte[])null, null, 0, ref phHash);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "初始化失败");
                }
            }

            if (data.Length > 1024)
            {
                uint ulDataLen = Convert.ToUInt32(data.Length);
                Rtn = SKF_.NET.USSKFApi.SKF_DigestUpdate(phHash, data, ulDataLen);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "更新摘要失败");
                }

                Rtn = SKF_.NET.USSKFApi.SKF_DigestFinal(phHash, result, ref pulHashLen);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "最终摘要失败");
                }
                return result;
            }
            else if (data.Length <= 1024)
            {
                uint ulDataLen = Convert.ToUInt32(data.Length);
                Rtn = SKF_.NET.USSKFApi.SKF_Digest(phHash, data, ulDataLen, result, ref pulHashLen);
                if (Rtn != 0)
                {
                    throw new Exception(Rtn + "短数据摘要失败");
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Signs through the US core and wraps the signature, the certificate and fixed algorithm
        /// identifiers in a DER structure laid out like a CMS SignedData ContentInfo, returned as
        /// Base64. The outer SEQUENCE holds the content-type OID and an explicit [0] SEQUENCE. That
        /// SEQUENCE holds version 1, a SET with one digest AlgorithmIdentifier, the encapsulated
        /// content type with no content, the certificate under [0], and a SET with one SignerInfo.
        /// Exceptions from the core are not caught here.
        /// </summary>
        internal string GetBase64SignMsgBySM2KeyUS(byte[] hashData, string keyPin)
        {
            var signResult = new SKF_.NET.USSKFApi.Struct_ECCSIGNATUREBLOB();
            #region 医院要求格式化 数字证书

            signResult = GetBLOBSignMsgBySM2KeyUS(hashData, keyPin,out byte[] certbts);

            string OIDC = "1.2.156.10197.6.1.4.2.2";//oid
           
            string oIDCa = "1.2.156.10197.1.401";
            string oIDca = "1.2.156.10197.6.1.4.2.1";//encapContentInfo =1.2.156.10197.6.1.4.2.1
            string oIDcb = "1.2.156.10197.1.301.1";
            // v becomes the outer SEQUENCE and a the inner signed-data SEQUENCE. Both are
            // completed further down, once the signature bytes exist.
            Org.BouncyCastle.Asn1.Asn1EncodableVector v = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            v.Add(new Asn1Encodable[] { new DerObjectIdentifier(OIDC) });
            Org.BouncyCastle.Asn1.Asn1EncodableVector a = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            a.Add(new Asn1Encodable[] { new DerInteger(1) });

            Org.BouncyCastle.Asn1.Asn1EncodableVector c = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            Org.BouncyCastle.Asn1.Asn1EncodableVector d = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            // c is an AlgorithmIdentifier made of an OID plus NULL parameters. The SET holding it
            // forms the digest-algorithm list.
            c.Add(new Asn1Encodable[] { new DerObjectIdentifier(oIDCa) });
            c.Add(new Asn1Encodable[] { DerNull.Instance });
            a.Add(new Asn1Encodable[] { new DerSet((Asn1Encodable)new DerSequence(c)) });
            // d carries only the content-type OID, so the structure names a content type but
            // carries no content.
            d.Add(new Asn1Encodable[] { new DerObjectIdentifier(oIDca) });
            a.Add(new Asn1Encodable[] { new DerSequence(d) });

            // The certificate is re-parsed by BouncyCastle and embedded as its ASN.1 object under
            // context tag 0.
            var cervalue = Asn1Object.FromByteArray(certbts);
            a.Add(new Asn1Encodable[] { new DerTaggedObject(0, cervalue) });

            // m is the SignerInfo, built in this order: version 1, the certificate's issuer and
            // serial, the digest algorithm, the signature algorithm, then the signature as an
            // OCTET STRING.
            Org.BouncyCastle.Asn1.Asn1EncodableVector m = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            m.Add(new Asn1Encodable[] { new DerInteger(1) });

            Org.BouncyCastle.Asn1.Asn1EncodableVector m1 = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            // Element 0 of the certificate SEQUENCE is the TBSCertificate. With its explicit
            // version at index 0, index 1 is the serial number and index 3 the issuer Name. The
            // pair is added issuer first, then serial.
            Asn1Sequence asn1Sequence2 = Asn1Sequence.GetInstance(Asn1Sequence.GetInstance(cervalue )[0]);
            Asn1Sequence asn1Sequence123 = Asn1Sequence.GetInstance(asn1Sequence2[3]);
            DerInteger asn1Sequence4 = DerInteger.GetInstance(asn1Sequence2[1]);
            m1.Add(new Asn1Encodable[] { asn1Sequence123 });
            m1.Add(new Asn1Encodable[] { asn1Sequence4 });
            m.Add(new Asn1Encodable[] { new DerSequence(m1) });



            Org.BouncyCastle.Asn1.Asn1EncodableVector m2 = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            m2.Add(new Asn1Encodable[] { new DerObjectIdentifier(oIDCa) });
            m2.Add(new Asn1Encodable[] { DerNull.Instance });
            m.Add(new Asn1Encodable[] { new DerSequence(m2) });

            Org.BouncyCastle.Asn1.Asn1EncodableVector m3 = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });
            m3.Add(new Asn1Encodable[] { new DerObjectIdentifier(oIDcb) });
            m3.Add(new Asn1Encodable[] { DerNull.Instance });
            m.Add(new Asn1Encodable[] { new DerSequence(m3) });

            Org.BouncyCastle.Asn1.Asn1EncodableVector v1 = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });

            // BouncyCastle's BigInteger(byte[]) reads the bytes as a signed big-endian value. r
            // and s are then DER-encoded as SEQUENCE { r, s }.
            BigInteger rr = new BigInteger(signResult.r);
            BigInteger ss = new BigInteger(signResult.s);

            v1.Add(new Asn1Encodable[] { new DerInteger(rr) });
            v1.Add(new Asn1Encodable[] { new DerInteger(ss) });
            byte[] sNResult = null;

            System.IO.MemoryStream ms = null;
            Asn1OutputStream a1 = null;
            try
            {
                // ToArray reads the DER bytes right after WriteObject, inside the using blocks
                // that dispose both streams.
                using (ms = new System.IO.MemoryStream())
                using (a1 = Asn1OutputStream.Create(ms))
                {
                     a1.WriteObject(new DerSequence(v1));
                    if (ms!=null)
                    {
                        sNResult = ms.ToArray();
                    }                
                }
            }
            catch
            {
                try { a1.Close(); } catch { }
                try { ms.Close(); } catch { }
            }

            // The encoded signature becomes the SignerInfo's OCTET STRING, the SignerInfo goes
            // into a SET, and the inner SEQUENCE is placed under explicit tag 0 of the outer one.
            m.Add(new Asn1Encodable[] { new DerOctetString(sNResult) });
            a.Add(new Asn1Encodable[] { new DerSet((Asn1Encodable)new DerSequence(m)) });
            v.Add(new Asn1Encodable[] { new DerTaggedObject(0, new DerSequence(a))});        
            
            byte[] bss = null;
            System.IO.MemoryStream ms2 = null;
            Asn1OutputStream a2 = null;
            try
            {
                using (ms2 = new System.IO.MemoryStream())
                using (a2 = Asn1OutputStream.Create(ms2))
                {
                    a2.WriteObject(new DerSequence(v));
                    if (ms2 != null)
                    {
                        bss = ms2.ToArray();
                    }
                }
            }
            catch
            {
                try { a2.Close(); } catch { }
                try { ms2.Close(); } catch { }
            }
            
            string b64str =  Convert.ToBase64String(bss);
            #endregion



            return b64str;
        }

        /// <summary>
        /// Signs through the US core and returns the signature as a hex string of DER SEQUENCE {
        /// INTEGER r, INTEGER s }, with cerbts receiving the exported certificate. Any exception is
        /// logged and gives null. Because the core assigns the out parameter before signing, cerbts
        /// can still hold the certificate when the result is null.
        /// </summary>
        internal string GetHexSignMsgBySM2KeyUS(byte[] hashData, string keyPin,out byte[] cerbts)
        {
            var signResult = new SKF_.NET.USSKFApi.Struct_ECCSIGNATUREBLOB();
            cerbts = null;
            try
            {
                signResult = GetBLOBSignMsgBySM2KeyUS(hashData, keyPin,out cerbts);
                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                    return null;
                }

                byte[] r1 = signResult.r;
                byte[] s1 = signResult.s;

                //转十进制
                var r = new BigInteger(r1);
                // Abs makes both integers non-negative before DER encoding.
                r = r.Abs();
                var s = new BigInteger(s1);
                s = s.Abs();
                Org.BouncyCastle.Asn1.Asn1EncodableVector m1 = new Org.BouncyCastle.Asn1.Asn1EncodableVector(new Asn1Encodable[] { });

                // DER adds a leading zero byte when an integer's top bit is set. With 32-byte r
                // and s both at least 2^255, each INTEGER takes 2 + 33 bytes and the SEQUENCE
                // content is 70 bytes, so the hex starts with 3046022100.
                m1.Add(new Asn1Encodable[] { new DerInteger(r) });
                m1.Add(new Asn1Encodable[] { new DerInteger(s) });
                byte[] sNResult = null;

                System.IO.MemoryStream ms = null;
                Asn1OutputStream a1 = null;
                try
                {
                    using (ms = new System.IO.MemoryStream())
                    using (a1 = Asn1OutputStream.Create(ms))            
                    {
                        a1.WriteObject(new DerSequence(m1));
                        if (ms != null)
                        {
                            sNResult = ms.ToArray();
                        }
                    }
                }
                catch
                {
                    try { a1.Close(); } catch { }
                    try { ms.Close(); } catch { }
                }
                // Hex.ToHexString writes lowercase hex, two characters per DER byte.
                return Hex.ToHexString(sNResult);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Opens a US session, verifies the PIN, exports the signing certificate into certbts,
        /// hashes hashData on the device through GetBtsSM3 in mode 1, and returns the raw signature
        /// blob. Every non-zero return code is thrown as an exception carrying the hex code, and
        /// nothing is logged here. No handle is closed: phDev, phApplication and phContainer keep
        /// the opened session after return.
        /// </summary>
        internal SKF_.NET.USSKFApi.Struct_ECCSIGNATUREBLOB GetBLOBSignMsgBySM2KeyUS(byte[] hashData, string keyPin, out byte[] certbts)
        {
            var signResult = new SKF_.NET.USSKFApi.Struct_ECCSIGNATUREBLOB();
            certbts = null;
            Rtn = SKF_.NET.USSKFApi.SKF_EnumDev(true, null, ref pulSize);
            /*---------------------枚举设备名------------------------*/


            if (Rtn != 0)
            {
                throw new Exception("枚举设备失败:" + Rtn.ToString("x8"));
            }

            szNameList = new StringBuilder(Convert.ToInt32(pulSize));

            Rtn = SKF_.NET.USSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);
            if (Rtn != 0)
            {
                throw new Exception("枚举设备失败:" + Rtn.ToString("x8"));
            }


            /*---------------------连接设备------------------------*/


            Rtn = SKF_.NET.USSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
            if (Rtn != 0)
            {
                throw new Exception("连接设备失败:" + Rtn.ToString("x8"));
            }

            /*---------------------获取应用------------------------*/


            Rtn = SKF_.NET.USSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
            if (Rtn != 0)
            {
                throw new Exception("枚举应用失败:" + Rtn.ToString("x8"));
            }
            string appName = Regex.Split(Encoding.UTF8.GetString(szAppName), "\0", RegexOptions.IgnoreCase)[0].ToString();

            Rtn = SKF_.NET.USSKFApi.SKF_OpenApplication(phDev, appName, ref phApplication);
            if (Rtn != 0)
            {
                throw new Exception("打开应用失败:" + Rtn.ToString("x8"));
            }
            StringBuilder pin = new StringBuilder(keyPin);
            UInt32 pulRetryCount = 0xa;
            /*---------------------用户巨登录------------------------*/

            Rtn = SKF_.NET.USSKFApi.SKF_VerifyPIN(phApplication, 1, pin, ref pulRetryCount);
            if (Rtn != 0)
            {
                throw new Exception("登录Upin失败:" + Rtn.ToString("x8"));
            }

            /*---------------------得到容器名称------------------------*/

            byte[] szContainerList = new byte[0x400];
            Rtn = SKF_.NET.USSKFApi.SKF_EnumContainer(phApplication, null, ref pulSize);
            if (Rtn != 0)
            {
                throw new Exception("枚举容器失败:" + Rtn.ToString("x8"));
            }

            szContainerList = new byte[Convert.ToInt32(pulSize)];

            Rtn = SKF_.NET.USSKFApi.SKF_EnumContainer(phApplication, szContainerList, ref pulSize);
            if (Rtn != 0)
            {
                throw new Exception("枚举容器失败:" + Rtn.ToString("x8"));
            }

            string container = Regex.Split(Encoding.UTF8.GetString(szContainerList), "\0", RegexOptions.IgnoreCase)[0].ToString();
            StringBuilder controBuilder = new StringBuilder();
            controBuilder.Append(container);


            Rtn = SKF_.NET.USSKFApi.SKF_OpenContainer(phApplication, controBuilder, ref phContainer);
            if (Rtn != 0)
            {
                throw new Exception("打开容器失败:" + Rtn.ToString("x8"));
            }

            /*---------------------导出数字证------------------------*/
            bool bSignFlag = true;
            byte[] pbCert = new byte[0x1000];
            uint pulCert = 0x1000;
            Rtn = SKF_.NET.USSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, pbCert, ref pulCert);
            if (Rtn != 0)
            {
                throw new Exception("导出证书:" + Rtn.ToString("x8"));
            }
            byte[] cerbts = new byte[pulCert];

            Array.Copy(pbCert, 0, cerbts, 0, pulCert);
            // certbts is assigned as soon as the certificate is trimmed, so the caller's variable
            // holds it even if hashing or signing throws later.
            certbts = cerbts;

            string base64str = Convert.ToBase64String(cerbts);
            var xdata = new X509Certificate2(cerbts);

            Console.WriteLine(xdata);

            #region 构造符合要求的hash

            // pulHashLen goes in as 64 and comes back from GetBtsSM3 as the digest length passed
            // to SKF_ECCSignData.
            uint pulHashLen = 64;

            var hashData2 = GetBtsSM3(hashData, ref pulHashLen, 1);
            #endregion
            // Signs the device-prepared digest with the container's signing key. The blob's r and
            // s fields are returned unchanged.
            Rtn = SKF_.NET.USSKFApi.SKF_ECCSignData(phContainer, hashData2, pulHashLen, ref signResult);
            
           
            if (Rtn != 0)
            {
                throw new Exception("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
            }

          
            return signResult;
        }

        /// <summary>
        /// Signs through the US core and returns r followed by s, like the CF and LM routes, with
        /// cerbts receiving the certificate. Exceptions from the core are logged and give null.
        /// This method has no finally block, so the session opened by the core stays in the fields.
        /// </summary>
        internal byte[] SignMsgBySM2KeyUS(byte[] hashData, string keyPin,out byte[] cerbts)
        {
            byte[] signResult = null;
            cerbts = null;
            try
            {    
                var signResultb = GetBLOBSignMsgBySM2KeyUS(hashData, keyPin, out cerbts);
                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                    return null;
                }

                byte[] r = signResultb.r;
                byte[] s = signResultb.s;

                byte[] signresult = new byte[r.Length + s.Length];

                System.Buffer.BlockCopy(r, 0, signresult, 0, r.Length);
                System.Buffer.BlockCopy(s, 0, signresult, r.Length, s.Length);
                signResult = signresult;

            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                signResult = null;
            }

            return signResult;
        }

        /// <summary>
        /// Converts an exported ECC public-key blob into the CF binding's structure with 64-byte X
        /// and Y fields. A 128-byte blob gives X then Y, 64 bytes each, with BitLen 256. A 132-byte
        /// blob gives a 4-byte BitLen, read with BitConverter in machine byte order, then X at 4
        /// and Y at 68. For a 64-byte blob, the 32-byte X and Y go into bytes 32..63 of each field.
        /// Any other length, or any exception inside, ends as an ArgumentOutOfRangeException.
        /// </summary>
        protected static SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB GetEccPublicKeyCFCA(byte[] pblo)
        {
            try
            {
                UInt32 bitLen = 256;
                SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB skfEccPublicBlob = new SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB();

                byte[] Bitlen = new byte[4];
                byte[] pgKeyX = new byte[64];
                byte[] pgKeyY = new byte[64];
                if (pblo.Length == 128)
                {
                    System.Array.Copy(pblo, 0, pgKeyX, 0, 64);
                    System.Array.Copy(pblo, 64, pgKeyY, 0, 64);
                    skfEccPublicBlob.BitLen = bitLen;
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else if (pblo.Length == 132)
                {
                    System.Array.Copy(pblo, 0, Bitlen, 0, 4);
                    System.Array.Copy(pblo, 4, pgKeyX, 0, 64);
                    System.Array.Copy(pblo, 68, pgKeyY, 0, 64);
                    skfEccPublicBlob.BitLen = BitConverter.ToUInt32(Bitlen, 0);
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else if (pblo.Length == 64)
                {
                    // For example, a 64-byte blob puts its bytes 0..31 into X[32..63] and its
                    // bytes 32..63 into Y[32..63]. Each coordinate is right-aligned, and bytes
                    // 0..31 stay zero.
                    System.Array.Copy(pblo, 0, pgKeyX, 32, 32);
                    System.Array.Copy(pblo, 32, pgKeyY, 32, 32);
                    skfEccPublicBlob.BitLen = bitLen;
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("不支持此格式");
                }
                return skfEccPublicBlob;
            }
            catch {
                throw new ArgumentOutOfRangeException("不支持此格式");
            }
        }


        /// <summary>
        /// Same conversion as GetEccPublicKeyCFCA, with the same three accepted lengths, producing
        /// the LM binding's structure.
        /// </summary>
        protected static SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB GetEccPublicKeyLM(byte[] pblo)
        {
            try
            {
                UInt32 bitLen = 256;
                SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB skfEccPublicBlob = new SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB();

                byte[] Bitlen = new byte[4];
                byte[] pgKeyX = new byte[64];
                byte[] pgKeyY = new byte[64];
                if (pblo.Length == 128)
                {
                    System.Array.Copy(pblo, 0, pgKeyX, 0, 64);
                    System.Array.Copy(pblo, 64, pgKeyY, 0, 64);
                    skfEccPublicBlob.BitLen = bitLen;
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else if (pblo.Length == 132)
                {
                    System.Array.Copy(pblo, 0, Bitlen, 0, 4);
                    System.Array.Copy(pblo, 4, pgKeyX, 0, 64);
                    System.Array.Copy(pblo, 68, pgKeyY, 0, 64);
                    skfEccPublicBlob.BitLen = BitConverter.ToUInt32(Bitlen, 0);
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else if (pblo.Length == 64)
                {
                    System.Array.Copy(pblo, 0, pgKeyX, 32, 32);
                    System.Array.Copy(pblo, 32, pgKeyY, 32, 32);
                    skfEccPublicBlob.BitLen = bitLen;
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("不支持此格式");
                }
                return skfEccPublicBlob;
            }
            catch
            {
                throw new ArgumentOutOfRangeException("不支持此格式");
            }
        }


        /// <summary>
        /// Same conversion as GetEccPublicKeyCFCA, with the same three accepted lengths, producing
        /// the US binding's structure.
        /// </summary>
        protected static SKF_.NET.USSKFApi.Struct_ECCPUBLICKEYBLOB GetEccPublicKeyUS(byte[] pblo)
        {
            try
            {
                UInt32 bitLen = 256;
                SKF_.NET.USSKFApi.Struct_ECCPUBLICKEYBLOB skfEccPublicBlob = new SKF_.NET.USSKFApi.Struct_ECCPUBLICKEYBLOB();

                byte[] Bitlen = new byte[4];
                byte[] pgKeyX = new byte[64];
                byte[] pgKeyY = new byte[64];
                if (pblo.Length == 128)
                {
                    System.Array.Copy(pblo, 0, pgKeyX, 0, 64);
                    System.Array.Copy(pblo, 64, pgKeyY, 0, 64);
                    skfEccPublicBlob.BitLen = bitLen;
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else if (pblo.Length == 132)
                {
                    System.Array.Copy(pblo, 0, Bitlen, 0, 4);
                    System.Array.Copy(pblo, 4, pgKeyX, 0, 64);
                    System.Array.Copy(pblo, 68, pgKeyY, 0, 64);
                    skfEccPublicBlob.BitLen = BitConverter.ToUInt32(Bitlen, 0);
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else if (pblo.Length == 64)
                {
                    System.Array.Copy(pblo, 0, pgKeyX, 32, 32);
                    System.Array.Copy(pblo, 32, pgKeyY, 32, 32);
                    skfEccPublicBlob.BitLen = bitLen;
                    skfEccPublicBlob.XCoordinate = pgKeyX;
                    skfEccPublicBlob.YCoordinate = pgKeyY;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("不支持此格式");
                }
                return skfEccPublicBlob;
            }
            catch
            {
                throw new ArgumentOutOfRangeException("不支持此格式");
            }
        }
    }
}
