/*
 * Reads details from a PKCS#11 hardware key for the partial Service class and checks a licence
 * stored on it. GetKeyInfoWithOutLogout loads a library chosen by UTCServices and picks the first
 * slot whose token info can be read. It then logs in with the PIN, collects the data objects and
 * token info, decrypts the data object labelled "10", validates its layout and, when network flags
 * allow, checks the project remotely. GetSlotWithoutLogin repeats the slot selection without
 * logging in, and GetLisenceAndPro wraps a login call with LogOutFromSlot and DisposeLibrary in a
 * finally block. GetKeyHWInfos, GetKeyHWInfosBySkf and GetKeyCount report device details or a
 * device count as JSON, and the _selectedLibrary and _selectedSlot fields are shared state that
 * persists between these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;


using TorbeRio;
using Net.Pkcs11Interop;

using Pridevio.Utils;
using Pridevio.Entities;
using Pridevio.Cores;

using System.Text;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using System.Management;
using Pridevio.Utils.NLog;

using PriveDor.Skf.API;
using static PriveDor.Skf.SEntity;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCAuth = Pridevio.Cores.PRIDEVIOAuth;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace privedor
{
    partial class Service
    {
        /// <summary> 获取用户信息</summary>
        /// <returns>
        ///  List<object>：（ 1：Pkcs11DataObjectInfo； 2： Pkcs11TokenInfo）
        ///  
        ///  
        ///       Pkcs11TokenInfo
        ///       用于表示PKCS＃11设备或令牌。 
        ///       1、这包括硬件功能，如内存大小。 
        ///       2、应用程序认证品牌品牌。 
        ///       3、以及当前在令牌上进行的状态。 
        ///       4、例如，有多少PIN重试尝试。
        ///  </returns>
        public List<object> GetKeyInfoWithOutLogout(string pin, string proID)//参、返结果已对象方式传递
        {

            // r carries the error code and message; each failure below fills it from a code and
            // throws an Exception whose message is r.Code + "UTCError" + r.Message.
            Return r = new Return();

            // This starting value is overwritten by the Login result before any check reads it.
            CKR processResultCode = (CKR)0x000003E8;

            UTCServices services = new UTCServices();

            List<object> slotCollection = new List<object>();
            // An empty or null PIN is rejected before any library is loaded; this throw sits
            // outside the try, so it reaches the caller without the outer rewrapping.
            if (pin == null || pin == "")
            {
                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                throw new Exception(r.Code + "UTCError" + r.Message);
            }
            // These receive the exported licence object; the finally block resets both on every
            // exit.
            string outBase64Str = null;
            byte[] outBinData = null;
            try
            {
                // The key type list chooses which library LoadDllLibrary opens, and it is also
                // handed to the incorrect-PIN error below.
                List<string> cks = services.getKeyTypeAndLoadDll();

                _selectedLibrary = services.LoadDllLibrary(cks);

                if (_selectedLibrary == null)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000009));

                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                // A loaded library that exposes no slots is treated as no key being present.
                if (_selectedLibrary.Slots.Count <= 0)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000006));
                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));
                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                #region 原代码：需要先登录才能获取
                //遍历获取设备，非空的设备选中
                try
                {
                    // Picks the first slot whose ReadTokenInfo returns a non-null value; a slot
                    // that throws is logged and skipped, e.g. slots [A throws, B returns info]
                    // selects B.
                    List<Pkcs11Slot> slotss = _selectedLibrary.Slots;
                    for (int i = 0; i < slotss.Count; i++)
                    {
                        Pkcs11TokenInfo cspTokenInfo = null;
                        try
                        {
                            cspTokenInfo = slotss[i].ReadTokenInfo();
                        }
                        catch (Exception e)
                        {
                            logger.Error("查找钥匙信息出现错误：" + e);
                        }

                        if (cspTokenInfo == null)
                        {
                            logger.Info("无可用的slot");
                            continue;
                        }
                        else
                        {
                            _selectedSlot = slotss[i];
                            logger.Info("找到可用的slot");
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000000), ex);

                    logger.Error(ex.ToString());

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                // When no readable token was selected, the call ends here with E0x03000033.
                if (_selectedSlot == null)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000033));

                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }
                //作List登录
                try
                {
                    // Login reports PIN problems through its CKR return value; only exceptions
                    // thrown by the call itself are caught and wrapped here.
                    processResultCode = _selectedSlot.Login(_userType, pin);

                }
                catch (Exception ex)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000000), ex);

                    logger.Error(ex.ToString());

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                // Each PIN failure maps to its own code: incorrect PIN (E0x03000008, built with
                // the key types), locked PIN (E0x03000022) and PIN length out of range
                // (E0x03000054).
                if (processResultCode == CKR.CKR_PIN_INCORRECT)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000008), cks);

                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }
                if (processResultCode == CKR.CKR_PIN_LOCKED)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000022));

                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }
                if (processResultCode == CKR.CKR_PIN_LEN_RANGE)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000054));

                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }
                // Only CKR_OK and CKR_USER_ALREADY_LOGGED_IN go on to read the key; every other
                // result falls to the default branch and fails with E0x03000031.
                switch (processResultCode)
                {
                    case CKR.CKR_OK:
                    case CKR.CKR_USER_ALREADY_LOGGED_IN:
                        // Only a fresh login stores the PIN and slot in UtcEUkey; when the user
                        // was already logged in, the stored values are left unchanged.
                        if (processResultCode == CKR.CKR_OK) // silent user re-login for custom applications
                        {
                            //实现静默重登陆：The user project uses its PIN code to relogin, without odd browser popup.
                            UtcEUkey.KeyPin = pin; UtcEUkey.p11slot = _selectedSlot;
                        }

                        List<Pkcs11DataObjectInfo> p11doi = null;
                        Pkcs11TokenInfo p11info = null;

                        // On full success slotCollection holds the data object list at index 0 and
                        // the token info at index 1, matching the documented return order; a null
                        // result or a read exception is only logged, so the collection may end
                        // with fewer than two entries.
                        try
                        {
                            // try to enumerate data objects
                            p11doi = _selectedSlot.ReadDataObjects();

                            if (p11doi != null)
                            {
                                slotCollection.Add(p11doi);
                            }
                            else
                            {
                                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                                logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));
                            }
                            //获取key(交换容器)信息

                            p11info = _selectedSlot.ReadTokenInfo();
                            if (p11info != null)
                            {
                                slotCollection.Add(p11info);
                            }
                            else
                            {
                                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                                logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                            }
                        }
                        catch (Exception ex)
                        {
                            r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000026));

                            // The read error is logged with the login result's index but not
                            // thrown, so processing continues with whatever was collected.
                            logger.Error(services.index(processResultCode) + "：读取对象出现异常：" + ex.ToString());
                        }

                        //项目调用直接返回不验证！
                        string pname = PriveDor.PriveDor.Default.HostName; string passcode = "";
                        
                        #region 先直接返回集合
                        passcode = null;

                        if (!"".Equals(passcode) && pname.Equals(passcode))
                        {
                            if (slotCollection != null && slotCollection.Count == 2)
                            {
                                UTCEntity.chkold = "new";

                                logger.Info("信息全部获取");

                                return slotCollection;
                            }
                            else
                            {
                                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000032));
                                logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                                throw new Exception(r.Code + "UTCError" + r.Message);
                            }
                        }
                        #endregion

                        // Records whether a data object labelled "10" was found; if none is found,
                        // the call fails after the loop with E0x03000024.
                        bool isChkPro = false;//接口是否检查项目，否就看再下面是否检查！
                        
                        logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                        
                        foreach (Pkcs11DataObjectInfo o in p11doi)
                        {
                            string output = "";

                            output = o.CkaLabel;
                            logger.Info("CkaApplication:" + o.CkaApplication+"，CkaLabel：" + output);
               
                            if (o != null && output != null)
                            {
                                // The label is compared both bare and with a trailing NUL, since
                                // token labels can come back padded with "\0".
                                if (output.Equals("10") || output.Equals("10\0"))
                                {
                                    isChkPro = true;

                                    try
                                    {
                                        // ExportDataObject fills outBase64Str and outBinData; on
                                        // failure the thrown message uses ex.Message instead of
                                        // r.Message.
                                        _selectedSlot.ExportDataObject(o, out outBase64Str, out outBinData);
                                    }
                                    catch (Exception ex)
                                    {
                                        r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000007));
                                        logger.Error(services.index(processResultCode) + "||" + ex.ToString());
                                        throw new Exception(r.Code + "UTCError" + ex.Message);
                                    }

                                    if (outBinData != null && !outBinData.Equals(""))
                                    {
                                        // The exported bytes are read as UTF-8 ciphertext, and the
                                        // decryption key is the token serial number followed by
                                        // UTCKEYTAG.utckey, so the key depends on which token is
                                        // read.
                                        string cip = System.Text.Encoding.UTF8.GetString(outBinData);

                                        string key = p11info.SerialNumber + UTCKEYTAG.utckey;

                                        //解密授权代码段
                                        byte[] temp = UTCEnDe.UTCDecryptString(cip, key);
                                        //获取到的授权代码
                                        cip = System.Text.Encoding.Default.GetString(temp);

                                        logger.Error("LIC:" + cip);
                                        // CRLF pairs are removed before the header check and
                                        // splitting, so fields carry no line breaks.
                                        cip = cip.Replace("\r\n", "");
                                        r.Code = "0";

                                        //检查LICENCE的格式
                                        if (cip.Contains("优泰电子签章系统 - Aldevik - 2004") || cip.Contains("优泰电子签章系统 - UTCLisence - 2004"))
                                        {
                                            // The licence is split on "--END--", and only layouts
                                            // of 9, 11 or 12 parts are accepted; e.g. 10 parts
                                            // fails with E0x03000040.
                                            string[] result = StringOperator.split(cip, "--END--", true);
                                            //验证授权格式有误时，给出错误提示
                                            if ((result.Length != 11) && (result.Length != 9) && (result.Length != 12))
                                            {
                                                r = TorbeRio.UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000040));

                                                throw new Exception(r.Code + "UTCError" + r.Message);
                                            }
                                            //读取授权的内容
                                            string[] data = result[7].Split('|');  //7  9
                                            logger.Error("电子钥匙中的授权：" + data);

                                            //授权更新
                                            if (string.IsNullOrEmpty(proID)) { proID = ""; }
                                            string upResult = "";
                                            string oid = string.Empty;
                                            // Only the 12-part layout carries an oid, taken from
                                            // field 10; with 9 or 11 parts oid stays empty.
                                            if (result.Length >= 12)
                                            {
                                                oid = result[10];
                                            }
                                            try//针对有网出去更新还是内网直接返回。
                                            {
                                                
                                                //检查网络是否支持外网（有网）
                                                if (GlobalVars.IsConnectNetwork)
                                                {
                                                    logger.Error("网络是通的");
                                                    //检查是否能访问授权服务器
                                                   if (GlobalVars.IsConnectPridevioServer)
                                                   {
                                                       logger.Error("外网进入");
                                                       UTCAuth auth = new UTCAuth();
                                                       upResult = auth.ChkProBySer(proID, StringOperator.Time2Date(result[4]), StringOperator.Time2Date(result[5]), result[7], oid, passcode, true);
                                                   }
                                                   else
                                                   {
                                                       logger.Error("内网进入");
                                                       upResult = "0";
                                                   }
                                                }
                                                else
                                                {
                                                    logger.Error("内网");
                                                    upResult = "0";
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // An exception from the remote check is turned into
                                                // r by HandleException and rethrown with that code.
                                                logger.Error(ex.ToString());
                                                services.HandleException(ex, out r);
                                                throw new Exception(r.Code + "UTCError" + r.Message);
                                            }

                                            // Server results map to errors: "304" to E0x03000023,
                                            // "303" to E0x03000025, "301" to E0x03000020 and "-1"
                                            // to E0x03000050. Any value other than these and "0",
                                            // e.g. "200", falls through to E0x03000017.
                                            if (upResult.Equals("304"))
                                            {
                                                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000023));

                                                logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                                                throw new Exception(r.Code + "UTCError" + r.Message);
                                            }
                                            if (upResult.Equals("303"))
                                            {
                                                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000025));

                                                logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                                                throw new Exception(r.Code + "UTCError" + r.Message);
                                            }
                                            if (upResult.Equals("301"))
                                            {
                                                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000020));

                                                logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                                                throw new Exception(r.Code + "UTCError" + r.Message);
                                            }
                                            if (upResult.Equals("-1"))
                                            {
                                                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000050));

                                                logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                                                throw new Exception(r.Code + "UTCError" + r.Message);
                                            }
                                            if (upResult.Equals("0"))//没有网络或主动允许更新时，返回ok即可！
                                            {
                                                #region 无网络直接返回

                                                // Success needs both reads to have worked; if either
                                                // the data objects or the token info was missed
                                                // earlier, a passing licence still fails with
                                                // E0x03000032.
                                                if (slotCollection != null && slotCollection.Count == 2)
                                                {
                                                    logger.Info("信息全部获取");
                                                    return slotCollection;
                                                }
                                                else
                                                {
                                                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000032));
                                                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));
                                                    throw new Exception(r.Code + "UTCError" + r.Message);
                                                }
                                                #endregion
                                            }

                                            // Every path inside the "10" branch returns or throws,
                                            // so only the first object labelled "10" is ever
                                            // checked.
                                            r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000017));

                                            logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                                            throw new Exception(r.Code + "UTCError" + r.Message);
                                        }
                                        else
                                        {
                                            r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000021));

                                            logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                                            throw new Exception(r.Code + "UTCError" + r.Message);
                                        }
                                    }
                                    else
                                    {
                                        r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000002));

                                        throw new Exception(r.Code + "UTCError" + r.Message);
                                    }
                                }
                            }
                        }

                        // Reached only when no data object carried the "10" label.
                        if (!isChkPro)
                        {
                            r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000024));

                            logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                            throw new Exception(r.Code + "UTCError" + r.Message);
                        }


                        break;

                    default:
                        r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000031));

                        logger.Error(services.index(processResultCode) + ",电子钥匙登录失败");

                        throw new Exception(r.Code + "UTCError" + r.Message);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Rethrows only the message, dropping the original exception type and stack;
                // callers see the code-prefixed text built above.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Clears the export outputs on every exit, including success and failure.
                outBase64Str = "";
                outBinData = null;
            }
            return null;
        }

        /// <summary>
        /// Return current card library's slot and not to logout;该方法主要为解决不登入的情况下，读取信息，
        /// </summary>
        /// <returns></returns>
        public Pkcs11Slot GetSlotWithoutLogin()
        {
            // Reads the key type list and delegates to the overload that takes it.
            UTCServices services = new UTCServices();

            List<string> cks = services.getKeyTypeAndLoadDll();

            return GetSlotWithoutLogin(cks);
        }

        /// <summary>
        /// Uses the same library load and first-readable-slot selection as GetKeyInfoWithOutLogout,
        /// but returns the slot without calling Login.
        /// </summary>
        public Pkcs11Slot GetSlotWithoutLogin(List<string> keys)
        {
            Return r = new Return();

            UTCServices services = new UTCServices();

            try
            {
                _selectedLibrary = services.LoadDllLibrary(keys);

                if (_selectedLibrary == null)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000009));

                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                if (_selectedLibrary.Slots.Count <= 0)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000006));
                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));
                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                #region 原代码

                //遍历获取设备，非空的设备选中
                try
                {
                    List<Pkcs11Slot> slotss = _selectedLibrary.Slots;
                    for (int i = 0; i < slotss.Count; i++)
                    {
                        Pkcs11TokenInfo cspTokenInfo = null;
                        try
                        {
                            cspTokenInfo = slotss[i].ReadTokenInfo();
                        }
                        catch (Exception e)
                        {
                            logger.Error("查找钥匙信息出现错误：" + e);
                        }

                        if (cspTokenInfo == null)
                        {
                            logger.Info("无可用的slot");
                            continue;
                        }
                        else
                        {
                            _selectedSlot = slotss[i];
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000000), ex);

                    logger.Error(ex.ToString());

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                if (_selectedSlot == null)
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000033));

                    logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(r));

                    throw new Exception(r.Code + "UTCError" + r.Message);
                }

                //返回当前钥匙库和槽位，没有登录
                return _selectedSlot;
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, including the coded ones thrown above, is wrapped again as
                // E0x03000000 with the inner exception, and only r.Message is thrown, without the
                // r.Code prefix used elsewhere.
                r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000000), ex);

                logger.Error(ex.ToString());

                throw new Exception(r.Message);
            }
        }

        /// <summary> 获取授权信息和项目信息</summary>
        /// <returns>
        ///  string：（ 授权信息和项目信息）： 8位年月日|--|8位年月日|--|授权file|--|授权csp/kspname|--|sn|--|代码类型：AB10|--|客户名称|--|路径（后s又称地理分区）|--|预留1|--|预留2|--|预留3
        ///  </returns>
        public string GetLisenceAndPro(string pin, string proID)//语句块简化，修正返回错误
        {
            Return ut = new Return();

            UTCServices services = new UTCServices();

            // Unlike GetKeyInfoWithOutLogout, an empty PIN returns a JSON error instead of
            // throwing; this return comes before the try, so no logout or dispose runs for it.
            if (pin == null || pin == "")
            {

                ut = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ut);
            }
            
            try
            {
                // The finally below still runs after this value is computed, so logout and dispose
                // follow every login attempt.
                return GetLisenceAndProWithLogout(pin, proID);
            }
            catch (Exception ex)
            {
                // HandleException fills ut and returns the string sent back to the caller, so
                // exceptions become a returned result.
                return services.HandleException(ex, out ut);
            }
            finally
            {
                // Logs out first and then disposes the library; the finally runs on both the
                // success and the exception path.
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// The attribute names UTCKey.GetKeyDllLibrary as the member to use instead.
        /// </summary>
        [Obsolete("UTCKey.GetKeyDllLibrary")]
        private List<string> GetCspName()
        {
            List<string> keys = new List<string>();

            ManagementObjectCollection theHIDCollection = null;
            string cnt = string.Empty;
            Regex firstAttempt = null;


            try
            {
                // The lookarounds capture everything between the first and the last backslash,
                // e.g. "USB\VID_1234&PID_5678\ABC" gives "VID_1234&PID_5678".
                firstAttempt = new Regex(@"(?<=\\)([.\S\s]*)(?=\\)", RegexOptions.Multiline | RegexOptions.Singleline);
                // Queries WMI for every Plug and Play entity whose PNPDeviceID starts with "USB";
                // a failure is only logged.
                ManagementObjectSearcher wmiHIDSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where PNPDeviceID like 'USB%'");
                theHIDCollection = wmiHIDSearcher.Get();
            }
            catch (Exception ex)
            { logger.Error("读取设备报错:" + ex.ToString()); }

            try
            {
                // cnt is the number of configured key entries in the "UTCAllEKey" profile section;
                // entries are read as 1 to cnt.
                cnt = UTCEnDe.readProfile("UTCAllEKey", "cnt")[0];
                logger.Info("读取配置文件元素cnt");
            }
            catch (Exception ex)
            { logger.Error("读取配置文件报错：" + ex.ToString()); }
            //读取设备并遍历执行验证
            try
            {
                // If the WMI query failed, theHIDCollection is null; the exception from this loop
                // is logged and rethrown by the outer catch.
                foreach (ManagementObject theHIDdevice in theHIDCollection)
                {
                    logger.Info("循环ManagementObject");

                    string responseXmlString = theHIDdevice.GetPropertyValue("PNPDeviceID").ToString();

                    string String2Parse = firstAttempt.Match(responseXmlString).Value;
                    //循环所有项目的vid标识查验
                    try
                    {
                        // A device matches an entry when its parsed ID contains field 4 and ends
                        // with field 6, and then field 3 + "|" + field 5 is added. Only the first
                        // matching entry counts per device, and any error for one device is
                        // swallowed so that device is skipped.
                        for (int i = 1; i <= Convert.ToInt32(cnt); i++)
                        {
                            //检测该key是否为已配置的设备
                            string[] correct = UTCEnDe.readProfile("UTCAllEKey", i.ToString() ?? "", false);
                            if (String2Parse.Contains(correct[4]) && String2Parse.EndsWith(correct[6]))
                            {
                                //存加密类型
                                keys.Add(correct[3] + "|" + correct[5]);
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("sers.getKeyTypeAndLoadDll接口进入了异常：" + ex.ToString());
                throw ex;
            }

            return keys;
        }

        /// <summary> 获取唯一密钥的设备信息</summary>
        /// <returns> string：（ 设备信息的Json串）：cspname、firversion、freeprimemory、freepubmemory、hardver、manuid、model、serialnumber</returns>
        public string GetKeyHWInfos()
        {
            Return r = new Return();

            try
            {
                // GetUsbEWare(null) chooses the key's driver description; a missing result or
                // empty DllName is reported as E0x03000034. Errors in this method are returned as
                // JSON and not thrown.
                var ware = UTCKey.GetUsbEWare(null);
                if (ware == null || string.IsNullOrEmpty(ware.DllName))
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000034);
                }
                _selectedLibrary = new Pkcs11Library(ware.DllName);

                if (_selectedLibrary == null)
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000009);
                }

                if (_selectedLibrary.Slots.Count <= 0)
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000006);
                }

                #region 原代码：需要先登录才能获取
                //遍历获取设备，非空的设备选中
                try
                {
                    // Slot selection matches the other methods: the first slot with readable token
                    // info wins, and a failure of the whole loop returns E0x03000000 with the
                    // message.
                    List<Pkcs11Slot> slotss = _selectedLibrary.Slots;
                    for (int i = 0; i < slotss.Count; i++)
                    {
                        Pkcs11TokenInfo cspTokenInfo = null;
                        try
                        {
                            cspTokenInfo = slotss[i].ReadTokenInfo();
                        }
                        catch (Exception e)
                        {
                            logger.Error("查找钥匙信息出现错误：" + e);
                        }

                        if (cspTokenInfo == null)
                        {
                            logger.Info("无可用的slot");
                            continue;
                        }
                        else
                        {
                            _selectedSlot = slotss[i];
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000000, ex.Message);
                }

                if (_selectedSlot == null)
                {
                    // No readable token here yields E03300002, a different code from the
                    // E0x03000033 used by the login paths.
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E03300002);
                }
                
                try
                {
                    // Token info is read again from the selected slot so all reported fields come
                    // from a single read.
                    Pkcs11TokenInfo cspTokenInfo = _selectedSlot.ReadTokenInfo();
                    string firVer = cspTokenInfo.FirmwareVersion;
                    ulong freePrivMemory = cspTokenInfo.FreePrivateMemory;
                    ulong freePubMemory = cspTokenInfo.FreePublicMemory;
                    string hardVer = cspTokenInfo.HardwareVersion;
                    string manuId = cspTokenInfo.ManufacturerId;
                    string model = cspTokenInfo.Model;
                    string serialNum = cspTokenInfo.SerialNumber;
                    // Only a serial that ends in NUL is cleaned, and then every NUL is removed,
                    // e.g. "1234\0\0" becomes "1234".
                    if (!string.IsNullOrEmpty(serialNum) && serialNum.EndsWith("\0"))
                    {
                        serialNum = serialNum.Replace("\0", "");
                    }
                    // These keys are the JSON field names the method documents; the memory values
                    // stay ulong, not strings.
                    Dictionary<string, object> di = new Dictionary<string, object>() { { "cspname", ware.CspName }, { "firversion", firVer }, { "freeprimemory", freePrivMemory }, { "freepubmemory", freePubMemory }, { "hardver", hardVer }, { "manuid", manuId }, { "model", model }, { "serialnumber", serialNum } };
                    // Code "0" marks success, with the dictionary placed in Result.
                    r.Code = "0"; r.Result = di;
                    return JsonUtil.Serialize(r);
                }
                catch (Exception ex)
                {
                    return new UTCServices().HandleException(ex, out r);
                }
                #endregion
            }
            catch (Exception ex)   //与GET_Getktype_C()对应，兼容旧版本doApi
            {
                return new UTCServices().HandleException(ex, out r);
            }
        }

        public string GetKeyHWInfosBySkf(string csp)
        {
            Return r = new Return();

            Dictionary<string, string> Infos = new Dictionary<string, string>();

            UTCServices services = new UTCServices();

            CoreApi skfApp = null;
            Lm_SApi.DEVINFO keyInfoC = new Lm_SApi.DEVINFO();
            try
            {
                // The SKF interface is opened with the device and application handles held in
                // SKF_APP.
                skfApp = new CoreApi(SKF_APP.phdev, SKF_APP.ppapp);

                //获取key的固件版本
                if (skfApp.GetKeyInfo(ref keyInfoC) == UInt32.Parse("0"))
                {
                    // Versions are formatted as major.minor, e.g. major 1 and minor 2 give "1.2".
                    string firVer = keyInfoC.FirmwareVersion.major.ToString() + "." +
                                    keyInfoC.FirmwareVersion.minor.ToString();
                    // Only FreeSpace is read and reported as freeprimemory, while freepubmemory is
                    // fixed at 0 to keep the same keys as GetKeyHWInfos.
                    ulong freeSpace = keyInfoC.FreeSpace;

                    ulong freePubMemory = 0;

                    string hardware = keyInfoC.HWVersion.major.ToString() + "." +
                                      keyInfoC.HWVersion.minor.ToString();

                    string manufacturer = keyInfoC.Manufacturer;
                    //Json【30】modei;
                    string modei = keyInfoC.Label;
                    // Only the first 16 characters of the serial number are reported; every value
                    // here is stored as a string.
                    string sn = keyInfoC.SerialNumber.Substring(0, 16);
                    Infos.Add("cspname", csp);
                    Infos.Add("firversion", firVer);
                    Infos.Add("freeprimemory", freeSpace.ToString());
                    Infos.Add("freepubmemory", freePubMemory.ToString());
                    Infos.Add("hardver", hardware);
                    Infos.Add("manuid", manufacturer);
                    Infos.Add("model", modei);
                    Infos.Add("serialnumber", sn);
                    r.Code = "0";
                    r.Result = Infos;
                    Pridevio.Entities.Globals.logger.Error("电子钥匙ID:" + sn);
                    return JsonUtil.Serialize(r);
                }
                else
                {
                    r = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000006));
                    return JsonUtil.Serialize(r);
                }
            }
            catch (Exception Ex)
            {
                return services.HandleException(Ex, out r);
            }
            finally
            {
                // EndInitKey is wrapped in its own try so that a failure there, including skfApp
                // still being null after a constructor error, cannot replace the result already
                // returned.
                try
                {
                    skfApp.EndInitKey();
                }
                catch
                {
                }
                try
                {
                    // Clears the serial number held in the local device info once the result has
                    // been built.
                    keyInfoC.SerialNumber = string.Empty;
                }
                catch
                {
                }
            }
        }

        /// <summary> 获取电子钥匙的数量</summary>
        /// <returns> string：（ 电子钥匙数量）： [{‘numbers:5}］</returns>
        public string GetKeyCount()
        {
            try
            {
                // Counts the USB devices UTCKey reports; a null or empty list returns E03300001,
                // otherwise the count is wrapped by JsonResult.
                var result = UTCKey.GetUsbDevices();
                if (result == null || result.Count == 0)
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E03300001);
                }
                return UTConvert.JsonResult(result.Count);
            }
            catch (Exception ex)
            {
                // Any exception becomes E0x03000000 JSON carrying the exception message, so this
                // method never throws.
                return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000000, ex.Message);
            }
        }
    }
}
