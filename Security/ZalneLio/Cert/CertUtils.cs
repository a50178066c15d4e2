/*
 * Chooses how to sign with a hardware key. The certificate's signature-algorithm OID decides
 * between "SM2" and "RSA". The CSP name, read from the hardware-info JSON that Service returns,
 * picks which UTCSM2 signing call is used. When that reply's code is not "0", GetCspName returns
 * the raw reply text, so none of the Contains checks match and the signing methods fall through to
 * their last branch.
 */
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using privedor;
using Pridevio.Entities;
using Pridevio.Utils;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace ZalneLio.Cert
{
    class CertUtils
    {
        /// <summary>
        /// Any OID other than the one compared returns "RSA"; no other algorithm is tested.
        /// </summary>
        internal static string GetCertType(X509Certificate2 cert)
        {
            if(cert.SignatureAlgorithm.Value.Equals("1.2.156.10197.1.501"))//国密SM2证书
            {
                return "SM2";
            }
            else
            {
                return "RSA";
            }
        }
        /// <summary>
        /// These four are substrings matched with Contains against the CSP name. They form two
        /// pairs, and each pair selects a different UTCSM2 signing call.
        /// </summary>
        internal static string longmaiCsp = "NJYT CSP for GM3000 V1.0";
        internal static string longmaicfcaCsp = "Longmai GM3000 for CFCA CSP V1.1";
        internal static string cfcaCsp = "CFCA FOR UKEY CSP v1.1.0";
        internal static string jinkeCsp = "JinKe CSP for SGCC v1.1.0";
        /// <summary>
        /// 获取硬件型号
        /// </summary>
        /// <param name="ser"></param>
        /// <returns></returns>
        internal static string GetCspName(Service ser)
        {
            string info = ser.GetKeyHWInfos();
            var hwinfo= UTCFn.DeserializeJson<UtcResult>(info);
            if(!hwinfo.Code.Equals("0"))
                 return info;
            // Result holds a JSON string, so it is parsed a second time and its cspname property
            // is returned. A reply without that property makes the indexer yield null, and the
            // ToString call then throws.
            return (Newtonsoft.Json.JsonConvert.DeserializeObject(hwinfo.Result.ToString()) as JObject)["cspname"].ToString();
        }

        /// <summary>
        /// 调用SM2进行签名
        /// </summary>
        /// <param name="sh"></param>
        /// <returns></returns>
        public static byte[] SignMsgBySm2(byte[] sh, string pwd)
        {
            byte[] signbyte = null;
            var sm2 = new UTCSM2();

            // A new Service queries the device on every call, so the CSP name is never cached
            // between signatures.
            string csp = GetCspName(new Service());

            // The first pair is tested first, so a name containing strings from both pairs uses
            // the CF call.
            if (csp.Contains(cfcaCsp)||csp.Contains(jinkeCsp))
            {
                signbyte = sm2.SignMsgBySM2KeyCF(sh, pwd);
            }
            else if (csp.Contains(longmaiCsp) || csp.Contains(longmaicfcaCsp))
            {
                signbyte = sm2.SignMsgBySM2KeyLM(sh, pwd);
            }
            else
            {
                // This variant also hands back a random value through an out parameter, which is
                // discarded here.
                byte[] randombyte = null;
                signbyte = sm2.SignMsgBySM2KeyUS(sh, pwd, out randombyte);
            }
            return signbyte;
        }

        
        /// <summary>
        /// 签名算法调整后签名接口
        /// </summary>
        /// <param name="sh"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static string SignMsgBySm2_2021(byte[] sh, string pwd)
        {

            string signbyte = string.Empty;

            var sm2 = new UTCSM2();

            string csp = GetCspName(new Service());

            if (csp.Contains(cfcaCsp) || csp.Contains(jinkeCsp))
            {
              
            }
            else if (csp.Contains(longmaiCsp) || csp.Contains(longmaicfcaCsp))
            {
               
            }
            else
            {
                // Unlike SignMsgBySm2, this returns the signature as a Base64 string rather than
                // raw bytes.
                signbyte = sm2.GetBase64SignMsgBySM2KeyUS(sh, pwd);
            }
            return signbyte;
        }

    }
}
