/*
 * Reissues the signing certificate onto the inserted USB key for an order. ImportCert asks the
 * RC5201 endpoint for issuance data and then takes one of three routes. It installs a certificate
 * the server already returned, or requests one from applycerfromra using a server-supplied
 * PKCS#10, or generates a PKCS#10 on the key through GetPKCS10 and then requests the certificate.
 * Each route ends in SetBFCert, which hands the base64 certificate, the container name and the
 * validity window to the adapter's SynthManager operation. Results are strings: Errs.SUCCESS,
 * another Errs code, or a message to show.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using UtcSelfVarious.Entity;
using SealSignType = Pridevio.Entities.UtcEnums.SealSignType;

namespace UtcSelfVarious.Utils
{
    class SetCert
    {
        /// <summary>
        /// 导入证书
        /// </summary>
        internal static String ImportCert(TVarious tv, string keyid)
        {
            try
            {
                string onumber = tv.ordNo;
                string targetID = tv.certRa;
                string serialNumber = tv.certSno;
                        
                // An order without a certificate serial stops with WRONGCERT before any network
                // call.
                if (string.IsNullOrEmpty(serialNumber))
                {
                    //没有证书
                    return Errs.WRONGCERT;
                }

                JsonData<ECertVO> code2Data = CHttpUtil.GetBF2Code(serialNumber,targetID, onumber, keyid);
                // A null reply throws here and ends as Errs.FAIL in the catch. A non-"0" code
                // returns the server message as the result, and a null Message also throws and
                // gives FAIL.
                if ( code2Data.Code != "0")
                {
                    Globals.logger.Error(code2Data.Message.ToString());
                    return code2Data.Message;
                }
                ECertVO certvo2code = code2Data.Data;

                UtcEWare ware = UTCKey.GetUsbEWare();

                // If no key is found, or the key has no CSP name, cspV is an empty string rather
                // than null.
                String cspV = ware?.CspName??"";
                //获取P10请求数据
                string p10 = certvo2code.p10Str;

                String dn = certvo2code.dn;//获取dn
                String containerName = "";
                if (!string.IsNullOrEmpty(p10))
                {
                    // The container name is the second field of the PKCS#10 string when split on
                    // "||"; for "A||B||C" this gives "B". A string without that separator has no
                    // index 1, so it throws and the catch returns FAIL.
                    containerName = p10.Replace("||", "*").Split('*')[1];
                }

                String autno = "";
                // Route choice: a certificate plus a PKCS#10 installs directly, and a PKCS#10
                // without a certificate requests one from the old endpoint. When the PKCS#10 is
                // empty, the third route runs whatever certContent holds, provided refNo and
                // authCode are both set.
                if (!string.IsNullOrEmpty(certvo2code.certContent)&& !string.IsNullOrEmpty(p10))
                {
                    //证书字符串
                    autno = certvo2code.certContent;


                    X509Certificate2 x509Certificate = new X509Certificate2(Convert.FromBase64String(autno));
                    // Validity runs from the current unix time to the certificate's NotAfter. The
                    // algorithm and length are fixed at RSA 1024, and the channel and business ids
                    // are empty.
                    UtcResult utcResult = SetBFCert(MainUI.KeyPinStr, serialNumber, autno, cspV, "RSA", 1024, containerName,
                        DateUtil.GetUnixTime().ToString(), DateUtil.ToUnixTime(x509Certificate.NotAfter).ToString(),
                        null,"","",onumber , SealSignType.签名数字证书);
                    // A message equal to the old-certificate deletion failure text is logged but
                    // reported as success, and only on this route; the other two routes return
                    // that message.
                    if ("删除老证书失败".Equals(utcResult.Message))
                    {
                        Globals.logger.Error(utcResult.Message);
                        return Errs.SUCCESS;
                    }

                    if (utcResult.Code != Errs.SUCCESS)
                    {
                        Globals.logger.Error(utcResult.Message);
                        return utcResult.Message;
                    }
                    return Errs.SUCCESS;
                }
                else if(string.IsNullOrEmpty(certvo2code.certContent) && !string.IsNullOrEmpty(p10))
                {
                    // The server's refNo and authCode go in as serial and auth code. Channel,
                    // business and project ids are empty, so the old call fills in "001" for each.
                    JsonData<ECertVO_Old> oldCertData = CHttpUtil.GetBFCertBase64_Old(keyid, onumber, certvo2code.dn,targetID, p10, certvo2code.refNo, certvo2code.authCode,"","","");

                    if (oldCertData.Code != "0")
                    {
                        return oldCertData.Message;
                    }
                    // A reply with Code "0" but null Data throws here and ends as FAIL.
                    autno = oldCertData.Data.certContent;
                    X509Certificate2 x509Certificate = new X509Certificate2(Convert.FromBase64String(autno));
                    UtcResult utcResult = SetBFCert(MainUI.KeyPinStr, serialNumber, autno, cspV, "RSA", 1024, containerName,
                        DateUtil.GetUnixTime().ToString(), DateUtil.ToUnixTime(x509Certificate.NotAfter).ToString(),
                        null, "", "", onumber , SealSignType.签名数字证书);
                    if(utcResult.Code != Errs.SUCCESS)
                    {
                        Globals.logger.Error(utcResult.Message);
                        return utcResult.Message;
                    }
                    return Errs.SUCCESS;
                }
                else if (!string.IsNullOrEmpty(certvo2code.refNo)
                        && !string.IsNullOrEmpty(certvo2code.authCode))
                {
                    //根据返回证书编号与鉴证码下载证书
                    UtcResult utcP10 = GetPKCS10(1, dn, cspV, UConsts.KeyLen, UConsts.KeyAlg, UConsts.KeyHash, MainUI.KeyPinStr);
                    // The GetPKCS10 call above generates the key pair on the device. It uses the
                    // RC5201 dn, the UConsts length, algorithm and hash, and the PIN in
                    // MainUI.KeyPinStr, and any failure message from it is returned as is.
                    if (utcP10.Code != Errs.SUCCESS)
                    {
                        return utcP10.Message;
                    }

                    // The generated request replaces the empty server one, and its container name
                    // is extracted the same way as in the first branch.
                    p10 = utcP10.Result.ToString();
                    containerName = p10.Replace("||", "*").Split('*')[1];

                    JsonData<ECertVO_Old> oldCertData = CHttpUtil.GetBFCertBase64_Old(keyid, onumber, certvo2code.dn, targetID, p10, certvo2code.refNo, certvo2code.authCode, "", "", "");
                    
                    if (oldCertData.Code != "0")
                    {
                        return oldCertData.Message;
                    }
                    autno = oldCertData.Data.certContent;
                  
                    X509Certificate2 x509Certificate = new X509Certificate2(Convert.FromBase64String(autno));
                    UtcResult utcResult = SetBFCert(MainUI.KeyPinStr, serialNumber, autno, cspV, "RSA", 1024, containerName,
                        DateUtil.GetUnixTime().ToString(), DateUtil.ToUnixTime(x509Certificate.NotAfter).ToString(),
                        null, "", "", onumber, SealSignType.签名数字证书);
                    if(utcResult.Code !=Errs.SUCCESS)
                    {
                        Globals.logger.Error(utcResult.Message);
                        return utcResult.Message;
                    }
                    return Errs.SUCCESS;
                }
                else
                {
                    // The reply has neither a PKCS#10 nor both refNo and authCode, so the full
                    // RC5201 reply is logged and FAIL is returned.
                    Globals.logger.Error(JsonUtil.Serialize(code2Data));
                    return Errs.FAIL;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes FAIL, whether it comes from a null reply, bad base64, an
                // unreadable certificate or the device layer.
                Globals.logger.Error(ex);
                return Errs.FAIL;
            }
        }


        /// <summary>
        /// 老接口
        /// </summary>
        internal static UtcResult GetPKCS10(int certType,
            string newdn, string cspName,int keyLength,
            string keyAlgorithm, string hashAlg,string keyPin = "")
        {
            // Delegates to UTCert with the arguments as given and converts its TorbeRio.Return
            // into a UtcResult.
            TorbeRio.Return ret = new UTCert().GetPKCS10(certType, newdn, cspName, keyLength, keyAlgorithm, hashAlg, keyPin);
            return UTConvert.ToFormatRet(ret);
        }


        internal static UtcResult SetBFCert(string keyPin, string serialNo, 
            string certInfo, string cspName,
            string keyAlgorithm, int keyLength, 
            string containerName, string startTime,
            string endTime, List<Dictionary<string, string>> sealInfos , 
            string channelid , string businessid , string onumber ,SealSignType sealType = SealSignType.签名数字证书)
        {
            // Builds the SynthManager request. Only certificate issuance, clearing of the old
            // certificate and time authorization are switched on; PIN, seal and project sync stay
            // off.
            var param = new Dictionary<string, object>();
            param.Add("isSetPin",0);                         //0：不同步口令，1：同步口令 生成新口令，2：清空口令（设置为空口令）
            param.Add("isSetCert", 1);              //0不签发，1签发，重新生成证书
            param.Add("isClearCert",1);    //插入key前是否清除证书1，清除0，不清除
            param.Add("needCoverSeal", 0);                      //是否覆盖印章信息
            param.Add("isSetCSeal", 0);                         //同步企业印章
            param.Add("isSetLSeal", 0);                         //同步法定人印章
            param.Add("isSetAuthProj", 0);                      //同步有权限使用的工程
            param.Add("isSetAuthTime", 1);                      //1授权证书使用时限,按传入的起止时间授权，0将清除已授权时限
            param.Add("keyPin", keyPin);
            param.Add("serialNo", serialNo);
            param.Add("newPin", "");
            param.Add("certInfo", certInfo);
            param.Add("cspName", cspName);
            param.Add("keyAlgorithm", keyAlgorithm);
            param.Add("keyLength", keyLength);
            param.Add("containerName", containerName);
            param.Add("certType", 1);
            param.Add("startTime", startTime);
            param.Add("endTime", endTime);
            param.Add("proID", "");
            param.Add("sealInfos", null);
            Dictionary<string, string> rd = new Dictionary<string, string>();
            rd.Add("businessid", businessid);   //取自连接平台的请求报文
            rd.Add("channelid", channelid);     //取自连接平台的请求报文
            // recordData travels with the certificate. projectid is fixed at "24", while the other
            // three values come from the caller.
            rd.Add("projectid", "24");
            rd.Add("ordsn", onumber);              //取自本服务的订单号
            param.Add("recordData", rd);
            param.Add("sealType", sealType);
            // The static license is set before the adapter is created and invoked. Because it is
            // static, it stays set for later calls in the process.
            ZalneLio.API.Api.license = UConsts.CODE_LICIV;
            ZalneLio.API.Api api = new PriveDor.API.AdaptAPI();
            string jsonStr = api.Invoked("SynthManager", JsonUtil.Serialize(param));

            // The adapter's JSON reply is deserialized directly, and ImportCert then reads its
            // Code and Message.
            UtcResult result = JsonUtil.Deserialize<UtcResult>(jsonStr);
            return result;
        }
    }
}
