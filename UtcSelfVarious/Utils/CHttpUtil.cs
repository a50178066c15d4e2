/*
 * Client for the remote certificate service: each method posts JSON to a path under
 * Properties.Settings.Default.url and deserializes the reply into JsonData. Four of the calls
 * share one envelope. The business fields are serialized to JSON and RC4-encrypted with
 * MD5(UConsts.myStr + unix time), then sent beside ver "20", that same time as tsp, and an MD5
 * signature over ver, tsp and the plain fields. The applycerfromra call instead posts its fields
 * unencrypted and unsigned. Every method logs and swallows exceptions, so callers must expect null
 * as well as a non-"0" Code.
 */
using System;
using System.Collections.Generic;
using Pridevio.Entities;
using Pridevio.Utils;
using UtcSelfVarious.Entity;

namespace UtcSelfVarious.Utils
{
   class CHttpUtil
    {
        /// <summary>
        /// 获得制证所需参数
        /// </summary>
        internal static JsonData<ECertVO> GetBF2Code(string serialNumber, string targetID, string onumber, string keyId)
        {
            // jd stays null unless both the post and the deserialization succeed. ImportCert reads
            // Code straight off the result, so a null here reaches its catch and becomes
            // Errs.FAIL.
            JsonData<ECertVO> jd = null;
            try
            {
                string requestUrl = Properties.Settings.Default.url + "api/uni/cert/RC5201";
                string ver = "20";
                // One timestamp is reused for the RC4 key, tsp and sig, which keeps all three
                // consistent within one request.
                int timetampV = DateUtil.GetUnixTime();
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add("serialNumber", serialNumber);
                body.Add("targetID", targetID);
                body.Add("onumber", onumber);
                body.Add("keyId", keyId);
                string bodystr = JsonUtil.Serialize(body);
                // Key example: with time 1234 the RC4 key is the MD5 digest of UConsts.myStr
                // followed by "1234", so the key changes with every timestamp.
                string key = EnDeUtil.GetMD5(UConsts.myStr + timetampV);
                string EnBody = EnDeUtil.Rc4Encrypt(bodystr, key);
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("ver", ver);
                args.Add("tsp", timetampV);
                // The signature covers the plaintext fields in this exact order. For example, ver
                // "20", tsp 1234, serialNumber "S", targetID "T", onumber "O" and keyId "K" hash
                // the text "201234STOK". A null field concatenates as empty text.
                args.Add("sig", EnDeUtil.GetMD5(ver + timetampV + serialNumber + targetID + onumber + keyId));
                args.Add("body", EnBody);
                string ret = HttpUtil.HttpPost(requestUrl, JsonUtil.Serialize(args), true, 0);
                jd = JsonUtil.Deserialize<JsonData<ECertVO>>(ret);
            }
            catch (Exception ex)
            {
                // Network, serialization and encryption errors all end here and are only logged,
                // so the caller receives null.
                Globals.logger.Error(ex);
            }
            return jd;
        }

