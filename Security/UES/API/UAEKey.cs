/*
 * Exposes seal-key operations that each return a JSON string. The public constructor runs the
 * base-class licence check, which succeeds at most once per process. DKC7010, DKC7012 and
 * GetX509Cert then ask the base class whether the calling member is authorised, and return its
 * failure result if not. The two DKC methods read their inputs from a dictionary and pass them to
 * KeyUtils.GetKeyEncDn; any exception there becomes a traced result instead of propagating.
 */
using System.Collections.Generic;

using Pridevio.Utils;
using Pridevio.Extensions;
using Pridevio.Entities;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;

using ZalneLio;
using ZalneLio.Utils;

namespace UES.API
{
    /// <summary>
    /// 提供常用印章（PDF、OFD）验证及读取印章信息等API(二代盾)
    /// </summary>
    public class UAEKey : UApi
    {
        private UAEKey()
        {
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="apiLic">调用许可,保留参数，未使用</param>
        public UAEKey(string apiLic = "") : base()
        {
            // The result is not checked here; a failed licence check leaves the base flag unset,
            // so every later CheckInvokeFn call returns false.
            CheckInvoked(apiLic);
        }
        /// <summary>
        /// [DKC7010]读取印章匙内密钥绑定的本地印章信息
        /// </summary>
        /// <param name="parm">json参数说明 keyPin(string)印章匙PIN码 single(boolean)true-只返回当前单位印章false-所有印章</param>
        /// <returns></returns>
        public string DKC7010(Dictionary<string, object> parm)
        {
            try
            {
                // CheckInvokeFn receives this method's name through CallerMemberName, so renaming
                // the method changes which authorisation entry is looked up.
                if (!CheckInvokeFn())
                {
                    return FnInvokeFail();
                }
                //示例参数 { "keyPin" : "x", "single" : true }
                var keyPin = parm.GetString("keyPin");
                var single = parm.GetBoolean("single");
                // When single is true the selector "FSDN" is passed; otherwise an empty selector
                // is passed.
                return KeyUtils.GetKeyEncDn(keyPin, single ? "FSDN" : "");
            }
            catch (System.Exception e)
            {
                return UReturn.TraceResult(e);
            }
        }
        /// <summary>
        /// [DKC7012]根据企业信息读取印章匙指定印章信息
        /// </summary>
        /// <param name="parm">json参数说明 corpName(印章名称)或corpCode(企业注册号或企业组织代码)不能同时为空</param>
        /// <returns></returns>
        public string DKC7012(Dictionary<string, object> parm)
        {
            try
            {
                if (!CheckInvokeFn())
                {
                    return FnInvokeFail();
                }
                //示例参数 { "keyPin" : "x", "corpName" : "示例单位", "corpCode" : "000000000000000000" }
                var keyPin = parm.GetString("keyPin");
                var corpName = parm.GetString("corpName");
                var corpCode = parm.GetString("corpCode");
                // Unlike DKC7010, the selector is fixed to "CKDN", and the corporate name and code
                // narrow the lookup.
                return KeyUtils.GetKeyEncDn(keyPin, "CKDN", corpName, corpCode);
            }
            catch (System.Exception e)
            {
                return UReturn.TraceResult(e);
            }
        }
        /// <summary>
        /// [DKC7014]获取印章匙关联印章的X509证书
        /// 根据印章匙UKey获取证书基本信息
        /// </summary>
        /// <param name="withPubKey">tbsCert第三段（证书公钥）信息转换为字典</param>
        /// <returns></returns>
        public string GetX509Cert(bool withPubKey = false)
        {
            // This method has no try/catch, so exceptions from the certificate lookup reach the
            // caller instead of being turned into a traced result.
            if (!CheckInvokeFn())
            {
                return FnInvokeFail();
            }
            var x509Cert = Pridevio.Cores.UTCert.ToUtcX509Cert(Pridevio.Cores.UTCert.GetX509CertByPkcs(), true);
            if (x509Cert != null)
            {
                // Stores the DN and algorithm in static PridevioEUkey fields as a side effect, for
                // later calls in the process.
                PridevioEUkey.CertDn = x509Cert.SubjectName;
                PridevioEUkey.CertAlg = x509Cert.CertAlg;
                // The public key is converted only when it is both requested and present; in every
                // other case it is set to null before serialization.
                if (withPubKey && !string.IsNullOrEmpty(x509Cert.TbsPublicKey))
                {
                    x509Cert.TbsPublicKey = Pridevio.Security.ConvertUtil.ToTbsPublicKey(x509Cert.TbsPublicKey);
                }
                else
                {
                    x509Cert.TbsPublicKey = null;
                }
            }
            return UReturn.JsonResult(x509Cert, true);
        }
        /// <summary>
        /// 客户端版本信息：Digit（客户端位数32/64）、Version（客户端版本）
        /// </summary>
        /// <returns></returns>
        public string GetVerType()
        {
            // Reports the client bitness and version from configuration, without any licence or
            // function check.
            return UReturn.JsonResult(new Dictionary<string, string> { { "Digit", UECfgs.CBit }, { "Version", UtcECfg.Version } }, true);
        }
    }
}
