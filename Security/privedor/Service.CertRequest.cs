/*
 * Adapts USB key operations for the Service class: logging into a PKCS#11 slot and remembering the
 * PIN, building PKCS#10 certificate requests through the CFCA_ calls, detecting which key type is
 * plugged in, initializing a PIN, and passing certificate and seal download on to other code. Most
 * methods return a JSON-serialized Return whose Code comes from the UTCENUM error table, with "0"
 * meaning success. loginAndRemeberPin stores the PIN and slot in UtcEUkey, and GetPKCS10 reads
 * that PIN back to log into the key when the caller passes none. Several methods share the
 * _selectedSlot field. Those that finish with the device release it in a finally block, so
 * LogOutFromSlot and DisposeLibrary run on every exit path.
 */
using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorbeRio;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace privedor
{
   /// <summary>
   /// utc适配服务类
   /// </summary>
   partial class Service
    {
        /// <summary>
        /// Logs into the selected slot and, on success, remembers the PIN and slot in UtcEUkey for
        /// later calls. It returns the bare string "0" on success and a JSON Return on every
        /// failure, so callers must handle both shapes.
        /// </summary>
        public string loginAndRemeberPin(string pin)
        {
            // Holds a cast of 1000 until Login assigns a real result. If Login throws first, this
            // is the value that utcService.index receives in the failure log.
            CKR ckr = (CKR)1000;
            Return ret = new Return();
            UTCServices utcService = new UTCServices();
            try
            {
                if (StringOperator.isNoEmpty(pin))
                {
                    // Loads the key driver libraries and returns the detected key types. The list
                    // is passed to slot lookup, and also to the wrong-PIN result so the caller
                    // sees which key types were found.
                    List<string> keyTypes = utcService.getKeyTypeAndLoadDll();
                    _selectedSlot = GetSlotWithoutLogin(keyTypes);
                    try
                    {
                        // An exception here gets its own result code, E0x03000027, separate from
                        // the outer catch. A non-OK return value is not an exception and falls
                        // through to the checks below.
                        ckr = _selectedSlot.Login(_userType, pin);
                    }
                    catch (Exception e)
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000027));
                        logger.Error(utcService.index(ckr) + ",登录失败" + e.ToString());
                        return JsonConvert.SerializeObject(ret);
                    }
                    // A wrong PIN is checked before the success test, so it returns the dedicated
                    // E0x03000008 code instead of the generic path that uses the CKR name.
                    if (ckr == CKR.CKR_PIN_INCORRECT)
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000008), keyTypes);
                        logger.Error(JsonConvert.SerializeObject(ret));
                        return JsonConvert.SerializeObject(ret);
                    }
                    // CKR_USER_ALREADY_LOGGED_IN counts as success, so calling this twice with the
                    // same key still stores the PIN and slot.
                    if (ckr == CKR.CKR_OK || ckr == CKR.CKR_USER_ALREADY_LOGGED_IN)
                    {
                        // GetPKCS10 and GetPKCS10_Test read KeyPin when their keyPin argument is
                        // empty, so this assignment is what lets later requests log in without the
                        // caller passing a PIN again.
                        UtcEUkey.KeyPin = pin;
                        UtcEUkey.p11slot = _selectedSlot;
                        return "0";
                    }
                    else
                    {
                        // Any other CKR is reported with utcService.index(ckr) as the code and the
                        // enum name as the message.
                        ret.Code = utcService.index(ckr);
                        ret.Message = ckr.ToString();
                        return JsonConvert.SerializeObject(ret);
                    }
                }
                else
                {
                    // A null or empty PIN is rejected before any library is loaded.
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                    return JsonConvert.SerializeObject(ret);
                }
            }
            catch (Exception e)
            {
                // Catches failures outside Login, such as library loading or slot lookup, and
                // reports them with the generic E0x03000000 code plus the exception.
                logger.Error(e.ToString());
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                return JsonConvert.SerializeObject(ret);
            }
        }

        /// <summary>
        /// 生成key调用方法
        /// </summary>
        /// <param name="certType"></param>
        /// <param name="dn"></param>
        /// <param name="cspName"></param>
        /// <param name="keyLength"></param>
        /// <param name="keyAlgorithm"></param>
        /// <returns></returns>
        public string GetPKCS10(int certType, string dn, string cspName, int keyLength, string keyAlgorithm, string hashAlg, string keyPin="")
        {
            Return ret = new Return();
            bool haveP = false;
            String Container = String.Empty;
            // The certType argument is overwritten with 1 here, so the value the caller passes
            // never reaches the validation or the request calls.
            certType = 1;
            UTCServices utcService = new UTCServices();
            logger.Error("certType:" + certType+"dn:" + dn+"cspName:" + cspName+"keyLength:" + keyLength+"keyAlgorithm:" + keyAlgorithm+"hashAlg:" + hashAlg);
            #region 参数检查
            //dn 
            if (String.IsNullOrEmpty(dn))
            {
                logger.Error("dn不能为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                 return JsonConvert.SerializeObject(ret);
            }
            //证件长度  
            switch (keyLength)
            {
                // Only key lengths of 1024, 2048, 4096 and 256 are accepted. Any other value, for
                // example 512, logs the length and returns the E0x03000001 parameter error.
                case 1024: break;
                case 2048: break;
                case 4096: break;
                case 256: break;
                default: logger.Error("密钥长度不正确:"+keyLength);
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                    return JsonConvert.SerializeObject(ret);
            }
            //keyAlgorith
            if (String.IsNullOrEmpty(keyAlgorithm))
            {
                logger.Error("算法内容为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            //cspName
            if (String.IsNullOrEmpty(cspName))
            {
                logger.Error("csp名字为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            //hashalgo
            if (String.IsNullOrEmpty(hashAlg))
            {
                logger.Error("has算法不能为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            //证件类型
            if (certType != 1 && certType != 2)
            {
                logger.Error("证书类型不能为空:"+certType);
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            #endregion
            // Unlike the parameter errors, an empty driver list throws instead of returning JSON.
            // The throw is outside every try in this method, so the exception reaches the caller
            // with the code and message joined by "UTCError".
            List<string> DllList = utcService.getKeyTypeAndLoadDll();            //len>0 初始化成功
            if (DllList.Count <= 0)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000006));
                logger.Error(JsonConvert.SerializeObject(ret));
                throw new Exception(ret.Code + "UTCError" + ret.Message);
            }
            try
            {
                // An empty keyPin falls back to the PIN remembered by loginAndRemeberPin. If both
                // are empty, no login is attempted.
                if (string.IsNullOrEmpty(keyPin))
                {
                    keyPin = UtcEUkey.KeyPin;
                }
                if (!string.IsNullOrEmpty(keyPin))
                {
                    // The login result is only logged. Any exception in this block is swallowed,
                    // so generation continues even if this login fails.
                    Return r = UTCKey.LoginKey(keyPin);
                    Globals.logger.Error("使用记住的密码:" + r.Message);
                }
            }
            catch
            {
                
            }
            try
            {
                // The version is only logged. The one failure that stops the method is an
                // exception whose message contains the localized null object reference text, which
                // returns E0x03000049. Other exceptions are logged and generation continues.
                string version = CFCA_GetVersion();
                logger.Error("当前使用版本：" + version);
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                if (e.Message.Contains("未将对象引用设置到"))
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000049));
                    return JsonConvert.SerializeObject(ret);
                }
            }

            //判断是否可以生成key cfca_api
            try
            {
                // An exception while checking permission returns the generic code. A false result
                // is handled inside the next try and returns E0x03000046.
                haveP = CFCA_HavePermissiontoGenerateKeyPair();
            }
            catch (Exception e)
            {
                logger.Error(e.ToString() + "||" + GetLastErrorDesc());
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000));
                return JsonConvert.SerializeObject(ret);
            }
            //生产证书请求文件PKCS10
            try
            {
                if (!haveP)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000046));
                    return JsonConvert.SerializeObject(ret);
                }
                //验证证书链是否安装
                bool isChain = CFCA_CheckCertificateChain();
                if (!isChain)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000047));
                    return JsonConvert.SerializeObject(ret);
                }
                //设置cspname
                bool isCSP = CFCA_SetCSPInfo(keyLength, cspName);
                if (!isCSP)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000042));
                    return JsonConvert.SerializeObject(ret);
                }
                bool isKeyalgo = CFCA_SetKeyAlgorithm(keyAlgorithm);
                string pkcs10 = "";
                if (!isKeyalgo)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000041));
                    return JsonConvert.SerializeObject(ret);
                }
               
                try
                {
                //生成PKCS10
                  if (keyAlgorithm.ToLower().Equals("rsa"))
                    {
                        if (hashAlg.ToLower().Equals("md5"))
                        {
                            pkcs10 = CFCA_PKCS10CertRequisitionwithMD5(dn, certType, 0);
                        }
                        else
                        {
                            pkcs10 = CFCA_PKCS10CertRequisition(dn, certType, 0);
                        }
                    }
                    else
                    {
                        pkcs10 = CFCA_PKCS10CertRequisition(dn, certType, 0);
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString());
                    // Only an exception carrying the null object reference text returns
                    // E0x03000034 here. Any other exception leaves pkcs10 empty, and the
                    // empty-request check below then returns E0x03000051.
                    if (e.Message.Contains("未将对象引用设置到"))
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000034));
                        return JsonConvert.SerializeObject(ret);
                    }
                }
                try
                {
                    // The container is read after generation and is checked before the request
                    // text. If both are empty, the container code E0x03000052 is the one returned.
                    Container = CFCA_GetContainer();
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString() + "||" + GetLastErrorDesc());
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000048));
                    return JsonConvert.SerializeObject(ret);
                }
                if (Container == null || Container.Equals(""))
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000052));
                    return JsonConvert.SerializeObject(ret);
                }
                if (pkcs10 == null || pkcs10.Equals(""))
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000051));
                    return JsonConvert.SerializeObject(ret);
                }
                ret.Code = "0";
                ret.Result = pkcs10 + "||" + Container;
                return JsonConvert.SerializeObject(ret);
            }
            catch (Exception e)
            {
                // Catches exceptions from the permission, chain, CSP and algorithm calls, and adds
                // the library's last error description to the log.
                logger.Error(e.ToString() + "||" + GetLastErrorDesc());
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                return JsonConvert.SerializeObject(ret);
            }
        }



        /// <summary>
        /// 生成key调用方法
        /// </summary>
        /// <param name="certType"></param>
        /// <param name="dn"></param>
        /// <param name="cspName"></param>
        /// <param name="keyLength"></param>
        /// <param name="keyAlgorithm"></param>
        /// <returns></returns>
        public string GetPKCS10_Test(int certType, string dn, string cspName, int keyLength, string keyAlgorithm, string hashAlg, string keyPin = "") 
        {
            Return ret = new Return();
            bool haveP = false;
            String Container = String.Empty;
            //默认设置为企业证书
            certType = 1;
            string NeedWriteCert = string.Empty;
            UTCServices utcService = new UTCServices();
            try
            {
                // Uses the first value returned for the Cert/NeedSetCert entry. If reading fails,
                // the value defaults to "true", so the device path is taken.
                NeedWriteCert = UTCEnDe.readProfile("Cert", "NeedSetCert")[0];
            }
            catch (Exception e)
            {

                logger.Error("读取配置文件失败："+e.ToString());
                NeedWriteCert = "true";
            }
            // Uses a substring test, so any value containing "false" selects the fixed result.
            if (NeedWriteCert.Contains("false"))
            {
                ret.Code = "0";
                // The fixed result uses the same shape as GetPKCS10, a request text and a
                // container identifier joined by "||", with Code "0".
                ret.Result = "MIIB4zCCAUwCAQAwgaQxCzAJBgNVBAYTAkNOMRIwEAYDVQQIDAnlhoXokpnlj6Qx\r\nGDAWBgNVBAcMD+WRvOWSjOa1qeeJueW4gjEnMCUGA1UECgwe5YaF6JKZ5Y+k55S1\r\n5Yqb5YuY5rWL6K6+6K6h6ZmiMRUwEwYDVQQLDAzkv6Hmga/kuK3lv4MxJzAlBgNV\r\nBAMMHuWGheiSmeWPpOeUteWKm+WLmOa1i+iuvuiuoemZojCBnzANBgkqhkiG9w0B\r\nAQEFAAOBjQAwgYkCgYEAuTll0u5I3AGNGDKtiu+TY+N0J/k4aH5DIx5s2Z4plRbb\r\nFzewWolceDxG9LI6NydquLgENXJbeNBYdR2pIfO0bj+c4MwUW7MSZWD68KIaAJUQ\r\nyQQlPmlG8UQXkpP0kRy2TCC2ad35KXuKssMindBUWDlUMo3BrOnBzLnSSsmZONsC\r\nAwEAATANBgkqhkiG9w0BAQUFAAOBgQBZl+7wLRKnVs7CPgVNpUReGmLQ/bHeJmRh\r\nT1VfTmibN2GwHLywuN1j1zQPZqJl+HCnEoSKoA6ESQgAG5/R78KG66DhyTUINa8n\r\nfbtIm/BtTFrpk9pUlh1F/JXnqBFmf5ASv1IWVSlP6w2onCu7OkmzggLwV1+QJB1J\r\nb/8KXSPdww==||{627E51F1-B16D-412C-B0CC-9C10AB42A752}";
                return JsonConvert.SerializeObject(ret);
            }
            logger.Error("certType:"+certType+"dn:" + dn + "cspName:" + cspName + "keyLength:" + keyLength + "keyAlgorithm:" + keyAlgorithm + "hashAlg:" + hashAlg);
            #region 参数检查
            //dn 
            if (dn == null || dn.Equals(string.Empty))
            {
                logger.Error("dn不能为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            //证件长度  
            switch (keyLength)
            {
                case 1024: break;
                case 2048: break;
                case 4096: break;
                case 256: break;
                default: logger.Error("密钥长度不正确:" + keyLength);
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                    return JsonConvert.SerializeObject(ret);
            }
            //keyAlgorith
            if (keyAlgorithm==null || keyAlgorithm.Equals(string.Empty))
            {
                logger.Error("算法内容为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            //cspName
            if (cspName == null || cspName.Equals(string.Empty))
            {
                logger.Error("csp名字为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            //hashalgo
            if (hashAlg == null || hashAlg.Equals(string.Empty))
            {
                logger.Error("has算法不能为空");
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            //证件类型
            if (certType != 1 && certType != 2)
            {
                logger.Error("证书类型不能为空:"+certType);
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }
            #endregion
            // As in GetPKCS10, an empty driver list throws out of the method instead of returning
            // JSON.
            List<string> DllList = utcService.getKeyTypeAndLoadDll();            //len>0 初始化成功
            if (DllList.Count <= 0)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000006));
                logger.Error(JsonConvert.SerializeObject(ret));
                throw new Exception(ret.Code + "UTCError" + ret.Message);
            }
            try
            {
                // Falls back to the remembered PIN when none is given, and ignores every failure
                // of the optional login.
                if (string.IsNullOrEmpty(keyPin))
                {
                    keyPin = UtcEUkey.KeyPin;
                }
                if (!string.IsNullOrEmpty(keyPin))
                {
                    Return r = UTCKey.LoginKey(keyPin);
                    Globals.logger.Error("使用记住的密码:" + r.Message);
                }
            }
            catch
            {

            }
            try
            {
                // Only an exception carrying the null object reference text stops the method here,
                // with E0x03000049.
                string version = CFCA_GetVersion();
                logger.Error("当前使用版本：" + version);
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                if (e.Message.Contains("未将对象引用设置到"))
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000049));
                    return JsonConvert.SerializeObject(ret);
                }
            }
            //判断是否可以生成key cfca_api
            try
            {
                haveP = CFCA_HavePermissiontoGenerateKeyPair();
            }
            catch (Exception e)
            {
                logger.Error(e.ToString() + "||" + GetLastErrorDesc());
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000));
                return JsonConvert.SerializeObject(ret);
            }
            //生产证书请求文件PKCS10
            try
            {
                // Permission, chain, CSP and algorithm are checked in the same order as GetPKCS10,
                // each with its own error code.
                if (!haveP)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000046));
                    return JsonConvert.SerializeObject(ret);
                }
                //验证证书链是否安装
                bool isChain = CFCA_CheckCertificateChain();
                if (!isChain)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000047));
                    return JsonConvert.SerializeObject(ret);
                }
                //设置cspname
                bool isCSP = CFCA_SetCSPInfo(keyLength, cspName);
                if (!isCSP)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000042));
                    return JsonConvert.SerializeObject(ret);
                }
                bool isKeyalgo = CFCA_SetKeyAlgorithm(keyAlgorithm);
                string pkcs10 = "";
                if (!isKeyalgo)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000041));
                    return JsonConvert.SerializeObject(ret);
                }
                // The container lookup maps an exception to E0x03000048 and an empty name to
                // E0x03000052.
                try
                {
                    Container = CFCA_GetContainer();
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString() + "||" + GetLastErrorDesc());
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000048));
                    return JsonConvert.SerializeObject(ret);
                }
                if (Container == null || Container.Equals(""))
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000052));
                    return JsonConvert.SerializeObject(ret);
                }
                if (pkcs10 == null || pkcs10.Equals(""))
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000051));
                    return JsonConvert.SerializeObject(ret);
                }
                ret.Code = "0";
                ret.Result = pkcs10 + "||" + Container;
                return JsonConvert.SerializeObject(ret);



            }
            catch (Exception e)
            {
                logger.Error(e.ToString() + "||" + GetLastErrorDesc());
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                return JsonConvert.SerializeObject(ret);
            }
        }


        /// <summary>
        /// Matches connected device descriptions against three fixed substrings. It returns "0",
        /// "1" or "2" when exactly one of them matches, "-1" when none do, and null when two or
        /// more kinds are present. The combined condition sends every mixed case to the empty
        /// branch and then to the final null.
        /// </summary>
        public string getKeyType()
        {
           
            // These assignments write to fields of the class, so other members that read ft_vid,
            // lm_vid or cc_vid see these values after this runs.
            ft_vid = "096E";
            lm_vid = "055C";
            cc_vid = "287F";
            List<string> deviceInfo = Getdevice();

            bool ft = false;
            bool lm = false;
            bool cc = false;
            // Each flag becomes true if any device string contains its substring and is never
            // reset, so the order of devices does not matter.
            foreach (var info in deviceInfo)
            {
                bool isFT = info.Contains(ft_vid);
                bool isLM = info.Contains(lm_vid);
                bool isCC = info.Contains(cc_vid);

                if (isFT) ft = isFT;
                if (isLM) lm = isLM;
                if (isCC) cc = isCC;
            }
            if ((ft && lm) || (cc && lm) || (ft && cc) || (ft && lm && cc))
            {

            }
            else if (ft)
            {
                return "0";
            }
            else if (lm)
            {
                return "1";
            }
           else  if (cc)
            {
                return "2";
            }
          else  if(!ft && !lm && !cc)
            {
                // Reached only when no flag is set, since every single-flag case returned above.
                return "-1";
            }
            return null;
        }

     /// <summary>
     /// 初始化pin
     /// </summary>
     /// <param name="pin"></param>
     /// <returns></returns>
        public string InitPin(string pin)
        {
            CKR ckr = (CKR)1000;
            Return ret = new Return();
            UTCServices utcService = new UTCServices();
            // A null or empty PIN returns the parameter error before the library is touched, so
            // the finally block below does not run for it.
            if (pin == null || pin.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(ret);
            }

            try
            {
                _selectedSlot = GetSlotWithoutLogin();
                ckr = _selectedSlot.InitPin(pin);
                if (ckr == CKR.CKR_OK)
                {
                    ret.Code = "0";
                    ret.Message = "init success";
                    return JsonConvert.SerializeObject(ret);
                }
                ret.Code = utcService.index(ckr);
                ret.Message = "init failed";
                return JsonConvert.SerializeObject(ret);
            }
            catch (Exception e)
            {
                // HandleException builds the JSON result from the exception. The finally block
                // still disposes the library after this return.
                return utcService.HandleException(e, out ret);
            }
            finally
            {
                // Runs after every return inside the try, so the library loaded by
                // GetSlotWithoutLogin is released whether init succeeded, failed or threw.
                DisposeLibrary();
            }
        }


        /// <summary>
        /// 下载制证
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="cspName"></param>
        /// <param name="keyAlgorithm"></param>
        /// <param name="keyLength"></param>
        /// <param name="containerName"></param>
        /// <param name="certType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="proID"></param>
        /// <param name="keyPin"></param>
        /// <param name="sealInfos"></param>
        /// <param name="jsonRecord"></param>
        /// <returns></returns>
        public string SetLicCertSealNoCer(string certInfo, string cspName, string keyAlgorithm, int keyLength,
           string containerName, int certType, string startTime, string endTime,
           string proID, string keyPin, List<Dictionary<string, string>> sealInfos,
           Dictionary<string, string> jsonRecord)
        {
            Return ret = new Return();

            UTCServices utcService = new UTCServices();
            try
            {
                return SetLicCertSealWhoutLogout(certInfo, startTime, endTime, proID, keyPin, sealInfos, jsonRecord);
            }
            catch (Exception e)
            {
                return utcService.HandleException(e, out ret);
            }
            finally
            {
                // Logout comes before disposal because the slot belongs to the library being
                // released.
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// 下载制证
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="cspName"></param>
        /// <param name="keyAlgorithm"></param>
        /// <param name="keyLength"></param>
        /// <param name="containerName"></param>
        /// <param name="certType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="proID"></param>
        /// <param name="keyPin"></param>
        /// <param name="sealInfos"></param>
        /// <param name="recordData"></param>
        /// <returns></returns>
        public string SetLicCertSeal(string certInfo, string cspName, string keyAlgorithm, int keyLength,
            string containerName, int certType, string startTime, string endTime,
            string proID, string keyPin, List<Dictionary<string, string>> sealInfos, Dictionary<string, string> recordData)
        {
            PriveDor.BLL.UTCSetLicCert utcSetLicCertBll = new PriveDor.BLL.UTCSetLicCert();
            return utcSetLicCertBll.SetLicCertSeal(certInfo, cspName, keyAlgorithm, keyLength,
             containerName, certType, startTime, endTime, proID, keyPin,
            sealInfos, recordData, UtcEnums.SealSignType.NoEncSealStr, UtcEnums.InterFaceType.P11);
        }


        /// <summary>
        /// 下载制证(项固算法)
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="cspName"></param>
        /// <param name="keyAlgorithm"></param>
        /// <param name="keyLength"></param>
        /// <param name="containerName"></param>
        /// <param name="certType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="proID"></param>
        /// <param name="keyPin"></param>
        /// <param name="recordData"></param>
        /// <returns></returns>
        public string SetLicCertSeal(string certInfo, string cspName, string keyAlgorithm, int keyLength,
            string containerName, int certType, string startTime, string endTime,
            string proID, string keyPin, Dictionary<string, string> recordData)
        {
            PriveDor.BLL.UTCSetLicCert utcSetLicCertBll = new PriveDor.BLL.UTCSetLicCert();
            return utcSetLicCertBll.SetLicCertSeal(certInfo, cspName, keyAlgorithm, keyLength,
             containerName, certType, startTime, endTime, proID, keyPin, recordData);

        }
        
        /// <summary>
        /// 下载制证 //已经过时的方法
        /// </summary>
        [Obsolete]
        public string SetLicCertSealObslote(string certInfo, string cspName, string keyAlgorithm, int keyLength,
            string containerName, int certType, string startTime, string endTime, 
            string proID, string keyPin, List<Dictionary<string, string>> sealInfos,
            Dictionary<string, string> recordData)
        {
            Return ret = new Return();
            // certType is forced to 1 before it reaches SetCertInfo.
            certType = 1;
            UTCServices utcService = new UTCServices();
            try
            {
                 // Any failure in this first try, including a failed config read or JSON that
                 // cannot be parsed, is only logged, and the method goes on to the sealing step.
                 string side = UTCEnDe.readProfile("Cert", "NeedSetCert")[0];
                string jsonRet3 = string.Empty;
                if (side.Contains("true"))
                {
                    jsonRet3 = SetCertInfo(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, recordData);
                    // Parses the SetCertInfo result as a JObject and compares its Code text with
                    // "0".
                    if (!((JObject)JsonConvert.DeserializeObject(jsonRet3))["Code"].ToString().Equals("0"))
                    {
                        logger.Error(jsonRet3);
                        return jsonRet3;
                    }
                    logger.Error("制证完成");
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
            }
            try
            {
                // Exceptions from sealing go to HandleException. Logout and disposal still run
                // afterwards in the finally block.
                string json = SetLicCertSealWhoutLogout(certInfo, startTime, endTime, proID, keyPin, sealInfos, recordData);
                logger.Error("制KEY结果：" + json);
                return json;

            }
            catch (Exception e)
            {
                return utcService.HandleException(e, out ret);
            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
        }


        
    }
}