        /// <summary>
        /// 发送制证请求
        /// </summary>
        /// <param name="serialNumber">2code证书中包含的信息</param>
        /// <param name="authCode">2code证书中包含的信息</param>
        /// <param name="targetID">2code证书中包含的信息</param>
        /// <param name="onumber">订单号</param>
        /// <param name="keyId">key的id</param>
        /// <param name="p10Str">p10请求</param>
        /// <param name="channelid">渠道编号 测试固定写001</param>
        /// <param name="businessid">业务类型 测试固定写001</param>
        internal static JsonData<ECertVO> GetBFCertBase64(string serialNumber, string authCode, string targetID, string onumber, string keyId, string p10Str, string channelid, string businessid)
        {
            JsonData<ECertVO> jd = null;
            try
            {
                string requestUrl = Properties.Settings.Default.url + "api/uni/cert/AC5201";
                string ver = "20";
                int timetampV = DateUtil.GetUnixTime();
                // An empty or null channelid or businessid falls back to "001" before the body is
                // built, so the defaults are what gets encrypted and sent.
                if (string.IsNullOrEmpty(channelid))
                {
                    channelid = "001";
                } 
                if (string.IsNullOrEmpty(businessid))
                {
                    businessid = "001"; 
                }
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add("serialNumber", serialNumber);//2code证书中包含的信息
                body.Add("authCode", authCode);//2code证书中包含的信息
                body.Add("targetID", targetID);//2code证书中包含的信息
                body.Add("onumber", onumber);//订单号
                body.Add("keyId", keyId);//key的id
                body.Add("p10Str", p10Str);//key生成的p10请求
                body.Add("channelid", channelid);
                body.Add("businessid", businessid);
                string bodystr = JsonUtil.Serialize(body);
                string key = EnDeUtil.GetMD5(UConsts.myStr + timetampV);
                string EnBody = EnDeUtil.Rc4Encrypt(bodystr, key);
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("ver", ver);
                args.Add("tsp", timetampV);
                // Unlike the body, sig covers only ver, tsp, serialNumber, authCode, targetID,
                // onumber and keyId. p10Str, channelid and businessid are encrypted but not
                // signed.
                args.Add("sig", EnDeUtil.GetMD5(ver + timetampV + serialNumber + authCode + targetID + onumber + keyId)); 
                args.Add("body", EnBody);
                string ret = HttpUtil.HttpPost(requestUrl, JsonUtil.Serialize(args), true, 0);
                jd = JsonUtil.Deserialize<JsonData<ECertVO>>(ret);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            return jd;
        }

        /// <summary>
        /// 发送制证请求_老
        /// </summary>
        internal static JsonData<ECertVO_Old> GetBFCertBase64_Old(string keyId, string onumber, string dn, string target, string p10, string sno, string authcode, string businessid, string channelid, string proid)
        {
            JsonData<ECertVO_Old> jd = null;
            try
            {
                // This path has no api/uni prefix and uses neither the RC4 body nor a signature;
                // the fields below travel as plain JSON.
                string requestUrl = Properties.Settings.Default.url + "cert/applycerfromra";

                // Uses the same "001" defaults as the encrypted call, plus one for proid.
                // ImportCert passes empty strings for all three, so its requests carry "001" in
                // each.
                if (string.IsNullOrEmpty(channelid))
                {
                    channelid = "001";
                }
                if (string.IsNullOrEmpty(businessid))
                {
                    businessid = "001";
                }
                if (string.IsNullOrEmpty(proid))
                {
                    proid = "001";
                }
               
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("ukeyId", keyId);
                args.Add("onumber", onumber);
                args.Add("certDn", dn);
                // onumber is sent twice, under onumber and under ordsn.
                args.Add("ordsn", onumber);
                args.Add("target", target);
                args.Add("p10Str", p10);
                // ImportCert supplies the RC5201 refNo here, not the certificate serial from the
                // order.
                args.Add("serialNo", sno);
                args.Add("authCode", authcode);
                args.Add("businessid", businessid);
                args.Add("channelid", channelid);
                args.Add("projectid", proid);
                string ret = HttpUtil.HttpPost(requestUrl, JsonUtil.Serialize(args), true, 0);
                jd = JsonUtil.Deserialize<JsonData<ECertVO_Old>>(ret);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            return jd;
        }

        /// <summary>
        /// 更新状态,表示制证关系成功
        /// </summary>
        internal static JsonData<string> UpdateFinish(int kspType, string keyid, string ordNo)
        {
            JsonData<string> jd = null;
            try
            {
                string requestUrl = Properties.Settings.Default.url + "api/various/finish.support";
                string ver = "20";
                int timetampV = DateUtil.GetUnixTime();
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add("keyId", keyid);
                body.Add("ordNo", ordNo);
                // In sig the int kspType contributes its decimal text and comes before keyid and
                // ordNo, which is a different order from the body.
                body.Add("kspType", kspType);
                string bodystr = JsonUtil.Serialize(body);
                string key = EnDeUtil.GetMD5(UConsts.myStr + timetampV);
                string EnBody = EnDeUtil.Rc4Encrypt(bodystr, key);
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("ver", ver);
                args.Add("tsp", timetampV);
                args.Add("sig", EnDeUtil.GetMD5(ver + timetampV + kspType + keyid + ordNo));
                args.Add("body", EnBody);
                string ret = HttpUtil.HttpPost(requestUrl, JsonUtil.Serialize(args), true, 0);
                // The raw reply goes through the error logger before deserialization, so it is
                // recorded even when it cannot be parsed.
                Globals.logger.Error("更新："+ret);
                jd = JsonUtil.Deserialize<JsonData<string>>(ret);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            return jd;
        }

        /// <summary>
        /// 检查软件升级，升级设备标签、升级软件列表
        /// </summary>
        internal static JsonData<object> GetKeyUpdateInfo(string keyid,out int timestamp)
        {
            JsonData<object> jd = null;
            // An out parameter must be assigned on every path. Zero remains only if a failure
            // happens before the clock is read.
            timestamp = 0;
            try
            {
                string requestUrl = Properties.Settings.Default.url + "daemon/ukey.selfvarious";
                string ver = "20";
                // Exposed through timestamp so the caller holds the exact value behind this
                // request's RC4 key and tsp.
                timestamp = DateUtil.GetUnixTime();
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add("keyId", keyid);
                string bodystr = JsonUtil.Serialize(body);
                string key = EnDeUtil.GetMD5(UConsts.myStr + timestamp);
                string EnBody = EnDeUtil.Rc4Encrypt(bodystr, key);
                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("ver", ver);
                args.Add("tsp", timestamp);
                // The signature covers only ver, tsp and keyid, the sole body field.
                args.Add("sig", EnDeUtil.GetMD5(ver + timestamp + keyid));
                args.Add("body", EnBody);
                string ret = HttpUtil.HttpPost(requestUrl, JsonUtil.Serialize(args), true, 0);
                // Data is left as object, so its shape is decided wherever the result is used.
                jd = JsonUtil.Deserialize<JsonData<object>>(ret);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            return jd;
        }
    }
}
