/*
 * Exposes seal and signing operations in two call styles. The instance methods take a string
 * dictionary and return a Return object; the JOES_ wrappers build or parse that dictionary and
 * serialize the result to JSON. The static methods use out parameters and return 0 on success,
 * 0x40000000 when an exception is caught, or a code from UReturn.ToErrCode. Static state in
 * PridevioEUkey links the static methods: OES_CheckKeyPin stores the verified PIN that
 * OES_GetSealList, OES_GetSeal and OES_Sign read, and CertAlg caches the algorithm OID shared by
 * OES_GetSignMethod and OES_GetDigestMethod.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Pridevio.Utils;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Entities;
using Pridevio.Extensions;
using Org.BouncyCastle.Asn1;
using ZalneLio.Utils;
using Pridevio.GBS;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioRD = TorbeRio.Return;

namespace ZalneLio.API
{
    public class OfdApi : Api
    {
        /// <summary>
        /// This constructor is private, so outside code can only create an instance through the
        /// constructor that takes the license number.
        /// </summary>
        private OfdApi() : base()
        {

        }

        /// <summary>
        /// 初始化api接口
        /// </summary>
        /// <param name="apiLic">授权许可号</param>
        public OfdApi(string apiLic)
        {
            //设定当前参数
            this.classType = this.GetType();
            // Both fields are inherited from Api, and they are set before the license check runs.
            this.classInstance = this;
            //检测接口是否可调用
            Api.CheckInvoked(apiLic);
        }

        /// <summary>
        /// 读取安全管理指定Pin码的密钥和印章
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        private Return OES_GetSealList(Dictionary<String, String> par)
        {
            try
            {
                String keyPin = par.GetString("keyPin");
                // An unverified PIN ends the call with E0x05100000 before any key is read.
                if (Api.CheckVerifyedPin(keyPin) == false) return UReturn.ErrResult(CODECLA.E0x05100000);

                Dictionary<String, String> gbses = GBESe.GetESealKey(keyPin);
                // A null result and an empty dictionary both report E0x05100001, so a successful
                // result always holds at least one seal.
                if ((gbses == null) || (gbses.Count == 0)) { return UReturn.ErrResult(CODECLA.E0x05100001); }

                return UReturn.RtOK(gbses);
            }
            catch (Exception thex) { return UReturn.RtException(thex); }
        }

        /// <summary>
        /// Returns the signature algorithm OID of the key certificate. The value is cached in
        /// PridevioEUkey.CertAlg, so the PIN is only checked when nothing is cached yet.
        /// </summary>
        private Return OES_GetSignMethod(Dictionary<String, String> par)
        {
            try
            {
                //获取已注册的算法标识
                String signMethod = PridevioEUkey.CertAlg;
                if (!String.IsNullOrEmpty(signMethod)) return UReturn.RtOK(signMethod);
                //继续获取信息
                String keyPin = par.GetString("keyPin");
                if (Api.CheckVerifyedPin(keyPin) == false) return UReturn.ErrResult(CODECLA.E0x05100000);

                // A missing certificate returns E0x05100002 and leaves the cache empty.
                X509Certificate2 x509cert = KeyUtils.GetUkeyX509Cert(keyPin);
                if (x509cert == null) return UReturn.ErrResult(CODECLA.E0x05100002);

                // Value is the dotted OID string, and it is cached only after a certificate was
                // found.
                signMethod = x509cert.SignatureAlgorithm.Value;
                PridevioEUkey.CertAlg = signMethod;
                return UReturn.RtOK(signMethod);
            }
            catch (Exception thex) { return UReturn.RtException(thex.Message); }
        }

        /// <summary>
        /// 返回签名数据
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        private Return OES_Sign(Dictionary<String, String> par)
        {
            try
            {
                String keyPin = par.GetString("keyPin");
                if (Api.CheckVerifyedPin(keyPin) == false) return UReturn.ErrResult(CODECLA.E0x05100000);

                //得到签名的输入参数
                String sealId = par.GetString("puchSealId");            //印章ID
                // Each value is read from par by name, and these keys must match the JSON object
                // that JOES_Sign deserializes.
                String docProp = par.GetString("puchDocProperty");      //文档信息特征值
                String digest = par.GetString("puchDigestData");        //文档摘要信息
                String sigTime = par.GetString("puchSignDateTime");     //签名时间
                String signMethod = par.GetString("puchSignMethod");    //签名算法

                //业务逻辑处理
                GBSign ses = new GBSign();
                // The PIN passed in the request is forwarded to the signer. The static OES_Sign
                // instead uses PridevioEUkey.VerifyedPin.
                Return res = ses.OES_Sign(sealId, docProp, digest, signMethod, sigTime, keyPin);
                // The signer's Return is passed back unchanged, including any error it holds.
                return res;
            }
            catch (Exception ex) { return UReturn.RtException(ex); }
        }

        /// <summary>
        /// 以JSON形式返回印章列表
        /// </summary>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        public string JOES_GetSealList(string keyPin)
        {
            Dictionary<String, String> par = new Dictionary<String, String>();
            // The single key is the one OES_GetSealList reads back.
            par.Add("keyPin", keyPin);
            return JsonUtil.Serialize(this.OES_GetSealList(par));
        }

        /// <summary>
        /// 以JSON形式返回签名算法
        /// </summary>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        public string JOES_GetSignMethod(string keyPin)
        {
            Dictionary<String, String> par = new Dictionary<String, String>();
            par.Add("keyPin", keyPin);
            return JsonUtil.Serialize(this.OES_GetSignMethod(par));
        }

        /// <summary>
        /// 以JSON形式返回签名数据
        /// </summary>
        /// <param name="sigData"></param>
        /// <returns></returns>
        public string JOES_Sign(string sigData)
        {
            // Of the JOES_ wrappers, only this one repeats the license check; if the check fails,
            // it returns a JSON error without parsing sigData.
            if (Api.CheckInvoked("") == false) return UReturn.ErrJsonResult(UErrs.ErrCode.E0x25000000, "");
            // sigData must be a JSON object with string values under keyPin, puchSealId,
            // puchDocProperty, puchDigestData, puchSignDateTime and puchSignMethod.
            Dictionary<String, String> par = JsonUtil.DeserializeDict<string>(sigData);
            return JsonUtil.Serialize(this.OES_Sign(par));
        }

        public static int OES_GetProviderInfo(out string puchName, out string puchCompany, out string puchVersion, out string puchExtend)
        {
            puchName = "ZALNELIO";
            puchCompany = "BRADEREX";
            puchVersion = "V1.0";
            puchExtend = "";

            // The outputs above are fixed values, so this method always returns 0.
            return 0;
        }
        // 签章列表
        public static int OES_GetSealList(out List<string> puchSealListData, out int piSealListDataLen)
        {
            puchSealListData = null;
            // The outputs are set before the first check, so every early return leaves null and 0.
            piSealListDataLen = 0;
            //获取接口调用结果
            if (Api.CheckInvoked("") == false) return UReturn.ToErrCode(UErrs.ErrCode.E0x25000000);
            try
            {
                //需要检测是否已输入pin
                if (Api.CheckPin() == false) return UReturn.ToErrCode(CODECLA.E0x05100000);
                //从印章中得到签名密钥
                PridevioEUkey.GBSes = null;
                // Clears PridevioEUkey.GBSes before the seal keys are read again with the PIN
                // stored by OES_CheckKeyPin.
                Dictionary<string, string> gbses = GBESe.GetESealKey(PridevioEUkey.VerifyedPin);
                //如果获取列表成功
                if (gbses.Count > 0)
                {
                    // The length counts dictionary entries, not list items, because the list holds
                    // two items per key: the key, then its label. For example, three keys give a
                    // length of 3 and a list of 6 items, and a skipped empty key still counts
                    // toward the length.
                    piSealListDataLen = gbses.Count;
                    puchSealListData = new List<string>();
                    foreach (KeyValuePair<string, string> obj in gbses)
                    {
                        string key = obj.Key;
                        if (String.IsNullOrEmpty(key)) continue;

                        puchSealListData.Add(key);
                        // A key ending in "12" gets the label 签字, and every other key gets 公章.
                        puchSealListData.Add(key.EndsWith("12") ? "签字" : "公章");
                    }
                }
                //返回获取结果
                return 0;
            }
            catch { return 0x40000000; }
        }
        //获得指定印章Id号的印章
        public static int OES_GetSeal(string puchSealId, out string puchSealData)
        {
            // The output stays null whenever the license check or the PIN check fails, or an
            // exception is caught.
            puchSealData = null;
            //获取接口调用结果
            if (Api.CheckInvoked("") == false) return UReturn.ToErrCode(UErrs.ErrCode.E0x25000000);
            try
            {
                //需要检测是否已输入pin
                if (Api.CheckPin() == false) return UReturn.ToErrCode(CODECLA.E0x05100000);
                //从印章中得到签名密钥
                puchSealData = GBESe.GetESealKey(PridevioEUkey.VerifyedPin, puchSealId);
                //返回获取结果
                return 0;
            }
            catch { return 0x40000000; }
        }


        /// <summary>
        /// 获取印章中的信息
        /// </summary>
        /// <param name="puchSealData">印章内容</param>
        /// <param name="puchSealId">印章ID</param>
        /// <param name="puchVersion">印章版本号</param>
        /// <param name="puchVenderId">制章厂商标识</param>
        /// <param name="puchSealType">印章类型</param>
        /// <param name="puchSealName">印章公示名字</param>
        /// <param name="puchCertInfo">印章证书信息</param>
        /// <param name="puchValidStart">印章有效期起始时间</param>
        /// <param name="puchValidEnd">印章有效期结束时间</param>
        /// <param name="puchSignedDate">印章签署日期</param>
        /// <param name="puchSignerName">印章签署人</param>
        /// <param name="puchSignMethod">印章签名算法</param>
        /// <returns></returns>
        public static int OES_GetSealInfo(string puchSealData,
            out string puchSealId,
            out string puchVersion,
            out string puchVenderId,
            out string puchSealType,
            out string puchSealName,
            out List<string> puchCertInfo,
            out string puchValidStart,
            out string puchValidEnd,
            out string puchSignedDate,
            out string puchSignerName,
            out string puchSignMethod)
        {
            // Every output gets a default value first. Fields assigned before a parse error keep
            // their values while 0x40000000 is returned, so callers must check the result code
            // before reading them.
            puchSealId = "";
            puchVersion = "";
            puchVenderId = "";
            puchSealType = "";
            puchSealName = "";
            puchCertInfo = null;
            puchValidStart = "";
            puchValidEnd = "";
            puchSignedDate = "";
            puchSignerName = "";
            puchSignMethod = "";
            //不合规的印章的参数错误
            try
            {
                // Any failure while parsing puchSealData, or while reading a field that isn't
                // present, lands in the catch.
                Pridevio.GBS.Ses.V4.SeSeal seseal = GBESe.ParseGBSealV4(puchSealData);
                puchSealId = seseal.SealInfo.EsId.GetString();                      //印章ID,
                puchVersion = seseal.SealInfo.Header.Version.Value.ToString();      //印章版本号,
                puchVenderId = seseal.SealInfo.Header.Vid.GetString();              //制章厂商标识,
                puchSealType = seseal.SealInfo.Property.Type.Value.ToString();      //印章类型,
                puchSealName = seseal.SealInfo.Property.Name.GetString();           //印章公示名字,
                puchCertInfo = new List<string>();                                  //印章证书信息,
                // When the seal has no certificate list, the output is an empty list, not null.
                if (seseal.SealInfo.Property.CertList != null)
                {
                    foreach (DerOctetString astr in seseal.SealInfo.Property.CertList)
                        puchCertInfo.Add(CertUtils.GetCertCN(astr.GetOctets()));//印章证书信息,
                }
                puchValidStart = seseal.SealInfo.Property.ValidStart.TimeString;    //印章有效期起始时间,
                puchValidEnd = seseal.SealInfo.Property.ValidEnd.TimeString;        //印章有效期结束时间,
                puchSignedDate = seseal.SealInfo.Property.CreateDate.TimeString;    //印章签署日期,
                // The signer name is the CN of the certificate stored in the seal itself, which is
                // separate from the certificates in the property list.
                puchSignerName = CertUtils.GetCertCN(seseal.Cert.GetOctets());      //印章签署人,
                puchSignMethod = seseal.SignAlgId.Id;                               //印章签名算法
            }
            catch
            {
                return 0x40000000;
            }
            return 0;
        }

        public static int OES_GetSealImage(string puchSealData, int iRenderFlag, out string puchSealImage, out int piSealWidth, out int piSealHeight)
        {
            puchSealImage = "";
            piSealWidth = 0;
            piSealHeight = 0;
            try
            {
                Pridevio.GBS.Ses.V4.SeSeal seseal = GBESe.ParseGBSealV4(puchSealData);
                // The picture bytes are returned base64-encoded, together with the stored width
                // and height.
                puchSealImage = GBUtil.ByteToBase64(seseal.SealInfo.Picture.Data.GetOctets());//印章图片(base64编码)
                piSealWidth = seseal.SealInfo.Picture.Width.Value.IntValue;                   //图片宽度
                piSealHeight = seseal.SealInfo.Picture.Height.Value.IntValue;                 //图片高度
            }
            catch
            {
                return 0x40000000;
            }
            return 0;
        }

        public static int OES_GetSignDateTime(out string puchSignDateTime)
        {
            // Uses local time followed by a literal Z, for example 20240102030405Z. The Z is added
            // without converting the time to PRIDEVIO.
            puchSignDateTime = DateTime.Now.ToString("yyyyMMddHHmmss\\Z");
            return 0;
        }

        public static int OES_GetSignMethod(out string puchSignMethod)
        {
            //01.获取已注册的算法标识
            puchSignMethod = PridevioEUkey.CertAlg;
            // A cached value skips everything below, including the license check.
            if (String.IsNullOrEmpty(puchSignMethod))
            {
                //02.获取接口调用状态
                if (Api.CheckInvoked("") == false) return UReturn.ToErrCode(UErrs.ErrCode.E0x25000000);
                //03.获取UKey中的证书信息
                X509Certificate2 x509cert = KeyUtils.GetUkeyX509Cert("YOUR_UKEY_PIN");
                if (x509cert == null) return UReturn.ToErrCode(CODECLA.E0x05100002);
                //04.校验证书的有效性
                String errmsg;
                // A certificate that fails CertUtil.ValidX509Cert returns E0x05100020 and is not
                // cached.
                if (CertUtil.ValidX509Cert(x509cert, out errmsg) == false) return UReturn.ToErrCode(CODECLA.E0x05100020);
                //05.获取公钥的算法
                puchSignMethod = x509cert.SignatureAlgorithm.Value;
                PridevioEUkey.CertAlg = puchSignMethod;
            }
            return 0;
        }

        /// <summary>
        /// 获得摘要方法
        /// </summary>
        /// <param name="puchDigestMethod"></param>
        /// <returns></returns>
        public static int OES_GetDigestMethod(out string puchDigestMethod)
        {
            puchDigestMethod = "";
            // The method reads the OID, filling the cache if needed, and then maps it: only
            // 1.2.156.10197.1.501 becomes SM3, and any other value becomes SHA-1.
            try
            {
                //01.获取已注册的算法标识
                string alg = PridevioEUkey.CertAlg;
                if (String.IsNullOrEmpty(alg))
                {
                    // On success this call fills the cache; a nonzero code is passed back
                    // unchanged.
                    int ires = OES_GetSignMethod(out alg);
                    if (ires != 0) return ires;
                }
                //02.转换摘要算法
                if (alg == "1.2.156.10197.1.501") puchDigestMethod = "SM3";
                else puchDigestMethod = "SHA-1";
            }
            catch
            {
                return 0x40000000;
            }
            return 0;
        }

        /// <summary>
        /// 返回数据摘要
        /// </summary>
        /// <param name="puchData"></param>
        /// <param name="puchDigestMethod"></param>
        /// <param name="puchDigestValue"></param>
        /// <returns></returns>
        public static int OES_Digest(string puchData, string puchDigestMethod, out string puchDigestValue)
        {
            puchDigestValue = "";
            //接口调用状态
            if (Api.CheckInvoked("") == false) return UReturn.ToErrCode(UErrs.ErrCode.E0x25000000);
            //业务逻辑处理
            try
            {
                GBSign ses = new GBSign();
                Return res = ses.OES_Digest(puchData, puchDigestMethod, false, "");
                // Api.InvokeOK decides success from res.Code, and on success the result object
                // becomes the digest string.
                if (Api.InvokeOK(res.Code))
                {
                    puchDigestValue = res.Result.ToString();
                    return 0;
                }
                // Code is a hexadecimal string, so "05100006" becomes 0x05100006 (84934662). A
                // code that is not valid hex throws, and the catch then returns 0x40000000.
                return Convert.ToInt32(res.Code, 16);
            }
            catch { return 0x40000000; }
        }

        /// <summary>
        /// 签章接口
        /// 根据OFD规范，获取得到Base64编码后的签名值
        /// </summary>
        /// <param name="puchSealId"></param>
        /// <param name="puchDocProperty"></param>
        /// <param name="puchDigestData"></param>
        /// <param name="puchSignMethod"></param>
        /// <param name="puchSignDateTime"></param>
        /// <param name="puchSignValue"></param>
        /// <returns></returns>
        public static int OES_Sign(string puchSealId,
            string puchDocProperty,
            string puchDigestData,
            string puchSignMethod,
            string puchSignDateTime,
            out string puchSignValue)
        {
            puchSignValue = "";
            //接口调用状态
            if (Api.CheckInvoked("") == false) return UReturn.ToErrCode(UErrs.ErrCode.E0x25000000);
            //执行业务逻辑
            try
            {
                //需要检测是否已输入pin
                if (Api.CheckPin() == false) return UReturn.ToErrCode(CODECLA.E0x05100000);
                //
                GBSign ses = new GBSign();
                Return res = ses.OES_Sign(puchSealId, puchDocProperty, puchDigestData, puchSignMethod, puchSignDateTime, PridevioEUkey.VerifyedPin);
                if (Api.InvokeOK(res.Code))
                {
                    puchSignValue = res.Result.ToString();
                    return 0;
                }
                // The signer's code is converted from hex here, just as in OES_Digest.
                return Convert.ToInt32(res.Code, 16);
            }
            catch (Exception ex)
            {
                // Only this method and OES_Verify log the exception before returning 0x40000000.
                Globals.logger.Error(ex);
                return 0x40000000;
            }
        }

        /// <summary>
        /// The PIN is required only when iOnline is 1; any other value skips the PIN check.
        /// </summary>
        public static int OES_Verify(string puchSealData, string puchDocProperty, string puchSignMethod, string puchSignDateTime, string puchSignValue, int iOnline)
        {
            //接口调用状态
            if (Api.CheckInvoked("") == false) return UReturn.ToErrCode(UErrs.ErrCode.E0x25000000);
            //执行业务逻辑
            try
            {
                //需要检测是否已输入pin
                if ((iOnline == 1) && (Api.CheckPin() == false)) return UReturn.ToErrCode(CODECLA.E0x05100000);
                //不进行pin验证
                GBSign ses = new GBSign();
                // The signed value must be the one made for this document property, seal, method and time.
                var seSign = Pridevio.GBS.Ses.V4.SeSign.GetInstance(GBUtil.Base64ToByte(puchSignValue));
                // ToSign holds the signed content, and its fields are compared with the caller's
                // arguments below.
                var tbsSign = Pridevio.GBS.Ses.V4.TbsSign.GetInstance(seSign.ToSign);
                // Because && stops at the first mismatch, ses.OES_Verify runs only after the
                // property text, time string, seal bytes and algorithm all match. The seal is
                // compared as the DER encoding of the embedded seal against the decoded
                // puchSealData, and both algorithm values pass through GBUtil.ToCertAlgorithm
                // before they are compared.
                bool bres = tbsSign.PropertyInfo.GetString() == puchDocProperty && tbsSign.TimeInfo.TimeString == puchSignDateTime
                    && Org.BouncyCastle.Utilities.Arrays.AreEqual(tbsSign.Eseal.GetEncoded(), GBUtil.Base64ToByte(puchSealData))
                    && GBUtil.ToCertAlgorithm(puchSignMethod) == GBUtil.ToCertAlgorithm(seSign.SignatureAlgId.Id)
                    && ses.OES_Verify(GBUtil.Base64ToByte(puchSignValue));
                // Any mismatch or failed signature check returns E0x05100006.
                return bres ? 0 : UReturn.ToErrCode(CODECLA.E0x05100006);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return 0x40000000;
            }
        }

        /// <summary>
        /// 获取符合规范的签名信息中的印章
        /// </summary>
        /// <param name="puchSignedValueData">符合规范的签名信息</param>
        /// <param name="iRenderFlag">呈现方式。1：全有效(作为背景图层使用)；2：去除签名结果和盖章时间(作为盖章印章使用)；3：无效(仅作为签名结果图片)，默认为1。</param>
        /// <param name="puchSealImage">印章图片(base64编码)</param>
        /// <param name="piSealWidth">图片宽度</param>
        /// <param name="piSealHeight">图片高度</param>
        /// <returns></returns>
        public static int OES_GetSignImage(string puchSignedValueData, int iRenderFlag, out string puchSealImage, out int piSealWidth, out int piSealHeight)
        {
            puchSealImage = "";
            piSealWidth = 0;
            piSealHeight = 0;
            //不合规的印章的参数错误
            try
            {
                // Each parse stage that yields null returns E0x05100006, while exceptions thrown
                // during parsing return 0x40000000.
                Pridevio.GBS.Ses.V4.SeSign seSign = GBESe.ParseGBSignV4(puchSignedValueData);
                if (seSign == null) return UReturn.ToErrCode(CODECLA.E0x05100006);
                Pridevio.GBS.Ses.V4.TbsSign tbsSign = GBESe.ParseGBTbsSignV4(seSign.ToSign);
                if (tbsSign == null) return UReturn.ToErrCode(CODECLA.E0x05100006);
                Pridevio.GBS.Ses.V4.SeSeal seSeal = tbsSign.Eseal;
                if (seSeal == null) return UReturn.ToErrCode(CODECLA.E0x05100006);
                // The image comes from the seal embedded in the signature, not from a separate
                // seal argument.
                puchSealImage = GBUtil.ByteToBase64(seSeal.SealInfo.Picture.Data.GetOctets());//印章图片(base64编码)
                piSealWidth = seSeal.SealInfo.Picture.Width.Value.IntValue;                   //图片宽度
                piSealHeight = seSeal.SealInfo.Picture.Height.Value.IntValue;                 //图片高度
            }
            catch
            {
                return 0x40000000;
            }
            return 0;
        }

        public static int OES_GetErrMessage(string errCode, out string puchErrMessage)
        {
            // errCode is looked up exactly as given, and this method always returns 0.
            puchErrMessage = UReturn.GetErrMsg(errCode);
            return 0;
        }

        public static int OES_CheckKeyPin(string keyPin)
        {
            // Clearing the stored PIN first means a failed or empty PIN leaves no earlier PIN
            // counted as verified.
            PridevioEUkey.VerifyedPin = null;
            if (String.IsNullOrEmpty(keyPin)) return UReturn.ToErrCode(CODECLA.E0x05100000);

            PridevioRD rr = (new Pridevio.Cores.UTCKey()).ChecKeyPin(keyPin);
            // Only a Code of exactly "0" counts as success.
            if (rr.Code != "0") return UReturn.ToErrCode(CODECLA.E0x05100000);

            // The stored PIN is the one that later static calls pass on when they read seals and
            // sign.
            PridevioEUkey.VerifyedPin = keyPin;
            
            return 0;
        }
    }
}
