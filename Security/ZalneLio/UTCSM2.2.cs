/*
 * Signs data with an SM2 key held on a hardware token, through two SKF-style wrappers named
 * LMSKFApi and CFSKFApi. Each signing route walks the same chain of calls: enumerate devices,
 * connect to the first one, open the first application, verify the user PIN, open the first
 * container, export its certificate and public key, usually hash with SM3 on the device, then sign
 * the 32-byte digest. Results come back either as r followed by s or as a DER SEQUENCE of two
 * INTEGERs. The status code, the handles and several in-out buffer sizes are instance fields
 * shared by all methods, so one instance cannot run two signings at once.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using System;
using System.Text;
using System.Text.RegularExpressions;
using Pridevio.Entities;

namespace ZalneLio
{
    /// <summary>
    /// 北京国信安、三未信安等厂商的KEY使用此类，不支持京鼎KEY
    /// </summary>
    class UTCSM2
    {
        /// <summary>
        /// Status of the most recent SKF call. Each call overwrites it, and the code tests it
        /// against SAR_OK right after.
        /// </summary>
        uint Rtn;
        /// <summary>
        /// Device, application and container handles shared by the methods. The LM routes close
        /// whichever are nonzero in their finally blocks and then set all three back to 0. The CF
        /// route copies them into locals and closes those.
        /// </summary>
        uint phDev;
        uint phApplication;
        uint phContainer;
        /// <summary>
        /// Device name list. Each route replaces it with a builder sized to the length the first
        /// enumeration call reports.
        /// </summary>
        StringBuilder szNameList = new StringBuilder(256);
        /// <summary>
        /// In-out size passed by ref to both device and container enumeration. The value one call
        /// leaves behind is the starting value of the next query.
        /// </summary>
        uint pulSize = 256;
        /// <summary>
        /// Application name list. Only its first NUL-terminated name is used. pulSizeApp is passed
        /// by ref and never reset, so each call starts from what the previous one left.
        /// </summary>
        byte[] szAppName = new byte[1024];
        uint pulSizeApp = 1024;
        /// <summary>
        /// Capacity passed with the 2048-byte public key buffers. After an export it holds the blob
        /// length used to trim the copy, and the next export starts from that length.
        /// </summary>
        uint pulBlobLen = 2048;
        /// <summary>
        /// Parsed public keys, one per wrapper. They are kept in fields because SKF_DigestInit
        /// takes them by ref.
        /// </summary>
        SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB eccPublickeyCFCA;
        SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB eccPublickeyLM;
        bool bSignFlag;

        /// <summary>
        /// Runs the whole LM chain and returns the device's raw signature struct. It throws an
        /// Exception carrying the hex status at the first failed step, and outpbCert receives the
        /// certificate trimmed to its exported length. With bSM3Digest true, pbData is the message
        /// and the device hashes it, mixing in the public key and ID when bPretreatment is true.
        /// With bSM3Digest false, pbData must already be the digest.
        /// </summary>
        internal SKF_.NET.LMSKFApi.Struct_ECCSIGNATUREBLOB GetSignatureBlobBySM2KeyLM(byte[] pbData, string keyPin, ref byte[] outpbCert, bool bSM3Digest, bool bPretreatment)
        {
            // In-out value: the capacity of certbytes going in, the length of the exported
            // certificate coming out.
            uint CERTSIZE = 4096;
            // Starts at 256, but it is handed by ref to SKF_DigestInit and then passed as the
            // first argument of SKF_DigestUpdate and SKF_DigestFinal. So it carries the hash
            // session value that init writes back, not a length.
            uint pulHashLen = 256;
            byte[] certbytes = new byte[CERTSIZE];
            // The same false flag goes to certificate export, public key export and signing, so
            // all three refer to one key pair of the container. The CF route passes true instead.
            bool bSignFlag = false;
            // Size of the digest buffer and the length handed to signing. SKF_DigestFinal may
            // rewrite it by ref.
            uint pulHashlen = 32;
            SKF_.NET.LMSKFApi.Struct_ECCSIGNATUREBLOB blobSignatureblob = new SKF_.NET.LMSKFApi.Struct_ECCSIGNATUREBLOB();
            try
            {

                #region 初始化设备
                // A null buffer asks only for the size the name list needs, and that size lands in
                // pulSize.
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumDev(true, null, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("枚举设备失败:" + Rtn.ToString("x8")); }

                // Convert.ToInt32 throws OverflowException if the reported size exceeds
                // int.MaxValue, and the catch rethrows it.
                szNameList = new StringBuilder(Convert.ToInt32(pulSize));
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("枚举设备失败:" + Rtn.ToString("x8")); }
                // ToString on the marshalled list yields the text up to the first NUL, so only the
                // first listed device is connected.
                Rtn = SKF_.NET.LMSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("连接设备失败:" + Rtn.ToString("x8")); }
                #endregion

                #region 初始化应用程序
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("枚举应用失败:" + Rtn.ToString("x8")); }
                // Decodes the multi-string list as UTF-8 and keeps the part before the first NUL.
                // For bytes spelling "APP1\0APP2\0\0" this gives "APP1".
                string szAppName_Device = Regex.Split(Encoding.UTF8.GetString(szAppName), "\0", RegexOptions.IgnoreCase)[0].ToString();

                Rtn = SKF_.NET.LMSKFApi.SKF_OpenApplication(phDev, szAppName_Device, ref phApplication);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("打开应用失败:" + Rtn.ToString("x8")); }

                // The PIN is passed as a StringBuilder and ret by ref, so the library can write
                // back into ret. A wrong PIN fails here, before any container is touched.
                StringBuilder STR_USERPIN = new StringBuilder(keyPin);
                uint ret = 10;
                Rtn = SKF_.NET.LMSKFApi.SKF_VerifyPIN(phApplication, SKF_.NET.LMSKFApi.USER_TYPE, STR_USERPIN, ref ret);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("登录Upin失败:" + Rtn.ToString("x8")); }
                #endregion


                #region 获取证书列表
                byte[] szEinCertifate = new byte[1024];
                // Same two-step query as for devices. A null buffer first fetches the size of the
                // container name list, then the list is read into a buffer of exactly that size,
                // which replaces the 1024-byte one.
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumContainer(phApplication, null, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("枚举容器失败:" + Rtn.ToString("x8")); }

                szEinCertifate = new byte[Convert.ToInt32(pulSize)];
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumContainer(phApplication, szEinCertifate, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("枚举容器失败:" + Rtn.ToString("x8")); }

                // Only the first container in the list is used; any further containers are
                // ignored.
                string szContainer_Device = Regex.Split(Encoding.UTF8.GetString(szEinCertifate), "\0", RegexOptions.IgnoreCase)[0].ToString();
                #endregion


                #region 获取证书
                // The container name is wrapped in a StringBuilder for SKF_OpenContainer.
                StringBuilder szContainer_Sbd = new StringBuilder();
                szContainer_Sbd.Append(szContainer_Device);

                Rtn = SKF_.NET.LMSKFApi.SKF_OpenContainer(phApplication, szContainer_Sbd, ref phContainer);

                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("打开容器失败:" + Rtn.ToString("x8")); }

                Rtn = SKF_.NET.LMSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, certbytes, ref CERTSIZE);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception("导出证书失败:" + Rtn.ToString("x8")); }

                // Copies only the exported bytes, so a 900-byte certificate yields a 900-byte
                // outpbCert, not 4096.
                outpbCert = new byte[CERTSIZE];
                Array.Copy(certbytes, 0, outpbCert, 0, CERTSIZE);
                #endregion

                uint pbDataLen = Convert.ToUInt32(pbData.Length);

                #region 签名
                // 32 bytes is the SM3 digest size. The non-hashing branch also takes exactly this
                // many bytes from pbData.
                byte[] szHashdata = new byte[pulHashlen];

                #region 导出公钥
                byte[] pbPubKeyBlob = new byte[2048];
                Rtn = SKF_.NET.LMSKFApi.SKF_ExportPublicKey(phContainer, bSignFlag, pbPubKeyBlob, ref pulBlobLen);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    throw new Exception("导出公钥失败:" + Rtn.ToString("x8"));
                }
                // The blob is trimmed to the length the export reported, because GetEccPublicKeyLM
                // picks its layout from the array length and accepts only 64, 128 or 132 bytes.
                byte[] tmpPubKey = new byte[pulBlobLen];
                Array.Copy(pbPubKeyBlob, 0, tmpPubKey, 0, pulBlobLen);

                // The public key is exported and parsed on every call, and a failure here aborts
                // signing. Only the pretreatment branch passes it on.
                eccPublickeyLM = GetEccPublicKeyLM(tmpPubKey);
                #endregion

                if (bSM3Digest)
                {
                    if (bPretreatment)
                    {
                        // The standard default SM2 user ID, 16 ASCII digits. A verifier must hash
                        // with the same ID for the signature to check.
                        byte[] sm2IDName = Encoding.Default.GetBytes("1234567812345678");
                        // Given the public key and ID, the device first computes the SM2 Z value
                        // from the ID, the curve parameters and the public key, and prefixes it to
                        // the data, as SM2 signing requires.
                        Rtn = SKF_.NET.LMSKFApi.SKF_DigestInit(phDev, SKF_.NET.LMSKFApi.SGD_SM3, ref eccPublickeyLM, sm2IDName, Convert.ToUInt32(sm2IDName.Length), ref pulHashLen);
                    }
                    else
                    {
                        // Without a key and ID, the device hashes pbData as plain SM3.
                        Rtn = SKF_.NET.LMSKFApi.SKF_DigestInit(phDev, SKF_.NET.LMSKFApi.SGD_SM3, null, null, 0, ref pulHashLen);
                    }
                    if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                    { throw new Exception(Rtn.ToString() + "SM3计算杂凑失败(DigestInit)"); }

                    // The whole message goes through a single update call.
                    Rtn = SKF_.NET.LMSKFApi.SKF_DigestUpdate(pulHashLen, pbData, pbDataLen);
                    if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                    { throw new Exception(Rtn.ToString() + "SM3计算杂凑失败(DigestUpdate)"); }

                    // The 32-byte digest lands in szHashdata and its reported length in
                    // pulHashlen; both feed the signing call.
                    Rtn = SKF_.NET.LMSKFApi.SKF_DigestFinal(pulHashLen, szHashdata, ref pulHashlen);
                    if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                    { throw new Exception(Rtn.ToString() + "SM3计算杂凑失败(DigestFinal)"); }

                    Rtn = SKF_.NET.LMSKFApi.SKF_ECCSignDataEx(phContainer, bSignFlag, szHashdata, pulHashlen, ref blobSignatureblob);
                }
                else
                {
                    // Here pbData is taken as the digest. Its first 32 bytes are signed, any extra
                    // bytes are ignored, and a shorter array makes Array.Copy throw
                    // ArgumentException.
                    Array.Copy(pbData, 0, szHashdata, 0, pulHashlen);
                    Rtn = SKF_.NET.LMSKFApi.SKF_ECCSignDataEx(phContainer, bSignFlag, szHashdata, pulHashlen, ref blobSignatureblob);
                }
                #endregion                

                // One status check covers the signing call of either branch.
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    throw new Exception("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                }

                return blobSignatureblob;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Each call opens its own session, so it closes it here, as the CF route does.
                if (phContainer != 0) SKF_.NET.LMSKFApi.SKF_CloseContainer(phContainer);
                if (phApplication != 0) SKF_.NET.LMSKFApi.SKF_CloseApplication(phApplication);
                if (phDev != 0) SKF_.NET.LMSKFApi.SKF_DisConnectDev(phDev);
                // Zeroing the fields keeps a later call's finally block from closing handles this
                // call already closed.
                phContainer = phApplication = phDev = 0;
            }
        }

        /// <summary>
        /// 指定走那个通道
        /// </summary>
        /// <param name="data"></param>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        internal byte[] SignMsgBySM2KeyLM(byte[] data, string keyPin, ref byte[] outpbCert)
        {
            try
            {
                // Always hashes on the device with the public key and ID mixed in, so the input is
                // the message itself, not a digest.
                var blobSignatureblob = GetSignatureBlobBySM2KeyLM(data, keyPin, ref outpbCert, true, true);

                byte[] tmp1 = blobSignatureblob.r;
                byte[] tmp2 = blobSignatureblob.s;
                // The raw signature is r followed by s, with no separator or length field. With
                // 64-byte r and s fields the result is 128 bytes.
                byte[] tmp3 = new byte[tmp1.Length + tmp2.Length];
                Buffer.BlockCopy(tmp1, 0, tmp3, 0, tmp1.Length);
                Buffer.BlockCopy(tmp2, 0, tmp3, tmp1.Length, tmp2.Length);
                return tmp3;

            }
            catch (Exception e)
            {
                // Any failure in the chain is logged and turned into null, so callers must check
                // for null rather than catch.
                Globals.logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 北京国信安、三未信安等厂商的KEY使用此函数签名
        /// </summary>
        /// <param name="hashData">SM3摘要后的数据</param>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        internal byte[] SignMsgBySM2KeyLM(byte[] hashData, string keyPin)
        {
            byte[] outpbCert = null;
            // outpbCert first receives the certificate through ref, then the returned signature
            // overwrites it. So this overload returns r||s or null, and the certificate is
            // dropped.
            outpbCert = SignMsgBySM2KeyLM(hashData, keyPin, ref outpbCert);
            return outpbCert;
        }

        /// <summary>
        /// Same chain as GetSignatureBlobBySM2KeyLM, with hashing and pretreatment on by default.
        /// It returns a DER-encoded signature instead of raw r||s, and null on failure.
        /// </summary>
        internal byte[] Asn1SignBySM2KeyLM(byte[] pbData, string keyPin, ref byte[] outpbCert, bool bSM3Digist = true, bool bPretreatment = true)
        {
            try
            {
                //签名
                var blobSignatureblob = GetSignatureBlobBySM2KeyLM(pbData, keyPin, ref outpbCert, bSM3Digist, bPretreatment);

                //ASN1编码
                Asn1EncodableVector V = new Asn1EncodableVector();
                // BouncyCastle's BigInteger(byte[]) reads big-endian two's complement, so leading
                // zero bytes vanish in the DER INTEGER. For example, 32 zero bytes followed by a
                // 32-byte value encode as that value, with one zero byte added if its top bit is
                // set.
                V.Add(new DerInteger(new BigInteger(blobSignatureblob.r)));
                V.Add(new DerInteger(new BigInteger(blobSignatureblob.s)));
                // SEQUENCE { INTEGER r, INTEGER s } is the usual DER form of an SM2 signature.
                DerSequence Seq = new DerSequence(V);

                return Seq.GetEncoded();
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Same LM chain as GetSignatureBlobBySM2KeyLM, with hashing and pretreatment fixed on. It
        /// logs failures and returns null rather than throwing, and returns r||s directly.
        /// </summary>
        internal byte[] SignMsgBySM2KeyLM_mjh(byte[] hashData, string keyPin, ref byte[] outpbCert)
        {
            uint CERTSIZE = 4096;
            uint pulHashLen = 256;
            byte[] certbytes = new byte[CERTSIZE];
            byte[] blobpublickey = new byte[2048];
            bool bSignFlag = false;
            try
            {

                #region 初始化设备
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumDev(true, null, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8")); return null;
                }

                szNameList = new System.Text.StringBuilder(Convert.ToInt32(pulSize));
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8")); return null;
                }
                Rtn = SKF_.NET.LMSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("连接设备失败:" + Rtn.ToString("x8")); return null;
                }
                #endregion

                #region 初始化应用程序
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举应用失败:" + Rtn.ToString("x8")); return null;
                }
                // Takes the first application name before the NUL, as in the throwing route.
                string szAppName_Device = Regex.Split(Encoding.UTF8.GetString(szAppName), "\0", RegexOptions.IgnoreCase)[0].ToString();

                Rtn = SKF_.NET.LMSKFApi.SKF_OpenApplication(phDev, szAppName_Device, ref phApplication);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("打开应用失败:" + Rtn.ToString("x8")); return null;
                }

                StringBuilder STR_USERPIN = new StringBuilder(keyPin);
                uint ret = 10;
                Rtn = SKF_.NET.LMSKFApi.SKF_VerifyPIN(phApplication, SKF_.NET.LMSKFApi.USER_TYPE, STR_USERPIN, ref ret);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("登录Upin失败:" + Rtn.ToString("x8")); return null;
                }
                #endregion


                #region 获取证书列表
                // The 1024-byte buffer is replaced once the size query returns.
                byte[] szEinCertifate = new byte[1024];
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumContainer(phApplication, null, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8")); return null;
                }

                szEinCertifate = new byte[Convert.ToInt32(pulSize)];
                Rtn = SKF_.NET.LMSKFApi.SKF_EnumContainer(phApplication, szEinCertifate, ref pulSize);
                // A failure of this second enumeration is only logged. The method goes on and
                // parses whatever the buffer holds.
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8"));
                }

                string szContainer_Device = Regex.Split(Encoding.UTF8.GetString(szEinCertifate), "\0", RegexOptions.IgnoreCase)[0].ToString();
                #endregion


                #region 获取证书
                StringBuilder szContainer_Sbd = new StringBuilder();
                szContainer_Sbd.Append(szContainer_Device);

                Rtn = SKF_.NET.LMSKFApi.SKF_OpenContainer(phApplication, szContainer_Sbd, ref phContainer);

                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("打开容器失败:" + Rtn.ToString("x8")); return null;
                }

                Rtn = SKF_.NET.LMSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, certbytes, ref CERTSIZE);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("导出证书:" + Rtn.ToString("x8")); return null;
                }

                outpbCert = new byte[CERTSIZE];
                Array.Copy(certbytes, 0, outpbCert, 0, CERTSIZE);

                #endregion

                #region 导出公钥
                Rtn = SKF_.NET.LMSKFApi.SKF_ExportPublicKey(phContainer, bSignFlag, blobpublickey, ref pulBlobLen);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("导出公钥:" + Rtn.ToString("x8")); return null;
                }
                byte[] tmp = new byte[pulBlobLen];
                Array.Copy(blobpublickey, 0, tmp, 0, pulBlobLen);
                // The parsed key feeds the pretreatment SKF_DigestInit below.
                eccPublickeyLM = GetEccPublicKeyLM(tmp);
                #endregion

                #region 计算哈希2
                byte[] sm2IDName = Encoding.Default.GetBytes("1234567812345678");

                // Always uses pretreatment: the device prefixes the Z value derived from the
                // 16-byte ID and the public key.
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestInit(phDev, SKF_.NET.LMSKFApi.SGD_SM3, ref eccPublickeyLM, sm2IDName, Convert.ToUInt32(sm2IDName.Length), ref pulHashLen);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_DigestInit:" + Rtn.ToString("x8")); return null;
                }

                // hdata starts as the input length.
                uint hdata = Convert.ToUInt32(hashData.Length);
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestUpdate(pulHashLen, hashData, hdata);

                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_DigestUpdate:" + Rtn.ToString("x8")); return null;
                }
                // SKF_DigestFinal writes the digest back into hashData itself, so the caller's
                // array is overwritten with it. hdata becomes the digest length the device
                // reports.
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestFinal(pulHashLen, hashData, ref hdata);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_DigestFinal:" + Rtn.ToString("x8")); return null;
                }
                #endregion

                #region 签名
                SKF_.NET.LMSKFApi.Struct_ECCSIGNATUREBLOB blobSignatureblob = new SKF_.NET.LMSKFApi.Struct_ECCSIGNATUREBLOB();

                // Signs the digest now held in hashData, using the length SKF_DigestFinal left in
                // hdata.
                Rtn = SKF_.NET.LMSKFApi.SKF_ECCSignDataEx(phContainer, bSignFlag, hashData, hdata, ref blobSignatureblob);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                    return null;
                }

                #region r和s拼接byte[]
                byte[] tmp1 = blobSignatureblob.r;
                byte[] tmp2 = blobSignatureblob.s;
                // r followed by s, the same layout as SignMsgBySM2KeyLM.
                byte[] result = new byte[tmp1.Length + tmp2.Length];
                Buffer.BlockCopy(tmp1, 0, result, 0, tmp1.Length);
                Buffer.BlockCopy(tmp2, 0, result, tmp1.Length, tmp2.Length);
                return result;
                #endregion
                #endregion

            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                return null;
            }
            finally
            {
                // Clearing the locals here only drops references; the arrays are left to the
                // garbage collector. The session this call opened is closed.
                blobpublickey = null;
                certbytes = null;
                // Closed in reverse order of opening, then reset to 0 as in the other LM route.
                if (phContainer != 0) SKF_.NET.LMSKFApi.SKF_CloseContainer(phContainer);
                if (phApplication != 0) SKF_.NET.LMSKFApi.SKF_CloseApplication(phApplication);
                if (phDev != 0) SKF_.NET.LMSKFApi.SKF_DisConnectDev(phDev);
                phContainer = phApplication = phDev = 0;
            }
        }

        /*
         * uint pretreatment   - 默认为0 --不计算公钥预编译杂凑; 为1计算公钥预编译杂凑 [如果不清楚，请不要设置为1]
         * 
         * ****/
        internal byte[] SM3Digest(byte[] data, ref uint pulHashLen, uint pretreatment = 0)
        {
            // Uses the phDev and phContainer fields without opening them. They must hold an open
            // device, and for pretreatment an open container, when this is called; the signing
            // methods zero them in their finally blocks.
            byte[] sm2IDName = Encoding.Default.GetBytes("1234567812345678");
            // In-out hash session value. It starts at 256 and is replaced by what SKF_DigestInit
            // writes back.
            uint phHash = 256;

            // SM3 digests are 32 bytes. pulHashLen reports back the length the device wrote.
            byte[] hashtmp = new byte[32];

            // Only the value 1 turns on pretreatment; 0 or any other value takes the plain branch.
            if (pretreatment == 1)
            {

                #region 导出公钥
                byte[] pbPubKeyBlob2 = new byte[2048];
                // Exports with the flag false, the same key pair the LM signing routes use.
                Rtn = SKF_.NET.LMSKFApi.SKF_ExportPublicKey(phContainer, false, pbPubKeyBlob2, ref pulBlobLen);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    throw new Exception(Rtn.ToString() + "导出公钥失败");
                }
                byte[] tmpPubKey2 = new byte[pulBlobLen];
                Array.Copy(pbPubKeyBlob2, 0, tmpPubKey2, 0, pulBlobLen);

                eccPublickeyLM = GetEccPublicKeyLM(tmpPubKey2);
                #endregion



                Rtn = SKF_.NET.LMSKFApi.SKF_DigestInit(phDev, 1, ref eccPublickeyLM, sm2IDName, Convert.ToUInt32(sm2IDName.Length), ref phHash);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception(Rtn.ToString() + "SM3计算杂凑失败(DigestInit)"); }
            }
            else
            {
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestInit(phDev, 1, null, null, 0, ref phHash);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception(Rtn.ToString() + "SM3计算杂凑失败(DigestInit)"); }

            }



            // Inputs over 1024 bytes go through update and final; shorter ones go through one
            // SKF_Digest call. A 1500-byte input takes the first branch, a 1024-byte input the
            // second.
            if (data.Length > 1024)
            {
                Rtn = SKF_.NET.LMSKFApi.SKF_DigestUpdate(phHash, data, Convert.ToUInt32(data.Length));
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception(Rtn.ToString() + "SM3计算杂凑失败(DigestUpdate)"); }

                Rtn = SKF_.NET.LMSKFApi.SKF_DigestFinal(phHash, hashtmp, ref pulHashLen);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception(Rtn.ToString() + "SM3计算杂凑失败(DigestFinal)"); }

                return hashtmp;
            }
            else if (data.Length <= 1024)
            {
                Rtn = SKF_.NET.LMSKFApi.SKF_Digest(phHash, data, Convert.ToUInt32(data.Length), hashtmp, ref pulHashLen);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                { throw new Exception(Rtn.ToString() + "SM3计算短杂凑失败(Digest)"); }

                return hashtmp;
            }
            return null;
        }

        /// <summary>
        /// 三未信安 北京国信安SM2公钥 
        /// 如果不能使用Signdata算法,“GetEccPublicKeyLM”
        /// </summary>
        /// <param name="pblo"></param>
        /// <returns></returns>
        protected static SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB GetEccPublicKeyLM(byte[] pblo)
        {
            // Chooses the layout purely from the array length. In every accepted case the struct
            // gets 64-byte X and Y arrays.
            try
            {
                uint BITLEN = 256;
                SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB sm2PublicKeyBlob = new SKF_.NET.LMSKFApi.Struct_ECCPUBLICKEYBLOB();

                byte[] bitLen = new byte[4];
                byte[] tmp1 = new byte[64];
                byte[] tmp2 = new byte[64];

                // 128 bytes: X in the first 64, Y in the next 64, with the bit length set to 256.
                if (pblo.Length == 128)
                {
                    Array.Copy(pblo, 0, tmp1, 0, 64);
                    Array.Copy(pblo, 64, tmp2, 0, 64);

                    sm2PublicKeyBlob.BitLen = BITLEN;
                    sm2PublicKeyBlob.XCoordinate = tmp1;
                    sm2PublicKeyBlob.YCoordinate = tmp2;
                }
                else if (pblo.Length == 132)
                {
                    // 132 bytes: a 4-byte bit length, then X and Y of 64 bytes each. BitConverter
                    // reads the length in machine byte order, so on a little-endian machine the
                    // bytes 00 01 00 00 give 256.
                    Array.Copy(pblo, 0, bitLen, 0, 4);
                    Array.Copy(pblo, 4, tmp1, 0, 64);
                    Array.Copy(pblo, 68, tmp2, 0, 64);

                    sm2PublicKeyBlob.BitLen = BitConverter.ToUInt32(bitLen, 0);
                    sm2PublicKeyBlob.XCoordinate = tmp1;
                    sm2PublicKeyBlob.YCoordinate = tmp2;
                }
                else if (pblo.Length == 64)
                {
                    // 64 bytes: 32-byte X and Y, each right-aligned into its 64-byte field after
                    // 32 zero bytes. The X bytes land at offsets 32 to 63.
                    Array.Copy(pblo, 0, tmp1, 32, 32);
                    Array.Copy(pblo, 32, tmp2, 32, 32);

                    sm2PublicKeyBlob.BitLen = BITLEN;
                    sm2PublicKeyBlob.XCoordinate = tmp1;
                    sm2PublicKeyBlob.YCoordinate = tmp2;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("不支持此格式");
                }

                return sm2PublicKeyBlob;
            }
            catch
            {
                // Any exception, a null array included, is replaced by
                // ArgumentOutOfRangeException. With a single string argument, .NET takes that
                // string as the parameter name, not the message.
                throw new ArgumentOutOfRangeException("不支持此格式");
            }
        }

        /// <summary>
        /// 获取证书摘要，使用京鼎KEY
        /// </summary>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        internal byte[] SignMsgBySM2KeyCF(byte[] hashData, string keyPin)
        {
            // Local copies of the handles, set only once each open succeeds, so the finally block
            // closes exactly what this call opened. The shared fields are not reset here and keep
            // the closed values.
            uint hDevCF = 0, hAppCF = 0, hConCF = 0;
            try
            {
                #region 初始化设备
                // The steps mirror the LM chain through the CFSKFApi wrapper. Each failed step is
                // logged, and all but the second container enumeration return null.
                Rtn = SKF_.NET.CFSKFApi.SKF_EnumDev(true, null, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8")); return null;
                }

                szNameList = new System.Text.StringBuilder(Convert.ToInt32(pulSize));
                Rtn = SKF_.NET.CFSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举设备失败:" + Rtn.ToString("x8")); return null;
                }
                Rtn = SKF_.NET.CFSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
                if (Rtn != SKF_.NET.LMSKFApi.SAR_OK)
                {
                    Globals.logger.Error("连接设备失败:" + Rtn.ToString("x8")); return null;
                }
                hDevCF = phDev;
                #endregion

                #region 初始化应用程序
                Rtn = SKF_.NET.CFSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举应用失败:" + Rtn.ToString("x8")); return null;
                }

                //文件路径的中文乱码问题  
                string szAppName_Device = Regex.Split(Encoding.UTF8.GetString(szAppName), "\0", RegexOptions.IgnoreCase)[0].ToString();

                Rtn = SKF_.NET.CFSKFApi.SKF_OpenApplication(phDev, szAppName_Device, ref phApplication);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("打开应用失败:" + Rtn.ToString("x8")); return null;
                }
                hAppCF = phApplication;

                //进行验证。
                StringBuilder STR_USERPIN = new StringBuilder(keyPin);
                uint pulRetryCount = 10;
                Rtn = SKF_.NET.CFSKFApi.SKF_VerifyPIN(phApplication, SKF_.NET.CFSKFApi.USER_TYPE, STR_USERPIN, ref pulRetryCount);

                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("登录Upin失败:" + Rtn.ToString("x8")); return null;
                }
                #endregion

                #region 获取证书列表
                byte[] szEinCertifate = new byte[1024];
                Rtn = SKF_.NET.CFSKFApi.SKF_EnumContainer(phApplication, null, ref pulSize);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8")); return null;
                }

                szEinCertifate = new byte[Convert.ToInt32(pulSize)];
                Rtn = SKF_.NET.CFSKFApi.SKF_EnumContainer(phApplication, szEinCertifate, ref pulSize);
                // A failure here is only logged, and the method goes on with whatever the buffer
                // holds.
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("枚举容器失败:" + Rtn.ToString("x8"));
                }

                //文件路径的中文乱码问题  
                string szContainer_Device = Regex.Split(Encoding.UTF8.GetString(szEinCertifate), "\0", RegexOptions.IgnoreCase)[0].ToString();
                #endregion

                #region 2、加/解密/签名/验证 操作的句柄

                StringBuilder szContainer_Sbd = new StringBuilder();
                szContainer_Sbd.Append(szContainer_Device);

                Rtn = SKF_.NET.CFSKFApi.SKF_OpenContainer(phApplication, szContainer_Sbd, ref phContainer);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("打开容器失败:" + Rtn.ToString("x8")); return null;
                }
                hConCF = phContainer;
                #endregion

                #region 导出证书
                bool bSignFlag;
                // true is the flag passed to certificate and public key export here, while the LM
                // routes pass false. SKF_ECCSignData below takes no such flag.
                bSignFlag = true;
                byte[] certbytes = new byte[4096];
                uint CERTSIZE = 4096;
                Rtn = SKF_.NET.CFSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, certbytes, ref CERTSIZE);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("导出证书:" + Rtn.ToString("x8")); return null;
                }

                byte[] certbytes_bak = new byte[CERTSIZE];
                Array.Copy(certbytes, 0, certbytes_bak, 0, CERTSIZE);

                // The X509Certificate2 constructor throws if the bytes are not a certificate, and
                // the catch then turns that into null. The certificate's text form is printed to
                // the console.
                var signCert = Convert.ToBase64String(certbytes_bak);
                Console.WriteLine(new System.Security.Cryptography.X509Certificates.X509Certificate2(certbytes_bak));

                #endregion

                #region 导出公钥
                byte[] pbBlobpublickey = new byte[2048];
                Rtn = SKF_.NET.CFSKFApi.SKF_ExportPublicKey(phContainer, bSignFlag, pbBlobpublickey, ref pulBlobLen);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("导出公钥:" + Rtn.ToString("x8")); return null;
                }

                // Only blobs of up to 132 bytes are parsed. A longer one leaves eccPublickeyCFCA
                // with whatever it held before, default on first use. A length under 132 other
                // than 64 or 128 makes the parser throw, which ends in null.
                if (pulBlobLen <= 132)
                {
                    byte[] tmp = new byte[pulBlobLen];
                    Array.Copy(pbBlobpublickey, 0, tmp, 0, pulBlobLen);
                    eccPublickeyCFCA = GetEccPublicKeyCFCA(tmp);
                }
                #endregion         

                #region 计算哈希

                // The standard 16-byte user ID, as in the LM paths. A verifier has to hash with the
                // same ID for the signature to check.
                byte[] sm2IDName = Encoding.Default.GetBytes("1234567812345678");
                // Handed by ref to SKF_DigestInit and then passed to update and final, so it
                // carries the hash session value.
                uint pulHashLen = 256;

                //CF容器签名不预处理，对证书S没有影响
                Rtn = SKF_.NET.CFSKFApi.SKF_DigestInit(phDev, 1, ref eccPublickeyCFCA, sm2IDName, Convert.ToUInt32(sm2IDName.Length), ref pulHashLen);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_DigestInit:" + Rtn.ToString("x8")); return null;
                }

                #endregion

                #region 签名
                SKF_.NET.CFSKFApi.Struct_ECCSIGNATUREBLOB blobSignatureblob = new SKF_.NET.CFSKFApi.Struct_ECCSIGNATUREBLOB();

                // szHashData starts as an alias of hashData, so the caller's input is what gets
                // hashed, not a digest.
                byte[] szHashData = hashData;
                uint ulDataLen = Convert.ToUInt32(szHashData.Length);

                Rtn = SKF_.NET.CFSKFApi.SKF_DigestUpdate(pulHashLen, szHashData, Convert.ToUInt32(szHashData.Length));
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_DigestUpdate:" + Rtn.ToString("x8")); return null;
                }

                // The 32-byte digest goes to a buffer of its own, so hashData stays as given, and
                // ulDataLen carries its length to the signing call.
                szHashData = new byte[32];
                ulDataLen = 32;
                Rtn = SKF_.NET.CFSKFApi.SKF_DigestFinal(pulHashLen, szHashData, ref ulDataLen);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_DigestFinal:" + Rtn.ToString("x8")); return null;
                }

                // Signs the 32-byte digest with the container's key, then joins r and s as the LM
                // routes do.
                Rtn = SKF_.NET.CFSKFApi.SKF_ECCSignData(phContainer, szHashData, ulDataLen, ref blobSignatureblob);
                if (Rtn != SKF_.NET.CFSKFApi.SAR_OK)
                {
                    Globals.logger.Error("SKF_ECCSignData:" + Rtn.ToString("x8")); return null;
                }

                byte[] tmp1 = blobSignatureblob.r;
                byte[] tmp2 = blobSignatureblob.s;
                byte[] result = new byte[tmp1.Length + tmp2.Length];
                Buffer.BlockCopy(tmp1, 0, result, 0, tmp1.Length);
                Buffer.BlockCopy(tmp2, 0, result, tmp1.Length, tmp2.Length);
                return result;
                #endregion
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
            finally
            {
                // Closes container, application and device in reverse order of opening.
                if (hConCF != 0) SKF_.NET.CFSKFApi.SKF_CloseContainer(hConCF);
                if (hAppCF != 0) SKF_.NET.CFSKFApi.SKF_CloseApplication(hAppCF);
                if (hDevCF != 0) SKF_.NET.CFSKFApi.SKF_DisConnectDev(hDevCF);
            }
        }

        /// <summary>
        /// 京鼎 北京国信安SM2公钥
        /// </summary>
        /// <param name="pblo"></param>
        /// <returns></returns>
        protected static SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB GetEccPublicKeyCFCA(byte[] pblo)
        {
            // Same length-based parsing as GetEccPublicKeyLM (64, 128 or 132 bytes), filling the
            // CFSKFApi struct instead.
            try
            {
                uint BITLEN = 256;
                SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB sm2PublicKeyBlob = new SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB();

                byte[] bitLen = new byte[4];
                byte[] tmp1 = new byte[64];
                byte[] tmp2 = new byte[64];

                if (pblo.Length == 128)
                {
                    Array.Copy(pblo, 0, tmp1, 0, 64);
                    Array.Copy(pblo, 64, tmp2, 0, 64);

                    sm2PublicKeyBlob.BitLen = BITLEN;
                    sm2PublicKeyBlob.XCoordinate = tmp1;
                    sm2PublicKeyBlob.YCoordinate = tmp2;
                }
                else if (pblo.Length == 132)
                {
                    // 132-byte layout: the bit length in machine byte order, then 64-byte X and Y.
                    Array.Copy(pblo, 0, bitLen, 0, 4);
                    Array.Copy(pblo, 4, tmp1, 0, 64);
                    Array.Copy(pblo, 68, tmp2, 0, 64);

                    sm2PublicKeyBlob.BitLen = BitConverter.ToUInt32(bitLen, 0);
                    sm2PublicKeyBlob.XCoordinate = tmp1;
                    sm2PublicKeyBlob.YCoordinate = tmp2;
                }
                else if (pblo.Length == 64)
                {
                    // 64-byte layout: right-aligns the 32-byte X and Y into 64-byte fields.
                    Array.Copy(pblo, 0, tmp1, 32, 32);
                    Array.Copy(pblo, 32, tmp2, 32, 32);

                    sm2PublicKeyBlob.BitLen = BITLEN;
                    sm2PublicKeyBlob.XCoordinate = tmp1;
                    sm2PublicKeyBlob.YCoordinate = tmp2;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("不支持此格式");
                }

                return sm2PublicKeyBlob;
            }
            catch
            {
                // Every failure surfaces as ArgumentOutOfRangeException, with the string as its
                // parameter name.
                throw new ArgumentOutOfRangeException("不支持此格式");
            }
        }
    }
}
