/*
 * Builds, caches and parses version 4 national-standard electronic seal structures, encoded as DER
 * with BouncyCastle. GetESealKey reads the signer certificate and the seal images from the key. It
 * turns each image into a signed seal through MakeGBSealV4 and caches the Base64 results in
 * PridevioEUkey.GBSes, keyed by seal ID. MakeGBSealV4 assembles the header, property, picture and
 * seal-info sequences with the Get* helpers, signs the encoded seal info with a maker certificate
 * loaded from PFX data, and wraps everything in the outer seal sequence. GetTbsSign and GetSeSign
 * build the to-be-signed and final signature sequences that GBSign fills in, and the Parse*
 * methods decode stored data back into typed objects.
 */
using System;
using System.Collections.Generic;

using Pridevio.BLL;
using Pridevio.Entities;
using Pridevio.Utils.NLog;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Pridevio.GBS.Ses.V4;
using Pridevio.Security;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using Org.BouncyCastle.X509;

namespace Pridevio.GBS
{
    internal class GBESe
    {
        static NLogger logger = NLogger.GetInstance();

        /// <summary>
        /// 获取印章信息
        /// </summary>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        internal static Dictionary<string, string> GetESealKey(string keyPin)
        {
            // The shared cache on PridevioEUkey is the only state here. When it is already
            // non-empty, the key is not read at all and the cached map is returned, whatever
            // keyPin is passed.
            var eSealKey = PridevioEUkey.GBSes;
            if (eSealKey == null)
            {
                eSealKey = new Dictionary<string, string>();
            }
            // An empty map, whether freshly created or cached empty, triggers a rebuild. The cache
            // is written back only after the image read succeeds, so a failed certificate or image
            // read leaves GBSes untouched and returns the empty map.
            if (eSealKey.Count == 0)
            {
                byte[] signerCert = null;
                // The signer certificate comes back as Base64 text in ret.Result; Code "0" means
                // success for this call and for the image call below.
                var ret = new PRIDEVIOUnion().GetCertRawData(false);
                logger.Error("GetCertRawData" + ret.Code);
                if (ret.Code == "0")
                {
                    //獲取簽名證書
                    signerCert = Convert.FromBase64String(ret.Result.ToString());

                    //获取所有图片
                    var util = new Cores.ZalneLio(Entities.UtcEnums.SealSignType.SKF);
                    // ret is reused for the image call, so the error branch further down reports
                    // this call's message, not the certificate call's.
                    ret = util.GetSealImageUni(keyPin, "", false);
                    logger.Error("GetSealImageUni" + ret.Code);
                    if (ret.Code == "0")
                    {
                        var list = ret.Result as List<privedor.SealValue>;
                        if (list != null && list.Count > 0)
                        {
                            foreach (var d in list)
                            {
                                // A seal ID is the key ID with NUL characters stripped, followed
                                // by the image's id. Two images with the same id would produce the
                                // same key, and Dictionary.Add would throw.
                                string sealId = PridevioEUkey.KeyId.Replace("\0", "") + d.id;
                                //生成国标印章
                                var mE = MakeGBSealV4(sealId, d.id, signerCert, Convert.FromBase64String(d.value.ToString()));
                                eSealKey.Add(sealId, GBUtil.ByteToBase64(mE));
                            }
                        }

                        // This is stored even when the image list is empty, so a key with no
                        // images caches an empty map and is rebuilt on the next call.
                        PridevioEUkey.GBSes = eSealKey;
                        // The PIN used for this build is kept alongside the cache.
                        PridevioEUkey.VerifyedPin = keyPin;
                    }
                    else
                    {
                        logger.Error("GetSealImageUni:" + ret.Message);
                    }
                }
                else
                {
                    logger.Error("GetCertRawData:" + ret.Message);
                }
            }
            return eSealKey;
        }

