/*
 * Picks the SM2 signing routine that fits the attached hardware key. GetCspName asks Service for
 * the key's hardware info as JSON and reads its cspname. SignMsgBySm2 then matches that name
 * against the four CSP constants to choose one of two UTCSM2 signing calls. GetCertType separately
 * labels a certificate by its signature algorithm OID.
 */
using System;
using System.Linq;
using Pridevio.Core.Security;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Entities;
using Pridevio.Utils;
using privedor;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Org.BouncyCastle.Utilities.Encoders;
using System.Management;
using PRIDEVIOCrypt.BLL;

namespace ZalneLio.Cert
{
    class CertUtils
    {
        internal static string GetCertType(X509Certificate2 cert)
        {
            // Only this exact OID string yields "SM2"; every other signature algorithm is reported
            // as "RSA".
            if (cert.SignatureAlgorithm.Value.Equals("1.2.156.10197.1.501"))
            {
                return "SM2";
            }
            else
            {
                return "RSA";
            }
        }



        internal static string longmaiCsp = "Longmai mToken GM3000 CSP V1.1";
        internal static string longmaicfcaCsp = "Longmai GM3000 for CFCA CSP V1.1";
        internal static string cfcaCsp = "CFCA FOR UKEY CSP v1.1.0";
        internal static string jinkeCsp = "JinKe CSP for SGCC v1.1.0";

        internal static string GetCspName(Service ser)
        {
            string _Result = ser.GetKeyHWInfos();
            PridevioResult result = PRIDEVIOFn.DeserializeJson<PridevioResult>(_Result);
            if (!result.Code.Equals("0"))
            {
                // When the code is not "0", the raw JSON reply is returned in place of a CSP name,
                // so callers see the error text where a name is expected.
                return _Result;
            }
            else
            {
                JObject jobj = (JObject)JsonConvert.DeserializeObject(result.Result.ToString());
                // If the parsed object has no cspname key, the indexer returns null and ToString
                // throws.
                return jobj["cspname"].ToString();
            }
        }

        /// <summary>
        /// 使用C#进行SM2签名
        /// </summary>
        /// <param name="sh">摘要</param>
        /// <param name="pwd">KEYPIN</param>
        /// <returns></returns>
        public static byte[] SignMsgBySm2(byte[] sh, string pwd)
        {
            byte[] result = null;
            UTCSM2 pridevioSm2 = new UTCSM2();
            string cspName = GetCspName(new Service());
            // The two checks are independent. A name containing the third or fourth constant goes
            // to SignMsgBySM2KeyCF, and one containing the first or second goes to
            // SignMsgBySM2KeyLM. A name matching neither leaves result null.
            if (cspName.Contains(cfcaCsp) || cspName.Contains(jinkeCsp))
            {
                result = pridevioSm2.SignMsgBySM2KeyCF(sh, pwd);
            }
            if (cspName.Contains(longmaiCsp) || cspName.Contains(longmaicfcaCsp))
            {
                result = pridevioSm2.SignMsgBySM2KeyLM(sh, pwd);
            }
            return result;
        }
    }
}
