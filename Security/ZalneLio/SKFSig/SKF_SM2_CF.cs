/*
 * Signs data with an SM2 key held on a token reached through the SKF_ device API. It returns the
 * signature in one of three forms: raw r followed by s, hex DER of r and s, or a Base64 CMS-style
 * SignedData. GetBLOBSignMsgBySM2KeyCFCA drives each signature: it enumerates and connects the
 * device, opens the first application, verifies the PIN, opens the first container, exports the
 * signing certificate, hashes the input on the device through GetBtsSM3, then signs that digest.
 * The device, application and container handles and the last status code live in instance fields
 * that these methods share. The hashing step therefore works only while that sequence holds the
 * handles open, and its finally block closes them and resets them to zero. The three wrappers
 * differ only in how they encode the returned r and s.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Pridevio.Entities;
using SKF_.NET;

namespace ZalneLio.SKFSig
{
    /// <summary>
    /// One instance holds one device session at a time, because every handle and status value is an
    /// instance field reused across calls.
    /// </summary>
    class SKF_SM2_CF
    {
        //枚举设备，接口返回前一次操作的结果;0x0000000A  设备未找到
        StringBuilder szNameList = new StringBuilder(256);
        uint pulSize = 256;//返回的szNameList的长度
        //枚举应用，接口返回前一次操作的结果;0x0000000A  设备未找到
        byte[] szAppName = new byte[1024];
        /// <summary>
        /// Passed by ref to the application enumeration, so whatever length the device writes back
        /// stays in this field for later calls on the same instance.
        /// </summary>
        uint pulSizeApp = 1024;//返回的szAppName的长度
        uint pulBlobLen = 2048;//证书文件

        /// <summary>
        /// Status of the most recent SKF_ call; zero means success, and each nonzero value checked
        /// here becomes an exception or a log entry.
        /// </summary>
        uint Rtn;
        uint phDev;//设备句柄
        uint phApplication;//应用句柄
        /// <summary>
        /// Public key blob given to the preprocessed digest init; the digest methods overwrite its
        /// bit length and coordinates from the container's exported key whenever
        /// DigestSm2Pretreatment is 1.
        /// </summary>
        SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB eccPublickeyCFCA = new SKF_.NET.CFSKFApi.Struct_ECCPUBLICKEYBLOB();

        uint phContainer;//容器句柄

        /// <summary>
        /// Runs the same steps as GetBtsSM3 and returns a 32-byte digest computed on the device.
        /// With DigestSm2Pretreatment 1 it uses SM2 preprocessing from the container's public key
        /// and a fixed user ID; otherwise it hashes plainly.
        /// </summary>
        internal byte[] GetBtsSM3_CFCA(byte[] data, ref uint pulHashLen, uint DigestSm2Pretreatment = 0)
        {
            // phDev is nonzero only while GetBLOBSignMsgBySM2KeyCFCA holds the device open,
            // because its finally block resets it to zero.
            if (phDev == 0) throw new Exception("没连接到设备");
            byte[] szUserID = System.Text.Encoding.UTF8.GetBytes("1234567812345678");
            uint phHash = 0;

            if (DigestSm2Pretreatment == 1)
            {
                //参数:DigestSm2Pretreatment控制是否需要公钥才调用
                if (phContainer == 0) throw new Exception("打开容器失败");

                byte[] pucPublicKey = new byte[1024];
                uint puiPublicKeyLen = Convert.ToUInt32(pucPublicKey.Length);
                // puiPublicKeyLen goes in as the 1024-byte buffer capacity and comes back as the
                // exported blob's length.
                Rtn = CFSKFApi.SKF_ExportPublicKey(phContainer, true, pucPublicKey, ref puiPublicKeyLen);//这个公钥8000服务单号9245612
                if (Rtn != 0) throw new Exception(Rtn + "导出公钥失败");

                byte[] pKey = new byte[puiPublicKeyLen];
                System.Array.Copy(pucPublicKey, 0, pKey, 0, puiPublicKeyLen);
                string sPublicKey = Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(pKey);

                //BLOB 里的 publickey
                eccPublickeyCFCA.BitLen = 256;
                // The blob is read as a 4-byte header followed by 64 bytes of X and 64 bytes of Y,
                // so it must be at least 132 bytes or Array.Copy throws; for a 132-byte blob, X is
                // bytes 4–67 and Y is bytes 68–131.
                byte[] pXCoordinate = new byte[64];
                System.Array.Copy(pKey, 4, pXCoordinate, 0, 64);//第二段公钥为X坐标
                byte[] pYCoordinate = new byte[64];
                System.Array.Copy(pKey, 4 + 64, pYCoordinate, 0, 64);//第三段公钥为Y坐标
                eccPublickeyCFCA.XCoordinate = pXCoordinate;
                eccPublickeyCFCA.YCoordinate = pYCoordinate;

                //参考usbkeySKF规定的初始化杂凑，调用时需传入证书公钥和证书信息作为user id
                Rtn = CFSKFApi.SKF_DigestInit(phDev, 1/*用法1是签名2是验证*/, ref eccPublickeyCFCA, szUserID, Convert.ToUInt32(szUserID.Length), ref phHash);
                if (Rtn != 0) throw new Exception(Rtn + "初始化失败");
            }
            else
            {
                //没有公钥
                Rtn = CFSKFApi.SKF_DigestInit(phDev, 1, null, null, 0, ref phHash);
                if (Rtn != 0) throw new Exception(Rtn + "初始化失败");
            }

            // pulHashLen is passed by ref, so the device call can report the digest length back to
            // the caller through it.
            byte[] pHashData = new byte[32];

            // Inputs over 1024 bytes go through Update then Final; for example, 1025 bytes takes
            // this path, while exactly 1024 bytes uses the one-shot SKF_Digest below.
            if (data.Length > 1024)
            {
                //长数据调用更新摘要
                Rtn = CFSKFApi.SKF_DigestUpdate(phHash, data, Convert.ToUInt32(data.Length));
                if (Rtn != 0) throw new Exception(Rtn + "更新摘要失败");
                //计算摘要HASH
                Rtn = CFSKFApi.SKF_DigestFinal(phHash, pHashData, ref pulHashLen);
                if (Rtn != 0) throw new Exception(Rtn + "最终摘要失败");
                return pHashData;
            }
            else if (data.Length <= 1024)
            {
                //短数据调用摘要
                Rtn = CFSKFApi.SKF_Digest(phHash, data, Convert.ToUInt32(data.Length), pHashData, ref pulHashLen);
                if (Rtn != 0) throw new Exception(Rtn + "短数据摘要失败");
                return pHashData;
            }

            return null;
        }

        /// <summary>
        /// GetBLOBSignMsgBySM2KeyCFCA calls this with DigestSm2Pretreatment 1 while the device and
        /// container handles are open, and the digest it returns is the value that gets signed.
        /// </summary>
        internal byte[] GetBtsSM3(byte[] data, ref uint pulHashLen, uint DigestSm2Pretreatment = 0)
        {
            if (phDev == 0) throw new Exception("没连接到设备");
            byte[] szUserID = System.Text.Encoding.UTF8.GetBytes("1234567812345678");
            uint phHash = 0;

            // Mode 1 needs an open container because the public key is exported from it; any other
            // value initialises the hash without a key or user ID.
            if (DigestSm2Pretreatment == 1)
            {
                //参数:DigestSm2Pretreatment控制是否需要公钥才调用
                if (phContainer == 0) throw new Exception("打开容器失败");

                byte[] pucPublicKey = new byte[1024];
                uint puiPublicKeyLen = Convert.ToUInt32(pucPublicKey.Length);
                Rtn = CFSKFApi.SKF_ExportPublicKey(phContainer, true, pucPublicKey, ref puiPublicKeyLen);//这个公钥8000服务单号9245612
                if (Rtn != 0) throw new Exception(Rtn + "导出公钥失败");

                byte[] pKey = new byte[puiPublicKeyLen];
                System.Array.Copy(pucPublicKey, 0, pKey, 0, puiPublicKeyLen);
                string sPublicKey = Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(pKey);

                //BLOB 里的 publickey
                eccPublickeyCFCA.BitLen = 256;
                byte[] pXCoordinate = new byte[64];
                System.Array.Copy(pKey, 4, pXCoordinate, 0, 64);//第二段公钥为X坐标
                byte[] pYCoordinate = new byte[64];
                System.Array.Copy(pKey, 4 + 64, pYCoordinate, 0, 64);//第三段公钥为Y坐标
                eccPublickeyCFCA.XCoordinate = pXCoordinate;
                eccPublickeyCFCA.YCoordinate = pYCoordinate;

                //参考usbkeySKF规定的初始化杂凑，调用时需传入证书公钥和证书信息作为user id
                Rtn = CFSKFApi.SKF_DigestInit(phDev, 1/*用法1是签名2是验证*/, ref eccPublickeyCFCA, szUserID, Convert.ToUInt32(szUserID.Length), ref phHash);
                if (Rtn != 0) throw new Exception(Rtn + "初始化失败");
            }
            else
            {
                //没有公钥
                Rtn = CFSKFApi.SKF_DigestInit(phDev, 1, null, null, 0, ref phHash);
                if (Rtn != 0) throw new Exception(Rtn + "初始化失败");
            }

            byte[] pHashData = new byte[32];

            // The split at 1024 bytes matches GetBtsSM3_CFCA; both paths fill the same 32-byte
            // buffer and return it.
            if (data.Length > 1024)
            {
                //长数据调用更新摘要
                Rtn = CFSKFApi.SKF_DigestUpdate(phHash, data, Convert.ToUInt32(data.Length));
                if (Rtn != 0) throw new Exception(Rtn + "更新摘要失败");
                //计算摘要HASH
                Rtn = CFSKFApi.SKF_DigestFinal(phHash, pHashData, ref pulHashLen);
                if (Rtn != 0) throw new Exception(Rtn + "最终摘要失败");
                return pHashData;
            }
            else if (data.Length <= 1024)
            {
                //短数据调用摘要
                Rtn = CFSKFApi.SKF_Digest(phHash, data, Convert.ToUInt32(data.Length), pHashData, ref pulHashLen);
                if (Rtn != 0) throw new Exception(Rtn + "短数据摘要失败");
                return pHashData;
            }

            return null;
        }

        /// <summary>
        /// Builds a DER SEQUENCE holding an algorithm OID and a [0]-tagged SignedData-style body,
        /// then returns it Base64-encoded. The body carries the certificate and one signer info
        /// with issuer, serial number, algorithm identifiers and the DER-encoded r and s.
        /// Exceptions from the signing call are not caught here.
        /// </summary>
        internal string GetBase64SignMsgBySM2KeyCFCA(byte[] hashData, string keyPin)
        {
            CFSKFApi.Struct_ECCSIGNATUREBLOB signedValue = new CFSKFApi.Struct_ECCSIGNATUREBLOB();

            string szEncryptionSignAlg_OID = "1.2.156.10197.6.1.4.2.2";//sm3WithSM2
            string szSM3AlgId = "1.2.156.10197.1.401";//sm3
            string szSM3RealAlgId = "1.2.156.10197.6.1.4.2.1";//sm3Real
            string szCMSEncryptDataType = "1.2.156.10197.1.301.1";//签名数据:d-data

            //签名:服务单号9066196：目前没有找到返回PEM格式BASE64签名结果的方法
            byte[] cert_data = null;
            // The call also yields the raw certificate bytes, which are parsed and embedded below.
            signedValue = GetBLOBSignMsgBySM2KeyCFCA(hashData, keyPin, out cert_data);

            // The outer sequence starts with the algorithm OID, and the [0]-tagged body is
            // appended at the end.
            Asn1EncodableVector cmsEvpSignVector = new Asn1EncodableVector(new Asn1Encodable[0]);
            cmsEvpSignVector.Add(new Asn1Encodable[] { new DerObjectIdentifier(szEncryptionSignAlg_OID) });//签名算法标识

            Asn1EncodableVector encryptSignedDataSetVector = new Asn1EncodableVector(new Asn1Encodable[0]);
            // Body fields are added in this order: version, digest algorithm set, content-type
            // sequence, [0] certificate, signer info set.
            encryptSignedDataSetVector.Add(new Asn1Encodable[] { new DerInteger(1) });//版本

            Asn1EncodableVector algIdVector = new Asn1EncodableVector(new Asn1Encodable[0]);
            algIdVector.Add(new Asn1Encodable[] { new DerObjectIdentifier(szSM3AlgId) });
            algIdVector.Add(new Asn1Encodable[] { DerNull.Instance });
            encryptSignedDataSetVector.Add(new Asn1Encodable[] { new DerSet((Asn1Encodable)new DerSequence(algIdVector)) });//杂凑算法标识symmetricAlgIdentifier

            Asn1EncodableVector algMsgVector = new Asn1EncodableVector(new Asn1Encodable[0]);
            algMsgVector.Add(new Asn1Encodable[] { new DerObjectIdentifier(szSM3RealAlgId) });
            encryptSignedDataSetVector.Add(new Asn1Encodable[] { new DerSequence(algMsgVector) });

            //CMS签名数据原文
            Asn1Object signedDataPkcs7 = Asn1Object.FromByteArray(cert_data);
            // The parsed certificate is placed as the [0]-tagged certificates field;
            // Asn1Object.FromByteArray above throws if cert_data is not valid ASN.1.
            encryptSignedDataSetVector.Add(new Asn1Encodable[] { new DerTaggedObject(0, signedDataPkcs7) });

            //CMS签名值set
            Asn1EncodableVector signerInfo = new Asn1EncodableVector(new Asn1Encodable[0]);
            // Signer info order: version, issuer and serial, digest algorithm, signature
            // algorithm, then the signature octet string.
            signerInfo.Add(new Asn1Encodable[] { new DerInteger(1) });//cms签名者信息.版本
            Asn1EncodableVector dsigndata = new Asn1EncodableVector(new Asn1Encodable[0]);

            //root and father
            Asn1Sequence pkcs7 = Asn1Sequence.GetInstance((Asn1Sequence.GetInstance(signedDataPkcs7)[0]));
            // pkcs7 is the certificate's first element, the TBSCertificate; with its explicit
            // version at index 0, index 1 is the serial number and index 3 is the issuer name.
            Asn1Sequence root_issuer = Asn1Sequence.GetInstance(pkcs7[3]);

            DerInteger user_serial_num = DerInteger.GetInstance(pkcs7[1]);

            dsigndata.Add(new Asn1Encodable[] { root_issuer });
            dsigndata.Add(new Asn1Encodable[] { user_serial_num });
            signerInfo.Add(new Asn1Encodable[] { new DerSequence(dsigndata) });//签名者证书标识issueAndSerialNumber

            Asn1EncodableVector algSignDigestVector = new Asn1EncodableVector(new Asn1Encodable[0]);
            algSignDigestVector.Add(new Asn1Encodable[] { new DerObjectIdentifier(szSM3AlgId) });
            algSignDigestVector.Add(new Asn1Encodable[] { DerNull.Instance });
            signerInfo.Add(new Asn1Encodable[] { new DerSequence(algSignDigestVector) });//杂凑算法标识

            Asn1EncodableVector algSignEncDigestVector = new Asn1EncodableVector(new Asn1Encodable[0]);
            algSignEncDigestVector.Add(new Asn1Encodable[] { new DerObjectIdentifier(szCMSEncryptDataType) });
            algSignEncDigestVector.Add(new Asn1Encodable[] { DerNull.Instance });
            signerInfo.Add(new Asn1Encodable[] { new DerSequence(algSignEncDigestVector) });//签名算法标识

            Asn1EncodableVector rsVec = new Asn1EncodableVector(new Asn1Encodable[0]);
            // r and s are read as signed big-endian bytes here, with no Abs step, so a leading
            // byte of 0x80 or above yields a negative INTEGER.
            BigInteger r = new BigInteger(signedValue.r);
            BigInteger s = new BigInteger(signedValue.s);
            rsVec.Add(new Asn1Encodable[] { new DerInteger(r) });
            rsVec.Add(new Asn1Encodable[] { new DerInteger(s) });
            Byte[] signdata = null;

            MemoryStream bOut = null;
            Asn1OutputStream dOut = null;
            try
            {
                // The DER bytes are copied out inside the inner using, before either stream is
                // disposed; if encoding throws, the catch only closes the streams and execution
                // continues with signdata still null.
                using (bOut = new MemoryStream())
                {
                    using (dOut = Asn1OutputStream.Create(bOut))
                    {
                        dOut.WriteObject(new DerSequence(rsVec));
                        if (bOut != null)
                            signdata = (Byte[])bOut.ToArray();
                    }

                }
            }
            catch
            {
                try { dOut.Close(); } catch { }
                try { bOut.Close(); } catch { }
            }


            signerInfo.Add(new Asn1Encodable[] { new DerOctetString(signdata) });//签名值encryptedDigest 

            // The single signer info is wrapped in a SET and appended after the certificate.
            encryptSignedDataSetVector.Add(new Asn1Encodable[] { new DerSet((Asn1Encodable)new DerSequence(signerInfo)) });

            //外层是CMS，没有附加
            cmsEvpSignVector.Add(new Asn1Encodable[] { new DerTaggedObject(0, new DerSequence(encryptSignedDataSetVector)) });

            //文档签名完成，写入bead signmsg
            Byte[] v = null;
            MemoryStream vOut = null;
            Asn1OutputStream vAsnOut = null;
            // Same encoding pattern as above; if writing fails, v stays null and
            // Convert.ToBase64String throws ArgumentNullException.
            try
            {
                using (vOut = new MemoryStream())
                {
                    using (vAsnOut = Asn1OutputStream.Create(vOut))
                    {
                        vAsnOut.WriteObject(new DerSequence(cmsEvpSignVector));
                        if (vOut != null)
                            v = (Byte[])vOut.ToArray();
                    }

                }
            }
            catch
            {
                try { vAsnOut.Close(); } catch { }
                try { vOut.Close(); } catch { }
            }

            return Convert.ToBase64String(v);
        }

        /// <summary>
        /// Signs through GetBLOBSignMsgBySM2KeyCFCA and returns the DER SEQUENCE of INTEGER r and
        /// INTEGER s as lowercase hex, with the certificate bytes in cerbts. Any exception is
        /// logged and turns into a null return.
        /// </summary>
        internal string GetHexSignMsgBySM2KeyCFCA(byte[] hashData, string keyPin, out byte[] cerbts)
        {
            CFSKFApi.Struct_ECCSIGNATUREBLOB signedValue = new CFSKFApi.Struct_ECCSIGNATUREBLOB();

            cerbts = null;
            //签名:服务单号9066196：目前没有找到返回PEM格式BASE64签名结果的方法
            try
            {
                signedValue = GetBLOBSignMsgBySM2KeyCFCA(hashData, keyPin, out cerbts);

                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                    return null;
                }


                //r,s为 签名后的参数；r,s的类型为：INTEGER类型；且r,s可能是负数，r,s为负数时，不满足256位的数据长度要求，所以需要取绝对值；
                //但必须知道：真实的SM2签名结果值，正负号不属于r,s的一部分；且使用OpenSSL相关库（pem2asn1等）验证时，正负号并不影响结果

                byte[] bts_r = signedValue.r;
                byte[] bts_s = signedValue.s;

                //确保r，s均为非负数，去掉负数的正负标志
                BigInteger bInt_r = new BigInteger(bts_r);
                bInt_r = bInt_r.Abs();
                BigInteger bInt_s = new BigInteger(bts_s);
                bInt_s = bInt_s.Abs();

                //拼签名BLOB结构
                Asn1EncodableVector rsVec = new Asn1EncodableVector(new Asn1Encodable[0]);
                rsVec.Add(new Asn1Encodable[] { new DerInteger(bInt_r) });
                rsVec.Add(new Asn1Encodable[] { new DerInteger(bInt_s) });
                Byte[] signdata = null;

                MemoryStream bOut = null;
                Asn1OutputStream dOut = null;
                try
                {
                    using (bOut = new MemoryStream())
                    {
                        using (dOut = Asn1OutputStream.Create(bOut))
                        {
                            dOut.WriteObject(new DerSequence(rsVec));
                            if (bOut != null)
                                signdata = (Byte[])bOut.ToArray();
                        }
                    }
                }
                catch
                {
                    try { dOut.Close(); } catch { }
                    try { bOut.Close(); } catch { }
                }
                // Hex.ToHexString emits two lowercase characters per byte, so, for example, a
                // 70-byte DER sequence gives a 140-character string.
                return Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(signdata);

            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
        }

        //SKF标准的api函数
        public CFSKFApi.Struct_ECCSIGNATUREBLOB GetBLOBSignMsgBySM2KeyCFCA(byte[] hashData, string keyPin, out byte[] certbts)
        {
            CFSKFApi.Struct_ECCSIGNATUREBLOB signedValue = new CFSKFApi.Struct_ECCSIGNATUREBLOB();

            certbts = null;

            // Each call runs the whole session from enumeration to signing; nothing opened here is
            // reused by a later call.
            try
            {
                //枚举设备
                Rtn = CFSKFApi.SKF_EnumDev(true, null, ref pulSize);//第一次返回szNameList的长度
                if (Rtn != 0) throw new Exception("枚举设备失败:" + Rtn.ToString("x8"));
                // The first EnumDev call, with a null buffer, only reports the needed size in
                // pulSize; the builder is sized from it before the second call fills it.
                szNameList = new StringBuilder(Convert.ToInt32(pulSize));
                Rtn = CFSKFApi.SKF_EnumDev(true, szNameList, ref pulSize);//统一每次都进行枚举设备
                if (Rtn != 0) throw new Exception("枚举设备失败:" + Rtn.ToString("x8"));

                // The connect call takes whatever text the enumeration left in szNameList.
                Rtn = CFSKFApi.SKF_ConnectDev(szNameList.ToString(), ref phDev);
                if (Rtn != 0) throw new Exception("连接设备失败:" + Rtn.ToString("x8"));

                Rtn = CFSKFApi.SKF_EnumApplication(phDev, szAppName, ref pulSizeApp);
                if (Rtn != 0) throw new Exception("枚举应用失败:" + Rtn.ToString("x8"));
                // Splitting on the NUL character and taking element 0 keeps only the first
                // application name; a buffer holding A, NUL, B, NUL, NUL yields A.
                string szAppName_str = Regex.Split(Encoding.UTF8.GetString(szAppName), @"\0", RegexOptions.IgnoreCase)[0].ToString();

                Rtn = CFSKFApi.SKF_OpenApplication(phDev, szAppName_str, ref phApplication);
                if (Rtn != 0) throw new Exception("打开应用失败:" + Rtn.ToString("x8"));

                //验证PIN一般都是用户的，测试证书一样是公安部USBKey测试证书的默认用户口令;
                //手动验证一下，测试控件的时候需要手动边界输入框内容
                StringBuilder userPIN = new StringBuilder(keyPin);
                uint puiRetryCount = 10;
                // puiRetryCount starts at 10 and is passed by ref, so the device can write back
                // the remaining tries; a nonzero status aborts before any container is opened.
                Rtn = CFSKFApi.SKF_VerifyPIN(phApplication, 1, userPIN, ref puiRetryCount);//0x9841:口令错误
                if (Rtn != 0) throw new Exception("登录Upin失败:" + Rtn.ToString("x8"));
                //取容器
                byte[] szContainerName = new byte[1024];
                // Uses the same size-then-fill pattern as EnumDev and reuses the pulSize field;
                // the array is reallocated to the reported size, and only the first container name
                // is opened.
                Rtn = CFSKFApi.SKF_EnumContainer(phApplication, null, ref this.pulSize);
                if (Rtn != 0) throw new Exception("枚举容器失败:" + Rtn.ToString("x8"));
                szContainerName = new byte[Convert.ToInt32(pulSize)];
                Rtn = CFSKFApi.SKF_EnumContainer(phApplication, szContainerName, ref this.pulSize);
                if (Rtn != 0) throw new Exception("枚举容器失败:" + Rtn.ToString("x8"));
                string szContainerName_str = Regex.Split(Encoding.UTF8.GetString(szContainerName), @"\0", RegexOptions.IgnoreCase)[0].ToString();
                StringBuilder getContainerName = new StringBuilder();
                getContainerName.Append(szContainerName_str);
                Rtn = CFSKFApi.SKF_OpenContainer(phApplication, getContainerName, ref phContainer);
                if (Rtn != 0) throw new Exception("打开容器失败:" + Rtn.ToString("x8"));

                //导出（签名）证书，挪到signMsg方法内，需传参证书
                //服务单号8698335:用户签名suat get cert 接口传参boolean类型
                bool bSignFlag = true;
                // puiCertLen comes back as the real certificate length; the copy below trims the
                // 4096-byte buffer to it, and the trimmed array becomes the certbts out value.
                byte[] pucCert = new byte[4096];
                uint puiCertLen = 4096;
                Rtn = CFSKFApi.SKF_ExportCertificate(phContainer, bSignFlag, pucCert, ref puiCertLen);
                if (Rtn != 0) throw new Exception("导出证书:" + Rtn.ToString("x8"));

                //PFX证书--byte数组--UTF-8编码格式的一维数组，参数为出参
                byte[] pucPFX = new byte[puiCertLen];
                Array.Copy(pucCert, 0, pucPFX, 0, puiCertLen);
                certbts = pucPFX;
                string sPfx = Convert.ToBase64String(pucPFX);

                //byte[]--Base64--X509Certificate2 证书数据作为签名时的杂凑算法初始化参数
                X509Certificate2 signerCert = new X509Certificate2(pucPFX);
                System.Console.WriteLine(signerCert);

                // GetBtsSM3 must run here, before the finally block closes the handles, because
                // mode 1 needs both phDev and phContainer; it hashes hashData again on the device,
                // and that digest is what gets signed.
                uint pulHashLen = 64;
                byte[] pHashData = GetBtsSM3(hashData, ref pulHashLen, 1);

                //数字签名
                Rtn = CFSKFApi.SKF_ECCSignData(phContainer, pHashData, pulHashLen, ref signedValue);

                // A nonzero status from the sign call becomes an exception, so a normal return
                // leaves Rtn at zero.
                if (Rtn != 0)
                {
                    throw new Exception("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                }

                return signedValue;
            }
            finally
            {
                //关闭本次调用打开的句柄
                if (phContainer != 0) { CFSKFApi.SKF_CloseContainer(phContainer); phContainer = 0; }
                // With the container close above, the handles close in reverse order of opening
                // and are reset to zero even when a step threw, so later digest calls fail the
                // phDev check.
                if (phApplication != 0) { CFSKFApi.SKF_CloseApplication(phApplication); phApplication = 0; }
                if (phDev != 0) { CFSKFApi.SKF_DisConnectDev(phDev); phDev = 0; }
            }
        }

        /// <summary>
        /// Signs through GetBLOBSignMsgBySM2KeyCFCA and returns the bytes of r followed directly by
        /// those of s, with no ASN.1 wrapping; errors are logged and give null.
        /// </summary>
        internal byte[] SignMsgBySM2KeyCFCA(byte[] hashData, string keyPin, out byte[] cerbts)
        {
            CFSKFApi.Struct_ECCSIGNATUREBLOB signedValue = new CFSKFApi.Struct_ECCSIGNATUREBLOB();
            
            cerbts = null;
            try
            {
                signedValue = GetBLOBSignMsgBySM2KeyCFCA(hashData, keyPin, out cerbts);

                if (Rtn != 0)
                {
                    Globals.logger.Error("SKF_ECCSignDataex:" + Rtn.ToString("x8"));
                    return null;
                }

                //r,s为 签名后的参数；r,s的类型为：INTEGER类型；且r,s可能是负数，r,s为负数时，不满足256位的数据长度要求，所以需要取绝对值；
                //但必须知道：真实的SM2签名结果值，正负号不属于r,s的一部分；且使用OpenSSL相关库（pem2asn1等）验证时，正负号并不影响结果
                byte[] bts_r = signedValue.r;
                byte[] bts_s = signedValue.s;

                // s starts at offset bts_r.Length, so the output length is the sum of both array
                // lengths; for example, two 32-byte values give a 64-byte array.
                byte[] bsm2Signature = new byte[bts_r.Length + bts_s.Length];
                Buffer.BlockCopy(bts_r, 0, bsm2Signature, 0, bts_r.Length);
                Buffer.BlockCopy(bts_s, 0, bsm2Signature, bts_r.Length, bts_s.Length);

                return bsm2Signature;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
        }
    }
}
