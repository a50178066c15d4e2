/*
 * Certificate and USB-key helpers for signing: they choose and check the signing certificate,
 * classify certificates and hash names as SM2 or SM3, and send SM2 signing to a driver picked by
 * the key's CSP name. State is shared through the PridevioEUkey globals. GetSignerCertUKey stores
 * the chosen certificate, AreSM3Hash can set CertAlg, and CheckCertUsage sets CertUsage.
 * SignMsgBySM2Key reads KeyCsp and CertUsage, so it signs with whatever those globals last held.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Entities;
using Pridevio.Cores;
using TorbeRio;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;

namespace ZalneLio
{
    /// <summary>
    /// 数字证书及EUKey签章所需要的操作
    /// </summary>
    internal class CertUtils
    {
        //CSP名称只检测固定的几个
        internal static string CSP_LM_PRIDEVIO = "NJYT CSP for GM3000 V1.0";
        /// <summary>
        /// SignMsgBySM2Key matches the CFCA, JinKe and Longmai names by substring, so a CSP name
        /// that only contains one of them still selects that branch.
        /// </summary>
        internal static string CSP_LM = "Longmai mToken GM3000 CSP V1.1";
        internal static string CSP_LM_CFCA = "Longmai GM3000 for CFCA CSP V1.1";
        internal static string CSP_CFCA = "CFCA FOR UKEY CSP v1.1.0";
        internal static string CSP_JINKE = "JinKe CSP for SGCC v1.1.0";

        /// <summary>
        /// Unlike the names above, this one is matched by exact equality.
        /// </summary>
        internal static string CSP_LM_TW = "Longmai GM3000 for itrus CSP V1.1";

        ///<summary> 从证书中获取证书类型 </summary>
        internal static string GetCertType(X509Certificate2 cert)
        {
            string signAlgOid = cert.SignatureAlgorithm.Value;
            // Calling Equals on the literal keeps a null OID value from throwing; it just yields
            // RSA.
            if ("1.2.156.10197.1.501".Equals(signAlgOid))
            {
                return "SM2";
            }
            else
            {
                // Any other algorithm, not only RSA ones, is reported as RSA.
                return "RSA";
            }
        }
        /// <summary>
        /// 通过证书获取 CN
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        internal static string GetCertCN(byte[] rawData)
        {
            // A null or empty buffer gives an empty CN without building a certificate; malformed
            // bytes still throw from the X509Certificate2 constructor.
            if (rawData == null || rawData.Length == 0) { return string.Empty; }
            return GetCertCN(new X509Certificate2(rawData));
        }
        /// <summary>
        /// 获取证书的CN
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        internal static string GetCertCN(X509Certificate2 cert)
        {
            if (cert == null) { return string.Empty; }
            return Pridevio.Utils.CertUtil.ParseCDn(cert.Subject).CN;
        }

        #region 证书有效性控制
        ///<summary> 从硬件介质中获取签名证书，并根据签名算法及证书Dn判断或重新获取签名证书 
        ///1.根据证书算法确定硬件介质类型、SM2只能Pkcs方式、RSA两种方式
        ///2.CN不固定、且证书未初始化或算法与数据库中不一致时、重新从硬件中获取</summary>
        ///<param name="certAlg">需签名的证书算法</param>
        ///<param name="certDn">需签名的证书DN</param>
        ///<param name="xcert">出参：签名证书</param>
        ///<returns>OK表示正常，其他错误</returns>
        internal static string GetSignerCertUKey(string certAlg, string certDn, out X509Certificate2 xcert)
        {
            // Set whenever the certificate is read fresh from the medium, so that only fresh
            // certificates are validated and cached at the end.
            bool reInitCert = false;
            //1.直接从GLOBAL中缓存中获取
            xcert = PridevioEUkey.GetX509Cert();

            //2.从数据库缓存中获取证书及算法、退化到普通证书
            certAlg = UTCert.AnalyCertAlg(certAlg, certDn, xcert);
            // An empty algorithm from AnalyCertAlg drops the cached certificate and re-reads
            // through PKCS, taking the algorithm from that certificate.
            if (string.IsNullOrEmpty(certAlg))
            {
                xcert = UTCert.GetX509CertByPkcs();
                if (xcert == null)
                {
                    return UReturn.ErrJsonResult(CODECLA.E0x05000003);
                }
                certAlg = xcert.SignatureAlgorithm.Value;
                reInitCert = true;
            }

            //3.从USBKey或软证书中获取证书[获取签名证书]
            //传入的签名证书的DN不安全则使用读取第一个证书
            //使用默认签名证书的DN不安全则读取第一个证书
            if (AreSM2Cert(certAlg))
            {//SM2签名证书只能使用Pkcs方式
                // For SM2 a cached certificate is kept even when it has no PrivateKey, since
                // signing goes through the key driver rather than the .NET key.
                if (xcert == null)
                {
                    xcert = UTCert.GetX509CertByPkcs();
                    reInitCert = true;
                }
            }
            else
            {
                // For RSA a cached certificate with no PrivateKey is replaced by a lookup on
                // certDn, filtered by DN only when AreSafeDn allows it.
                if (xcert == null || xcert.PrivateKey == null)
                {
                    bool useSafeDn = AreSafeDn(certDn);
                    xcert = UTCert.GetAvailableX509Cert(certDn, useSafeDn, "signer");
                    reInitCert = true;
                }
            }
            if (xcert == null)
            {
                return UReturn.ErrJsonResult(CODECLA.E0x05000003);
            }

            //4.更新并检测证书
            if (reInitCert)
            {
                string ret = "";
                // A certificate reused from the cache skips this check; only newly read ones are
                // validated before being stored.
                if (!Pridevio.Utils.CertUtil.ValidX509Cert(xcert, out ret))
                {
                    Globals.logger.Info(string.Format("证书有效性检验不通过，DN:{0}, 原因:{1}", certDn, ret));
                    return UReturn.ErrJsonResult(CODECLA.E0x05100002, ret);
                }
                //保存更新的签名证书
                PridevioEUkey.SetX509Cert(xcert);
            }
            return "OK";
        }
        ///<summary> 判断证书或算法是国密SM2证书或算法 </summary>
        ///<param name="certAlg">签名算法</param>
        ///<param name="certDn">证书DN</param>
        ///<returns>true表示为国密SM2算法</returns>
        internal static bool AreSM2Cert(string certAlg, string certDn = "")
        {
            // With no algorithm given, the global CertAlg is used only when certDn equals the
            // global CertDn. An empty certDn never matches, so the default call tests only the
            // OID.
            if (string.IsNullOrEmpty(certAlg)
                && AreSameDn(certDn, PridevioEUkey.CertDn))
            {
                certAlg = PridevioEUkey.CertAlg;
            }
            // The DN test is a case-sensitive substring test, so a subject containing "SM2" counts
            // as SM2 whatever its algorithm.
            if ("1.2.156.10197.1.501" == certAlg || (!string.IsNullOrEmpty(certDn) && certDn.Contains("SM2")))
            {
                return true;
            }
            return false;
        }
        ///<summary> 判断证书是否国密SM2证书或算法 </summary>
        ///<param name="cert">待检测的证书</param>
        ///<param name="certAlg">SM2证书的签名算法</param>
        ///<returns>true表示为国密SM2算法</returns>
        internal static bool AreSM2Cert(X509Certificate2 cert, string certAlg = null)
        {
            string certDn = "";
            // The certificate is read only when certAlg is empty. If an algorithm is passed,
            // certDn stays empty and only the OID decides.
            if (string.IsNullOrEmpty(certAlg) && cert != null)
            {
                certAlg = cert.SignatureAlgorithm.Value;
                certDn = cert.Subject;
            }
            return AreSM2Cert(certAlg, certDn);
        }
        ///<summary> 判断哈希算法是不是SM3 </summary>
        ///<param name="hashAlg">哈希算法</param>
        ///<param name="bSetCertAlg">是否设置证书为SM2</param>
        ///<returns>true表示为SM3</returns>
        internal static bool AreSM3Hash(string hashAlg, bool bSetCertAlg = false)
        {
            if (!string.IsNullOrEmpty(hashAlg))
            {
                // The name is first normalised through iTextSharp's digest lookup and upper-cased,
                // so "sm3" and "SM3" match alike.
                hashAlg = iTextSharp.text.pdf.security.DigestAlgorithms.GetDigest(hashAlg).ToUpper();
                if (hashAlg.Equals("SM3") || hashAlg.Equals("SM-3"))
                {
                    if (bSetCertAlg)
                    {
                        // Side effect on the global state: later AreSM2Cert calls with an empty
                        // algorithm and the global DN will then see SM2.
                        PridevioEUkey.CertAlg = "1.2.156.10197.1.501";
                    }
                    return true;
                }
            }
            return false;
        }

        ///<summary> 判断接口版本或证书DN是否使用安全CN </summary>
        ///<param name="ver">接口版本开始</param>
        ///<param name="certDn">证书DN</param>
        internal static bool AreSafeDn(string ver, string certDn)
        {
            // Interface version "20" counts as safe whatever the DN holds.
            bool isSafe = "20".Equals(ver);
            if (!isSafe)
            {
                isSafe = AreSafeDn(certDn);
            }
            return isSafe;
        }

        ///<summary> 判断证书DN是否在CN中没有中文配置 </summary>
        internal static bool AreSafeDn(string certDn)
        {
            // Any "CN" anywhere in the DN, in any case, makes it unsafe. For example, "O=Org" is
            // safe but "O=Org, CN=Name" is not, and an empty DN is never safe.
            return !string.IsNullOrEmpty(certDn) && !certDn.ToUpper().Contains("CN");
        }
        ///<summary> 判断当前证书DN是否与指定证书是同一证书 </summary>
        ///<param name="curCertDn">当前证书DN</param>
        ///<param name="lastCertDn">指定证书DN，默认使用全局的证书DN</param>
        internal static bool AreSameDn(string curCertDn, string lastCertDn = "")
        {
            if (string.IsNullOrEmpty(lastCertDn))
            {
                lastCertDn = PridevioEUkey.CertDn;
            }
            // The comparison is case-sensitive and exact, and an empty current DN is never the
            // same.
            return !string.IsNullOrEmpty(curCertDn) && curCertDn.Equals(lastCertDn);
        }

        ///<summary> 判断CSP是否CFCA </summary>
        ///<param name="csp">CSP名称</param>
        ///<returns>true表示为CFCA</returns>
        internal static bool AreCfcaCsp(string csp = "")
        {
            if (csp == "") { csp = GetCspName(); }
            // Exact equality here, unlike the substring tests used when signing.
            return csp.Equals(TorbeRio.UTCKEYTAG.cfcaCsp);
        }

        ///<summary> 获取证书的CSP名称 </summary>
        ///<returns>CSP名称</returns>
        internal static string GetCspName()
        {
            // The global CSP name wins. Otherwise the key is queried on each call, and the result
            // is not stored here.
            if (!string.IsNullOrEmpty(PridevioEUkey.KeyCsp))
            {
                return PridevioEUkey.KeyCsp;
            }
            return UTCKey.GetKeyCspName();
        }
        #endregion

        #region SM2签名
        /// <summary>
        /// 使用sm2算法对来自SKF的摘要信息进行签名，函数返回64字节RS值
        /// </summary>
        /// <param name="hash">摘要信息</param>
        /// <returns>签名值</returns>
        public static byte[] SignHashBySM2(byte[] hash, string pin)
        {
            // Passes bDigest as true, so the driver is asked to digest the input.
            return SignMsgBySM2Key(hash, pin);
        }
        /// <summary>
        /// 使用SM2算法对消息进行签名
        /// </summary>
        /// <param name="hash">消息的原文(摘要)</param>
        /// <param name="pin">PIN码</param>
        /// <param name="bDigest">是否对原文做摘要</param>
        /// <returns>返回64字节RS值</returns>
        public static byte[] SignMsgBySM2Key(byte[] hash, string pin, bool bDigest = true)
        {
            // Reads the global directly rather than through GetCspName. Only null falls back to
            // the default name, and that name matches none of the branches below, so it reaches
            // the final SKF path.
            string cspName = PridevioEUkey.KeyCsp ?? CSP_LM_PRIDEVIO;
            if (cspName.Contains(CSP_CFCA) || cspName.Contains(CSP_JINKE))
            {
                UTCSM2 cfca = new UTCSM2();
                return cfca.SignMsgBySM2KeyCF(hash, pin);
            }
            else if (cspName.Contains(CSP_LM) || cspName.Contains(CSP_LM_CFCA))
            {
                UTCSM2 cfca = new UTCSM2();
                return cfca.SignMsgBySM2KeyLM(hash, pin);
            }
            else if (cspName.Equals(CSP_LM_TW))//itrus 返回结果不一样
            {
                byte[] outs = null;
                SKF.SKFLM lm = new SKF.SKFLM();
                lm.bSignFlag = true;
                // The itrus key always signs with bSignFlag set, whatever the certificate usage.
                return lm.Asn1SignByKey(pin, hash, ref outs, bDigest, true);
            }

            byte[] inpoint = null;
            SKF.SKFLM LM = new SKF.SKFLM();
            // Only a CertUsage of exactly 256, as stored by CheckCertUsage, selects the signing
            // flag; any other value, including the initial one, selects the encryption flag.
            if (PridevioEUkey.CertUsage == 256)
            {
                LM.bSignFlag = true;//默认签名
            }
            else
            {
                LM.bSignFlag = false;//默认加密
            }

            return LM.Asn1SignByKey(pin, hash, ref inpoint, bDigest, true);
        }

        public static string SignMsgBySm2_2021(byte[] sh, string pwd)
        {
            string rs = string.Empty;
            // Uses GetCspName, so an unset KeyCsp means querying the key here.
            string cspName = GetCspName();
            if (cspName.Contains(CSP_CFCA) || cspName.Contains(CSP_JINKE))
            {
                SKFSig.SKF_SM2_CF se = new SKFSig.SKF_SM2_CF();        //多文件加签时
                rs = se.GetBase64SignMsgBySM2KeyCFCA(sh, pwd);
            }
            // Only CFCA and JinKe keys produce a Base64 signature; for any other CSP callers get
            // an empty string.
            return rs;
        }
        #endregion

        ///<summary> 检测证书包含的用途 </summary>
        ///<param name="xcert">待检测的证书</param>
        internal static void CheckCertUsage(X509Certificate2 xcert)
        {
            // A null certificate leaves the previous CertUsage in place.
            if (xcert != null)
            {
                PridevioEUkey.CertUsage = (int)Pridevio.Utils.CertUtil.GetCertUsage(xcert);
            }
        }
    }
}