        /// <summary>
        /// 得到指定的印章的Base64内容
        /// </summary>
        /// <param name="keyPin"></param>
        /// <param name="sealId"></param>
        /// <returns></returns>
        internal static string GetESealKey(string keyPin, string sealId)
        {
            // This goes through the cached lookup, so asking for one seal may trigger a full
            // rebuild from the key. An unknown ID yields an empty string, not null.
            var dics = GetESealKey(keyPin);
            if (dics != null && dics.Count > 0 && dics.ContainsKey(sealId))
            {
                return dics[sealId];
            }
            return string.Empty;
        }

        /// <summary>
        /// 解析出国标印章V4
        /// </summary>
        /// <param name="sealData"></param>
        /// <returns></returns>
        internal static SeSeal ParseGBSealV4(string sealData)
        {
            // Expects the Base64 text of a DER-encoded seal, such as the values cached by
            // GetESealKey.
            return SeSeal.GetInstance(GBUtil.Base64ToByte(sealData));
        }

        internal static SeSeal ParseGBSealV4(byte[] sealData)
        {
            return SeSeal.GetInstance(sealData);
        }
        /// <summary>
        /// 解析出国标签章V4
        /// </summary>
        /// <param name="signData"></param>
        /// <returns></returns>
        internal static SeSign ParseGBSignV4(string signData)
        {
            return SeSign.GetInstance(GBUtil.Base64ToByte(signData));
        }

        /// <summary>
        /// 解析出签章SET部分
        /// </summary>
        /// <param name="tbsSignData"></param>
        /// <returns></returns>
        internal static TbsSign ParseGBTbsSignV4(DerSequence tbsSignData)
        {
            return TbsSign.GetInstance(tbsSignData);
        }

