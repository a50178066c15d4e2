using System;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Pridevio.Entities;
using SKF_.NET;

namespace ZalneLio.SKF
{
    /// <summary>
    /// SM2 on a Longmai (LM) SKF key: the first device, its first application and its first container.
    /// SKF_OpenContainer opens them; the other calls use what it opened.
    /// </summary>
    public class SKFLM
    {
        uint Rtn;
        uint phDev;
        uint phApplication;
        uint phContainer;
        string szContainer;
        /// <summary>true: the container's signing key pair and certificate; false: its encryption pair</summary>
        internal bool bSignFlag;

        /// <summary>
        /// Connects to the first device, opens its first application, checks the user PIN and opens
        /// the first container. Returns false after logging on any failure.
        /// </summary>
        internal bool SKF_OpenContainer(string keyPin)
        {
            try
            {
                uint pulSize = 0;
                Rtn = LMSKFApi.SKF_EnumDev(true, null, ref pulSize);
                if (!Ok("枚举设备失败")) return false;
                StringBuilder szNameList = new StringBuilder(Convert.ToInt32(pulSize));
                Rtn = LMSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);
                if (!Ok("枚举设备失败")) return false;
                Rtn = LMSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
                if (!Ok("连接设备失败")) return false;

                byte[] szAppName = new byte[1024];
                uint pulSizeApp = 1024;
                Rtn = LMSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
                if (!Ok("枚举应用失败")) return false;
                Rtn = LMSKFApi.SKF_OpenApplication(phDev, Regex.Split(Encoding.UTF8.GetString(szAppName), "\0")[0], ref phApplication);
                if (!Ok("打开应用失败")) return false;
                uint pulRetryCount = 10;
                Rtn = LMSKFApi.SKF_VerifyPIN(phApplication, LMSKFApi.USER_TYPE, new StringBuilder(keyPin), ref pulRetryCount);
                if (!Ok("登录Upin失败")) return false;

                Rtn = LMSKFApi.SKF_EnumContainer(phApplication, null, ref pulSize);
                if (!Ok("枚举容器失败")) return false;
                byte[] szContainerList = new byte[pulSize];
                Rtn = LMSKFApi.SKF_EnumContainer(phApplication, szContainerList, ref pulSize);
                if (!Ok("枚举容器失败")) return false;
                szContainer = Regex.Split(Encoding.UTF8.GetString(szContainerList), "\0")[0];
                Rtn = LMSKFApi.SKF_OpenContainer(phApplication, new StringBuilder(szContainer), ref phContainer);
                return Ok("打开容器失败");
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The certificate (bSignFlag chooses which) of the open container, DER.
        /// </summary>
        internal bool SKF_ExportCertificate(ref byte[] outpbCert)
        {
            byte[] pbCert = new byte[0x1000];
            uint pulCert = 0x1000;
            Rtn = LMSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, pbCert, ref pulCert);
            if (!Ok("导出证书失败")) return false;
            outpbCert = new byte[pulCert];
            Array.Copy(pbCert, 0, outpbCert, 0, pulCert);
            return true;
        }

        /// <summary>
        /// The public key blob (bSignFlag chooses which) of the open container, and its name; null on failure.
        /// </summary>
        internal byte[] SKF_ExportPublicKey(ref string containerName)
        {
            byte[] pbPubKeyBLOB = new byte[1024];
            uint pulBlobLen = 1024;
            Rtn = LMSKFApi.SKF_ExportPublicKey(phContainer, bSignFlag, pbPubKeyBLOB, ref pulBlobLen);
            if (!Ok("导出公钥失败")) return null;
            containerName = szContainer;
            byte[] PublicBLOB = new byte[pulBlobLen];
            Array.Copy(pbPubKeyBLOB, 0, PublicBLOB, 0, pulBlobLen);
            return PublicBLOB;
        }

        /// <summary>
        /// Digest (ulAlgID 1 = SM3) on the device. With bPretreatment the SM2 preprocessing comes first:
        /// Z of the public key blob (4-byte bit length, 64-byte X, 64-byte Y) and the default user ID
        /// "1234567812345678". Returns null after logging on any failure.
        /// </summary>
        internal byte[] Digest(byte[] data, byte[] pbPubKeyBLOB, uint ulAlgID, ref uint pulHashLen, bool bPretreatment)
        {
            try
            {
                uint phHash = 0;
                if (bPretreatment)
                {
                    var eccPublickeyLM = new LMSKFApi.Struct_ECCPUBLICKEYBLOB { BitLen = 256, XCoordinate = new byte[64], YCoordinate = new byte[64] };
                    Array.Copy(pbPubKeyBLOB, 4, eccPublickeyLM.XCoordinate, 0, 64);
                    Array.Copy(pbPubKeyBLOB, 68, eccPublickeyLM.YCoordinate, 0, 64);
                    byte[] szUserID = Encoding.UTF8.GetBytes("1234567812345678");
                    Rtn = LMSKFApi.SKF_DigestInit(phDev, ulAlgID, ref eccPublickeyLM, szUserID, Convert.ToUInt32(szUserID.Length), ref phHash);
                }
                else
                {
                    Rtn = LMSKFApi.SKF_DigestInit(phDev, ulAlgID, null, null, 0, ref phHash);
                }
                if (!Ok("SKF_DigestInit")) return null;
                byte[] result = new byte[pulHashLen];
                Rtn = LMSKFApi.SKF_Digest(phHash, data, Convert.ToUInt32(data.Length), result, ref pulHashLen);
                return Ok("SKF_Digest") ? result : null;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Signs with the container's SM2 key (bSignFlag chooses which): the SM3 digest of pbData
        /// (bSM3Digest; with bPretreatment the SM2 preprocessing as in Digest), or else the first 32 bytes
        /// of pbData as the digest. Returns DER SEQUENCE { r, s } and the certificate through outpbCert;
        /// null after logging on any failure.
        /// </summary>
        internal byte[] Asn1SignByKey(string keyPin, byte[] pbData, ref byte[] outpbCert, bool bSM3Digest, bool bPretreatment)
        {
            try
            {
                if (!SKF_OpenContainer(keyPin) || !SKF_ExportCertificate(ref outpbCert)) return null;
                uint pulHashLen = 32;
                byte[] hashData = pbData;
                if (bSM3Digest)
                {
                    string containerName = null;
                    hashData = Digest(pbData, bPretreatment ? SKF_ExportPublicKey(ref containerName) : null, LMSKFApi.SGD_SM3, ref pulHashLen, bPretreatment);
                    if (hashData == null) return null;
                }
                var signData = new LMSKFApi.Struct_ECCSIGNATUREBLOB();
                Rtn = LMSKFApi.SKF_ECCSignDataEx(phContainer, bSignFlag, hashData, pulHashLen, ref signData);
                if (!Ok("SKF_ECCSignDataEx")) return null;
                return new DerSequence(new DerInteger(new BigInteger(1, signData.r)), new DerInteger(new BigInteger(1, signData.s))).GetEncoded();
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// true when the last SKF call succeeded; otherwise logs what failed with its code.
        /// </summary>
        bool Ok(string what)
        {
            if (Rtn == LMSKFApi.SAR_OK) return true;
            Globals.logger.Error(what + ":" + Rtn.ToString("x8"));
            return false;
        }
    }
}