        /// <summary>
        /// 获取制章证书
        /// </summary>
        /// <param name="sealMakeCert"></param>
        /// <returns></returns>
        internal static X509Certificate2 GetMakeCert(byte[] sealMakeCert)
        {
            // Loads the maker certificate together with its private key from PFX bytes, using a
            // fixed password, with the key marked exportable.
            return new X509Certificate2(sealMakeCert, "PFX_PASSWORD_PLACEHOLDER", X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// 制作国标印章 V4
        /// </summary>
        /// <param name="sealId">印章编号，以标识一个唯一的印章，同一印章必须在多次印章转换中始终一致</param>
        /// <param name="sealType">印章类型</param>
        /// <param name="sealName">印章名称</param>
        /// <param name="signerCertType">个人印章持有者证书类型</param>
        /// <param name="signerCert">个人印章持有者证书数据</param>
        /// <param name="sealMakeCert">印章数据提供者的证书数据，以PFX格式提供</param>
        /// <param name="sealMakeTime">印章数据提供时间</param>
        /// <param name="imgType">印章图片类型</param>
        /// <param name="imgSize">印章图片尺寸</param>
        /// <param name="imgData">印章图片数据</param>
        /// <returns></returns>
        private static byte[] MakeGBSealV4(string sealId, int sealType, string sealName, int signerCertType, byte[] signerCert, byte[] sealMakeCert, 
            DateTime sealMakeTime, string imgType, int imgSize, byte[] imgData)
        {
            var makeCert = GetMakeCert(sealMakeCert);
            // The maker certificate's own signature algorithm OID is reused as the seal's
            // algorithm, and it decides below whether a PKCS#1 signature is computed.
            string signAlgOid = makeCert.SignatureAlgorithm.Value;
            //SesHeader
            DerSequence sesHeader = GetSesHeader();
            //SesPropertyInfo
            List<byte[]> signerCertList = new List<byte[]>() { signerCert };
            // DateTime.MinValue marks "not given", in which case the certificate's NotBefore time
            // is used. The four-argument overload always passes MinValue.
            if (sealMakeTime == DateTime.MinValue)
            {
                sealMakeTime = makeCert.NotBefore;
            }
            DerSequence sesPropertyInfo = GetSesPropertyInfo(sealType, sealName, signerCertType, signerCertList, sealMakeTime);
            //SesPictureInfo
            DerSequence sesPictureInfo = GetSesPictureInfo(imgType, imgData, imgSize, imgSize);
            //SesSealInfo
            DerSequence sesSealInfo = GetSesSealInfo(sealId, sesHeader, sesPropertyInfo, sesPictureInfo);
            byte[] signedValue = null;
            // Only certificates whose OID differs from this value, which ToCertAlgorithm maps to
            // SM2, get a signature here. For that OID, signedValue is still null when it is passed
            // to GetSeSeal.
            if (signAlgOid != "1.2.156.10197.1.501")
            {
                Sig signer = new Sig();

                // The signature covers the DER encoding of the SesSealInfo sequence, not of the
                // outer seal.
                signedValue = signer.SignMsgPkcs1(sesSealInfo.GetEncoded(), makeCert);
                logger.Info("MakeGBSealV4,sigCert" + Org.BouncyCastle.Utilities.Encoders.Base64.ToBase64String(signedValue));
            }
            //SesSeal
            byte[] x509Cert = GBUtil.ToX509Certificate(makeCert.RawData);
            DerSequence sesSeal = GetSeSeal(sesSealInfo, x509Cert, signAlgOid, signedValue);
            return sesSeal.GetDerEncoded();
        }

        private static byte[] MakeGBSealV4(string sealId, string sealType, byte[] signerCert, byte[] imgData)
        {
            //印章类型
            string keyName;
            int signtype = 0;
            // This compares strings, so only exactly "12" selects type 12; values such as "012" or
            // null fall through to type 11.
            if (sealType == 12.ToString())
            {
                signtype = 12;
                keyName = "签字";
            }
            else
            {
                signtype = 11;
                keyName = "公章";
            }
            // The maker certificate and its key are a fixed PFX held as Base64 text, so every seal
            // built through this overload is signed by the same maker.
            string base64MakeCert = "SEAL_MAKER_PFX_BASE64_PLACEHOLDER";
            byte[] signCert = Convert.FromBase64String(base64MakeCert);
            // Fixed choices: certificate list type 1, creation time taken from the maker
            // certificate, a GIF image and size 40.
            return MakeGBSealV4(sealId, signtype, keyName, 1, signerCert, signCert, DateTime.MinValue, "gif", 40, imgData);
        }


        /// <summary>
        /// 获取一个制章数据
        /// </summary>
        /// <param name="sealInfo"></param>
        /// <param name="cert"></param>
        /// <param name="signAlgId"></param>
        /// <param name="signedValue"></param>
        /// <returns></returns>
        private static DerSequence GetSeSeal(DerSequence sealInfo, byte[] cert, string signAlgId, byte[] signedValue)
        {
            // Field order is the seal info, the maker certificate as an octet string, the
            // algorithm OID, then the signature as a bit string.
            var oVector = new Asn1EncodableVector();
            oVector.Add(sealInfo);
            oVector.Add(new DerOctetString(cert));
            oVector.Add(new DerObjectIdentifier(signAlgId));
            oVector.Add(new DerBitString(signedValue));
            return new DerSequence(oVector);
        }

        /// <summary>
        /// 返回SESSealInfo
        /// </summary>
        /// <param name="sealId"></param>
        /// <param name="header"></param>
        /// <param name="propertyInfo"></param>
        /// <param name="pictureInfo"></param>
        /// <returns></returns>
        private static DerSequence GetSesSealInfo(string sealId, DerSequence header, DerSequence propertyInfo, DerSequence pictureInfo)
        {
            var oVector = new Asn1EncodableVector();
            oVector.Add(header);
            oVector.Add(new DerIA5String(sealId));
            oVector.Add(propertyInfo);
            oVector.Add(pictureInfo);
            return new DerSequence(oVector);
        }

        /// <summary>
        /// 生成SESHeader对象
        /// </summary>
        /// <returns></returns>
        private static DerSequence GetSesHeader()
        {
            // The header holds the IA5 "ES" identifier, version 4 and a vendor ID string; the same
            // version 4 is written in GetTbsSign.
            var oVector = new Asn1EncodableVector();
            oVector.Add(new DerIA5String("ES"));
            oVector.Add(new DerInteger(4));
            oVector.Add(new DerIA5String("PRIDEVIO"));
            return new DerSequence(oVector);
        }

        /// <summary>
        /// 获取SES属性信息
        /// </summary>
        /// <param name="sealType"></param>
        /// <param name="sealName"></param>
        /// <param name="certListType"></param>
        /// <param name="signerCertList"></param>
        /// <param name="createDate"></param>
        /// <returns></returns>
        private static DerSequence GetSesPropertyInfo(int sealType, string sealName, int certListType, List<byte[]> signerCertList, DateTime createDate)
        {
            // Each certificate is wrapped as an octet string, and all of them sit in one nested
            // sequence.
            var signCertVector = new Asn1EncodableVector();
            foreach (var cert in signerCertList)
            {
                signCertVector.Add(new DerOctetString(cert));
            }
            var oVector = new Asn1EncodableVector();
            oVector.Add(new DerInteger(sealType));
            oVector.Add(new DerUtf8String(sealName));
            // The certificate list type is encoded as the constant 1.
            oVector.Add(new DerInteger(1));
            oVector.Add(new DerSequence(signCertVector));
            // Creation time and validity start both use createDate, and validity ends three
            // calendar years later. Because the end date comes from AddYears, a 29 February start
            // ends on 28 February.
            oVector.Add(new DerGeneralizedTime(createDate));
            oVector.Add(new DerGeneralizedTime(createDate));
            oVector.Add(new DerGeneralizedTime(createDate.AddYears(3)));
            return new DerSequence(oVector);
        }

        /// <summary>
        /// 获取签章图片对象
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private static DerSequence GetSesPictureInfo(string type, byte[] data, int width, int height)
        {
            var oVector = new Asn1EncodableVector();
            oVector.Add(new DerIA5String(type));
            oVector.Add(new DerOctetString(data));
            oVector.Add(new DerInteger(width));
            oVector.Add(new DerInteger(height));
            return new DerSequence(oVector);
        }

        /// <summary>
        /// Builds the final signature structure: to-be-signed data, signer certificate, algorithm
        /// OID and signature. A timestamp is appended as a fifth element only when supplied, and
        /// OES_Sign always passes null.
        /// </summary>
        internal static DerSequence GetSeSign(DerSequence tbsSign, byte[] cert, string signatureAlgId, byte[] signature, byte[] timeStamp)
        {
            var oVector = new Asn1EncodableVector();
            oVector.Add(tbsSign);
            oVector.Add(new DerOctetString(cert));
            oVector.Add(new DerObjectIdentifier(signatureAlgId));
            oVector.Add(new DerBitString(signature));
            if (timeStamp != null)
            {
                oVector.Add(new DerBitString(timeStamp));
            }
            return new DerSequence(oVector);
        }

        /// <summary>
        /// Builds the to-be-signed structure: version 4, the whole seal re-read as an ASN.1
        /// sequence, the sign time, the document hash and the property string. eseal must decode as
        /// a sequence, and signTime must already be GeneralizedTime text.
        /// </summary>
        internal static DerSequence GetTbsSign(byte[] eseal, byte[] dataHash, string propertyInfo, string signTime)
        {
            var oVector = new Asn1EncodableVector();
            oVector.Add(new DerInteger(4));
            oVector.Add(Asn1Sequence.GetInstance(eseal));
            oVector.Add(new DerGeneralizedTime(signTime));
            oVector.Add(new DerBitString(dataHash));
            oVector.Add(new DerIA5String(propertyInfo));
            return new DerSequence(oVector);
        }
    }
}
