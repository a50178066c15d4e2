/*
 * Reads a PKCS#11 token through a loaded library to check a licence record and to list or pick
 * X.509 certificates, returning results as JSON strings built from Return objects or UTConvert
 * helpers. Several entry points share the instance fields _selectedLibrary and _selectedSlot: a
 * method loads the library from the key list that UTCServices.getKeyTypeAndLoadDll yields and
 * takes the first slot whose token info can be read, and LogOutByP11 or LogOutKey later log out of
 * that slot and dispose that library. The licence path logs in with the PIN, exports the data
 * object labelled 10, decrypts it with a key built from the token serial number, splits it into
 * fields and, when the network flags allow, asks a server to check the product ID. Certificate
 * paths read certificate objects and map them to subject, serial and validity strings. Errors
 * surface either as serialized error codes or as exceptions whose message joins a code, the text
 * UTCError and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Net.Pkcs11Interop.LowLevelAPI41;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Admin;
using Pridevio.Utils.NLog;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using Pridevio.Entities;
using System.Security.Cryptography.X509Certificates;
using TorbeRio;
using System.Xml.Serialization;
using Pridevio.Utils;
using privedor;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Web.SessionState;
using Pridevio.Cores;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCAuth = Pridevio.Cores.PRIDEVIOAuth;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace privedor
{
    partial class Service
    {
        /// <summary>
        /// Returns a serialized Return: Code 0 with Result true when the token's licence record
        /// decodes and the product check passes, otherwise an error code chosen at the step that
        /// failed. proID may be null or empty, and is then passed on as an empty string.
        /// </summary>
        public string GetLisenceAndProWithLogout(string pin, string proID)
        {
            CKR CKR = (CKR)1000;
            Return RTN = new Return();
            UTCServices UTC = new UTCServices();
            // A null or empty PIN is rejected before any library is loaded, so no slot or library
            // state is touched.
            if (pin == null || pin.Equals(""))//PIN码为空
            {
                RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(RTN);
            }

            try
            {
                // The key list names the PKCS#11 libraries to try; LoadDllLibrary picks one, and
                // the result replaces the shared _selectedLibrary field that the logout methods
                // later dispose.
                List<string> keys = UTC.getKeyTypeAndLoadDll();
                logger.Info("keys的集合元素个数:" + keys.Count.ToString());
       
                _selectedLibrary = UTC.LoadDllLibrary(keys);
                
                if (_selectedLibrary == null)
                {
                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000009));
                    logger.Error(JsonConvert.SerializeObject(RTN));
                    return JsonConvert.SerializeObject(RTN);
                }
                logger.Info("_selectedLibrary.Slots的元素个数：" + _selectedLibrary.Slots.Count.ToString());
                // A library that loads but exposes no slots cannot hold a token, so it is reported
                // with its own code, apart from a library that failed to load.
                if (_selectedLibrary.Slots.Count <= 0)//没有加载到动态库
                {
                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000006));
                    logger.Error(JsonConvert.SerializeObject(RTN));
                    return JsonConvert.SerializeObject(RTN);
                }
                // Walks the slots in order and keeps the first one whose token info reads back
                // non-null; a slot whose read throws is logged and treated like an empty slot, so
                // one faulty reader does not stop the search. For example, with slots 0 and 1
                // where only slot 1 holds a token, slot 1 becomes _selectedSlot.
                try//找到可以用的slot
                {
                    for (int i = 0; i < _selectedLibrary.Slots.Count; i++)
                    {
                        Pkcs11TokenInfo pkcs11TokenInfo = null;
                        try
                        {
                            // Read basic information about token present in the slot,
                            // null is returned if token is not present in the slot
                            pkcs11TokenInfo = _selectedLibrary.Slots[i].ReadTokenInfo();

                        }
                        catch (Exception ex)
                        {
                            logger.Error("查找钥匙信息出现错误："+ex?.ToString());
                        }

                        if (pkcs11TokenInfo == null)
                        {
                            logger.Info("无可用的slot");
                            continue;
                        }
                        else
                        {
                           // The chosen slot is kept in the shared field, so login, data export
                           // and a later logout all act on the same slot.
                           _selectedSlot = _selectedLibrary.Slots[i];
                            logger.Info("找到可用的slot");
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    return UTC.HandleException(ex, out RTN);
                }
                logger.Info("_selectedSlot对象被赋值了");
                // The loop sets the field only when it finds a slot with readable token info;
                // otherwise the call ends here with E0x03000033.
                if (_selectedSlot == null)
                {
                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000033));
                    logger.Error(JsonConvert.SerializeObject(RTN));
                    return JsonConvert.SerializeObject(RTN);
                }
                try
                {

                    // The returned CKR code decides the branches below; an exception thrown by
                    // Login goes through HandleException instead and ends the call.
                    CKR = _selectedSlot.Login(_userType, pin);
                    logger.Info("_selectedSlot登录了");
                }
                catch (Exception ex)
                {
                    logger.Info("登录异常，尝试退出登录");
                    return UTC.HandleException(ex, out RTN);
                }
                // A wrong PIN is reported with the key list attached to the error, before the
                // switch, so it never reaches the generic login-failure branch.
                if (CKR == CKR.CKR_PIN_INCORRECT) //pin错误
                {
                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000008), keys);
                    logger.Error(JsonConvert.SerializeObject(RTN));
                    return JsonConvert.SerializeObject(RTN);
                }
                switch (CKR)
                {
                    // An already logged-in session is accepted as well, but only a fresh CKR_OK
                    // login stores the PIN and slot in UtcEUkey, so a repeat call on a live
                    // session leaves the stored values as they were.
                    case CKR.CKR_OK:
                    case CKR.CKR_USER_ALREADY_LOGGED_IN:
                        if (CKR == CKR.CKR_OK)
                        {
                            UtcEUkey.KeyPin = pin;
                            UtcEUkey.p11slot = _selectedSlot;
                        }
                        List<Pkcs11DataObjectInfo> p11doi = null; ;
                        Pkcs11TokenInfo p11ti = null;
                        try
                        {
                            // Token info is read again after login because its serial number
                            // becomes part of the decryption key below; the data objects are the
                            // candidates for the licence record.
                            p11ti = _selectedSlot.ReadTokenInfo();
                            logger.Info("Pkcs11TokenInfo对象获取到了");
                            p11doi = _selectedSlot.ReadDataObjects();
                            logger.Info("List<Pkcs11DataObjectInfo>对象的集合元素数量："+ p11doi.Count.ToString());
                        }
                        catch (Exception Excp)
                        {
                            return UTC.HandleException(Excp, out RTN);
                        }



                        //获取本机的机器名称
                        string HostNameLoc = PriveDor.PriveDor.Default.HostName;
                        //获取签章绑定的机器名称
                        string HostNameCert = "";
                        HostNameCert = null;
                        if (!"".Equals(HostNameCert) && HostNameLoc.Equals(HostNameCert))
                        {  //比较本机机器名称是否与签章绑定的机器名称一致
                            UTCEntity.chkold = "new";
                            RTN.Code = "0";
                            RTN.Result = "true";//秘钥格式合法
                            logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(RTN));
                            return JsonConvert.SerializeObject(RTN);
                        }
                        byte[] content = null;
                        string name = null;
                        bool isChk = false;

                        logger.Info("p11doi的元素个数"+p11doi.Count.ToString());

                        // Only data objects labelled 10 are examined, and the label may carry a
                        // trailing NUL from the token, so both forms match. Every path inside the
                        // matching branch returns, so only the first such object is ever decoded.
                        foreach (Pkcs11DataObjectInfo pki in p11doi)
                        {
                            string lable = "";
                            lable = pki.CkaLabel;
                            logger.Info("CkaApplication:" + pki.CkaApplication+"，CkaLabel：" + lable);
                            if (pki != null && lable != null)//只处理lable=10的数据
                            {
                                if (lable.Equals("10\0") || lable.Equals("10"))
                                {
                                    isChk = true;
                                    try
                                    {
                                        // A failed export is reported as E0x03000007 and ends the
                                        // call, rather than moving on to another object.
                                        _selectedSlot.ExportDataObject(pki, out name, out content);

                                    }
                                    catch (Exception excp)
                                    {
                                        RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000007));
                                        logger.Error(UTC.index(CKR) + "||" + excp?.ToString());
                                        return JsonConvert.SerializeObject(RTN);
                                    }
                                    if (content != null && !(content.Equals("")))
                                    {
                                        logger.Info("name和content都导出来了");
                                        // The exported bytes are read as UTF-8 text and decrypted
                                        // with the token serial number joined to the UTCKEYTAG
                                        // constant, so the key depends on the token the record was
                                        // exported from. The plaintext is decoded with the system
                                        // default encoding and its CR LF pairs are removed before
                                        // the marker check.
                                        string str1 = Encoding.UTF8.GetString(content);
                                        string decrypt_key = p11ti.SerialNumber + TorbeRio.UTCKEYTAG.utckey;
                                        logger.Info("获取到了钥匙ID和组合码加密");
                                        byte[] bDecryptData = UTCEnDe.UTCDecryptString(str1, decrypt_key);
                                        logger.Info("加密后二进制长度：" + bDecryptData.Length.ToString());
                                        str1 = Encoding.Default.GetString(bDecryptData);
                                        str1 = str1.Replace("\r\n", "");
                                        RTN.Code = "0";
                                        // The decrypted text must contain one of two fixed marker
                                        // strings; text without either marker is reported as
                                        // E0x03000021.
                                        if (str1.Contains("优泰电子签章系统 - Aldevik - 2004")
                                                || str1.Contains("优泰电子签章系统 - UTCLisence - 2004"))
                                            {
                                                // Splits on the --END-- separator and accepts only
                                                // 9, 11 or 12 fields. The fields used are indexes 4
                                                // and 5 (converted with Time2Date), index 7, and,
                                                // only in a 12-field record, index 10 as the master
                                                // key; with 9 or 11 fields the master key stays
                                                // empty.
                                                string[] vct1 = StringOperator.split(str1, "--END--", true);
                                                if (vct1.Length != 11 && vct1.Length != 9&& vct1.Length != 12)
                                                {
                                                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000040));
                                                    return JsonConvert.SerializeObject(RTN);
                                                }
                                                
                                                string[] weekspan = vct1[7].Split('|');
                                                if (proID == null || proID.Equals(""))
                                                {
                                                    proID = "";
                                                }
                                                string retStr = "";
                                                string masterkey = string.Empty;
                                                try
                                                {
                                                    if (vct1.Length >= 12)
                                                        masterkey = vct1[10];
                                                    // The server check runs only when both GlobalVars
                                                    // flags are set. With no network or no server link,
                                                    // the result is forced to 0, which is treated as
                                                    // success, so offline use relies on the decryption,
                                                    // marker and field count alone.
                                                    if (GlobalVars.IsConnectNetwork)
                                                    {
                                                        logger.Error("网络是通的");
                                                        if (GlobalVars.IsConnectPridevioServer)
                                                        {
                                                            logger.Error("联网了");
                                                            UTCAuth utcAuth = new UTCAuth();
                                                            // The two converted dates, the raw field 7 and the
                                                            // master key are passed to the server check together
                                                            // with the product ID and HostNameCert.
                                                            retStr = utcAuth.ChkProBySer(proID, StringOperator.Time2Date(vct1[4]), StringOperator.Time2Date(vct1[5]), vct1[7], masterkey, HostNameCert, true);
                                                        }
                                                        else
                                                        {
                                                            logger.Error("内网");
                                                            retStr = "0";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        logger.Error("内网");
                                                        retStr = "0";
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    logger.Error(ex.ToString());
                                                    return UTC.HandleException(ex, out RTN);
                                                }
                                                // Maps the server's reply onto error codes: 304,
                                                // 303, 301 and -1 each have their own code, 0 is
                                                // success, and any other text, including an empty
                                                // string, becomes E0x03000017.
                                                if (retStr.Equals("304"))//服务器验证已经范围授权的模块
                                                {
                                                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000023));
                                                    logger.Error(JsonConvert.SerializeObject(RTN));
                                                    return JsonConvert.SerializeObject(RTN);
                                                }
                                                if (retStr.Equals("303"))
                                                {
                                                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000025));
                                                    logger.Error(JsonConvert.SerializeObject(RTN));
                                                    return JsonConvert.SerializeObject(RTN);
                                                }

                                                else if (retStr.Equals("301"))
                                                {
                                                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000020));
                                                    logger.Error(JsonConvert.SerializeObject(RTN));
                                                    return JsonConvert.SerializeObject(RTN);
                                                }
                                                else if (retStr.Equals("-1"))
                                                {
                                                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000050));
                                                    logger.Error(JsonConvert.SerializeObject(RTN));
                                                    return JsonConvert.SerializeObject(RTN);
                                                }
                                                else if (retStr.Equals("0"))
                                                {
                                                    RTN.Code = "0";
                                                    RTN.Result = "true";
                                                    logger.Error(JsonConvert.SerializeObject(RTN));
                                                return JsonConvert.SerializeObject(RTN);
                                                }
                                                else
                                                {
                                                    RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000017));
                                                    logger.Error(JsonConvert.SerializeObject(RTN));
                                                    return JsonConvert.SerializeObject(RTN);
                                                }
                                            }
                                            else
                                            {
                                                RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000021));
                                                logger.Error(JsonConvert.SerializeObject(RTN));
                                                return JsonConvert.SerializeObject(RTN);
                                            }
                                    }
                                    else
                                    {
                                        RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000002));
                                        return JsonConvert.SerializeObject(RTN);
                                    }
                                }
                            }
                        }
                        // isChk is set on entering a label-10 object, and every path from there
                        // returns, so reaching this check means no data object carried that label.
                        if (!isChk)
                        {   //未找到钥匙授权信息
                            RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000024));
                            logger.Error(JsonConvert.SerializeObject(RTN));
                            return JsonConvert.SerializeObject(RTN);
                        }



                        break;

                    // Any login code other than OK, already logged in or incorrect PIN is reported
                    // as E0x03000031, with the code written to the log.
                    default:
                        logger.Info("登录没有返回OK，尝试退出登录");
                        RTN = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000031));
                        logger.Error(UTC.index(CKR) + ",电子钥匙登录失败");
                        return JsonConvert.SerializeObject(RTN);
                }
            }
            catch (Exception ex)
            {
                return UTC.HandleException(ex, out RTN);
            }
            return JsonConvert.SerializeObject(RTN);
        }

        /// <summary>
        /// Returns the first slot whose CK_SLOT_INFO flags have the low bit set, which PKCS#11
        /// defines as CKF_TOKEN_PRESENT, as the text id,count; for example, a token found first in
        /// slot 3 gives 3,1. Only keys[0] is loaded, once through the low-level API for
        /// C_GetSlotInfo and once through the high-level factory for the slot list. Returns -1 when
        /// no slot has a token, while a null or empty key list and any C_GetSlotInfo failure are
        /// thrown.
        /// </summary>
        public string GetSlotId(List<string> keys)
        {
            try
            {
                if (keys == null||keys.Count<=0)
                {
                    logger.Error("没有找到钥匙");
                    throw new Exception("没有找到钥匙");
                }
                string dllName = keys[0];
                logger.Info("dllName,dll名称：" + dllName);
                Net.Pkcs11Interop.LowLevelAPI41.Pkcs11Library pkcs11 = new Net.Pkcs11Interop.LowLevelAPI41.Pkcs11Library(dllName, false);
                // The high-level library lists slots with or without tokens, so the token test is
                // made per slot from the low-level flags.
                Net.Pkcs11Interop.HighLevelAPI.IPkcs11Library pkcs112 = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().Pkcs11LibraryFactory.LoadPkcs11Library(new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories(), dllName, AppType.SingleThreaded, InitType.WithFunctionList);
                List<Net.Pkcs11Interop.HighLevelAPI.ISlot> slots = pkcs112.GetSlotList(SlotsType.WithOrWithoutTokenPresent);
                int slotCount = 0;
                CK_SLOT_INFO info = default(CK_SLOT_INFO);
                foreach (Net.Pkcs11Interop.HighLevelAPI.ISlot slot in slots)
                {
                    try
                    {
                        CKR rv = CKR.CKR_CANCEL;
                        // The slot id is narrowed to uint for the LowLevelAPI41 call, and info is
                        // reused across iterations, overwritten on each call.
                        rv = pkcs11.C_GetSlotInfo((uint)slot.SlotId, ref info);
                        logger.Info("info.Flags值+:" + info.Flags.ToString());
                        if (rv == CKR.CKR_OK)
                        {
                            if ((info.Flags % 2) == 1)
                            {
                                slotCount++;
                                int slotId1 = Convert.ToInt32(slot.SlotId);
                                return slotId1 + "," + slotCount;
                            }
                            else if((info.Flags % 2) == 0)
                            {
                                logger.Info("低位为0");
                            }
                        }
                        else if (rv != CKR.CKR_OK)
                        {
                            logger.Error(rv.ToString());
                            throw new Exception(rv.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                throw ex;
            }

            return "-1";
        }
        /// <summary>
        /// Builds a JSON array of serial, issuer, subject and validity for each certificate in the
        /// second element of GetKeyInfo's result, returned as Result with Code 0. That element must
        /// be a List&lt;Pkcs11CertificateInfo&gt;; a null or empty list falls through to the
        /// serialized default Return. The finally block calls DisposeLibrary on every path,
        /// including the early returns.
        /// </summary>
        public string GetCertificateInfo()
        {
            Return RetInfo = new Return();
            List<string> keys = new List<string>();
            JArray jRetCertInfos = new JArray();
            UTCServices UTC = new UTCServices();
            try
            {
                List<object> ret = GetKeyInfo();
                if (ret == null || ret.Count <= 0)
                {
                    RetInfo = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000034));
                    logger.Error(JsonConvert.SerializeObject(RetInfo));
                    return JsonConvert.SerializeObject(RetInfo);
                }
                
                List<Pkcs11CertificateInfo> certInfos = (List<Pkcs11CertificateInfo>)ret[1];
                if (certInfos != null && certInfos.Count > 0)
                {
                    foreach (Pkcs11CertificateInfo p11ci in certInfos)
                    {
                        JObject jCertInfo = new JObject();
                        // CkaValue holds the certificate's DER bytes; a value X509Certificate2
                        // cannot parse throws, and the whole call then goes to HandleException.
                        X509Certificate2 x509Cert = new X509Certificate2(p11ci.CkaValue);
                        jCertInfo.Add("SerialNumber",x509Cert.SerialNumber);
                        jCertInfo.Add("IssuerName", x509Cert.IssuerName.Name);
                        jCertInfo.Add("SubjectName", x509Cert.SubjectName.Name);
                        jCertInfo.Add("NotBefore", x509Cert.NotBefore);
                        jCertInfo.Add("NotAfter", x509Cert.NotAfter);
                        jRetCertInfos.Add(jCertInfo);
                    }
                    RetInfo.Code = "0";
                    RetInfo.Message = null;
                    RetInfo.Result = jRetCertInfos;
                    logger.Error(JsonConvert.SerializeObject(RetInfo));
                    return JsonConvert.SerializeObject(RetInfo);
                }
            }
            catch (Exception ex)
            {
                return UTC.HandleException(ex, out RetInfo);
            }
            finally
            {
                DisposeLibrary();
            }
            return JsonConvert.SerializeObject(RetInfo);
        }
        /// <summary>
        /// Being static, it cannot reach this instance's _selectedSlot; logging out is left to
        /// UTCServices.LogoutSlot.
        /// </summary>
        public static void LogOutFromSlot()
        {
            
            UTCServices.LogoutSlot();
        }

        /// <summary>
        /// Logs out of the shared slot and disposes the shared library, but only when _selectedSlot
        /// is set; with no slot, the library is left loaded. Each of the three steps has its own
        /// catch, so a failure in one does not skip the next.
        /// </summary>
        public void LogOutByP11()
        {
            bool isCanLogOut = true;
            if (_selectedSlot != null)
            {
                try
                {

                    // Reloading from fresh token info refreshes SessionInfo, so CanLogout reflects
                    // the current session; if this throws, isCanLogOut keeps its true default and
                    // logout is still tried.
                    _selectedSlot.Reload(_selectedSlot.ReadTokenInfo());
                    isCanLogOut = _selectedSlot.SessionInfo.CanLogout;
                }
                catch (Exception excp)
                {
                    logger.Error(excp?.ToString());
                }
                try
                {
                    if (isCanLogOut)
                        _selectedSlot.Logout();
                }
                catch (Exception excp)
                {
                    // A failed logout clears the field, so later calls do not reuse the slot; the
                    // library is still disposed below.
                    _selectedSlot = null;
                    logger.Error(excp?.ToString());
                }
                try
                {
                    if (_selectedLibrary != null)
                        _selectedLibrary.Dispose();
                }
                catch (Exception excp)
                {
                    logger.Error(excp?.ToString());
                }
            }
        }
        /// <summary>
        /// Works like LogOutByP11, but first calls UTCKey.LogoutKey and skips the session refresh:
        /// isCanLogOut stays true, so Logout is always attempted when a slot is set.
        /// </summary>
        public void LogOutKey()
        {
            bool isCanLogOut = true;

            Pridevio.Cores.UTCKey.LogoutKey();
            if (_selectedSlot != null)
            {
               
                try
                {
                    if (isCanLogOut)
                        _selectedSlot.Logout();
                }
                catch (Exception excp)
                {
                    _selectedSlot = null;
                    logger.Error(excp?.ToString());
                }
                try
                {
                    if (_selectedLibrary != null)
                        _selectedLibrary.Dispose();
                }
                catch (Exception excp)
                {
                    logger.Error(excp?.ToString());
                }
            }

        }
        /// <summary>
        /// Delegates to UTCServices.DisposeLibrary; GetCertificateInfo calls this from its finally
        /// block.
        /// </summary>
        public void DisposeLibrary()
        {
            UTCServices.DisposeLibrary();
        }
        /// <summary>
        /// Returns Code 0 with Result subject||serial||notBefore&amp;notAfter, where double quotes
        /// are stripped from the subject and the dates use DateTime.ToString's current-culture
        /// format. A null certificate, which GetX509CertByPkcs returns when the selection dialog is
        /// cancelled, maps to E0x03000012.
        /// </summary>
        public string GetSubjectName()
        {
            Return RetInfo = new Return();
            try
            {
                X509Certificate2 cert = GetX509CertByPkcs();
                if (cert == null)
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000012);
                }

                string subject = cert.SubjectName.Name;
                if (subject.Contains("\""))
                    subject = subject.Replace("\"", "");
                string retsubject = subject + "||" + cert.SerialNumber + "||" + cert.NotBefore.ToString() + "&" + cert.NotAfter.ToString();
                RetInfo.Code = "0";
                RetInfo.Result = retsubject;
                logger.Error("获取证书数据并成功返回了：："+retsubject);
                return JsonConvert.SerializeObject(RetInfo);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                // An error whose message contains the no-certificate text is mapped to
                // E0x03000012; every other error becomes E0x03000000 carrying the message.
                if (ex.Message.Contains("没有证书"))
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000012);
                return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000000, ex.Message);
            }
        }

        //  GetAllCertDNs,获取本地证书;
        public string GetAllCertDNs()
        {
            // Lists every non-revoked token certificate as a dictionary of serial, issuer,
            // subject, slash-formatted validity dates and signature algorithm OID, wrapped by
            // UTConvert.JsonResult. Revoked certificates, as judged by
            // CertUtil.AreX509CertRevoked, are dropped without a log entry, so an all-revoked
            // token gives an empty list rather than an error.
            UTCServices UTC = new UTCServices();
            List<object> retList = new List<object>();
            try
            {
                List<string> keys = UTC.getKeyTypeAndLoadDll();
                if (keys == null || keys.Count <= 0)
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000009);
                }

                // Certificates are read before the UsingCert check, so a token without
                // certificates throws from GetCertificateByp11s and is reported through
                // HandleException even when UsingCert would have refused.
                X509Certificate2Collection certs = GetCertificateByp11s(keys);
                if (!UTCFn.UsingCert())
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000012);
                }
                if (certs.Count <= 0)
                {
                    string strJson = UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000012);
                    logger.Error(strJson);
                    return strJson;
                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (X509Certificate2 cert in certs)
                {
                    if (!CertUtil.AreX509CertRevoked(cert))
                    {
                        dic = new Dictionary<string, string>();
                        dic.Add("SerialNumber", cert.SerialNumber ?? "");
                        dic.Add("IssuerName", cert.IssuerName.Name ?? "");
                        dic.Add("SubjectName", cert.SubjectName.Name ?? "");
                        dic.Add("NotBefore", UTConvert.FormatTime(cert.NotBefore, "/") ?? "");
                        dic.Add("NotAfter", UTConvert.FormatTime(cert.NotAfter, "/") ?? "");
                        dic.Add("CertAlg", cert.SignatureAlgorithm.Value ?? "");
                        retList.Add(dic);
                    }
                }
                return UTConvert.JsonResult(retList);
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                return UTC.HandleException(e);
            }
        }
        /// <summary>
        /// Returns subject||serial||notBefore-notAfter with slash-formatted dates; unlike
        /// GetSubjectName, it uses cert.Subject without stripping quotes and joins the dates with a
        /// hyphen.
        /// </summary>
        public string GetLocalCertDn()
        {
            try
            {
                X509Certificate2 cert = GetX509CertByPkcs();
                if (cert != null)
                {
                    string notbefore = UTConvert.FormatTime(cert.NotBefore, "/");
                    string notafter = UTConvert.FormatTime(cert.NotAfter, "/");
                    return UTConvert.JsonResult(cert.Subject + "||" + cert.SerialNumber + "||" + notbefore + "-" + notafter);
                }
                else
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000012);
                }
            }
            catch (Exception e)
            {
                logger.Error("GetLocalCertDn:" + e.ToString());
                return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000000, e.Message);
            }
        }
        /// <summary>
        /// Returns notBefore&amp;notAfter, each formatted as yyyy-M-d HH:mm:ss, so month and day
        /// have no leading zero and hours use the 24-hour clock.
        /// </summary>
        public string GetCertValidDate()
        {
            try
            {
                X509Certificate2 cert = GetX509CertByPkcs();
                if (cert == null)
                {
                    return UTConvert.ToErrJson(UtcErrs.ErrCode.E0x03000012);
                }

                string notbefore = string.Format("{0:yyyy-M-d HH:mm:ss}", cert.NotBefore);
                string notafter = string.Format("{0:yyyy-M-d HH:mm:ss}", cert.NotAfter);
                return UTConvert.JsonResult(notbefore + "&" + notafter);
            }
            catch (Exception e)
            {
                return UTConvert.HandleException(e);
            }
        }

        /// <summary>
        /// Picks one certificate from the token: with needsig, the list is first narrowed by
        /// UTCert.GetSignCert. A single result is returned directly; otherwise the Windows
        /// selection dialog is shown, and a cancelled dialog gives null.
        /// </summary>
        public X509Certificate2 GetCertificateByP11(bool needsig = false)
        {
            X509Certificate2Collection xCerts = GetCertificateByp11s();
            if (needsig)
                xCerts = UTCert.GetSignCert(xCerts);
            if (xCerts.Count == 1)
                return xCerts[0];
            xCerts = X509Certificate2UI.SelectFromCollection(xCerts, "选择数字证书", "", X509SelectionFlag.SingleSelection);
            if (xCerts.Count <= 0)
                return null;
            return xCerts[0];
        }
        /// <summary>
        /// Loads a PKCS#11 library, selects the first slot with readable token info into
        /// _selectedSlot, and returns every certificate object on it parsed as X509Certificate2. A
        /// null or empty keys argument falls back to getKeyTypeAndLoadDll. Failures are thrown as
        /// exceptions whose message is the code, UTCError, then the message, except a certificate
        /// read failure, whose message is the error message alone.
        /// </summary>
        public X509Certificate2Collection GetCertificateByp11s(List<string> keys =null)
        {
            Return RetInfo = new Return();
            UTCServices UTC = new UTCServices();
            CKR CKR = (CKR)1000;
            X509Certificate2Collection certs = new X509Certificate2Collection();
            string subject = string.Empty;
            try
            {
                if (keys == null || keys.Count == 0)
                    keys = UTC.getKeyTypeAndLoadDll();
                if (keys == null || keys.Count <= 0)
                {
                    throw new Exception("no csp");
                }
                _selectedLibrary = UTC.LoadDllLibrary(keys);

                if (_selectedLibrary == null)
                {
                    RetInfo = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000009);
                    logger.Error(UTCFn.SerializeToJson(RetInfo));
                    throw new Exception(RetInfo.Code+"UTCError"+RetInfo.Message);
                }
                if (_selectedLibrary.Slots.Count <= 0)//没有加载到动态库
                {
                    RetInfo = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000006);
                    logger.Error(UTCFn.SerializeToJson(RetInfo));
                    throw new Exception(RetInfo.Code + "UTCError" + RetInfo.Message);
                }
                try//获取slot设备
                {
                    // This is the same first-readable-slot search as in
                    // GetLisenceAndProWithLogout: a slot whose ReadTokenInfo throws is logged and
                    // skipped.
                    for (int i = 0; i < _selectedLibrary.Slots.Count; i++)
                    {
                        Pkcs11TokenInfo pkcs11TokenInfo = null;
                        try
                        {
                            // Read basic information about token present in the slot,
                            // null is returned if token is not present in the slot
                            pkcs11TokenInfo = _selectedLibrary.Slots[i].ReadTokenInfo();

                        }
                        catch (Exception ex)
                        {
                            logger.Error("查找钥匙信息出现错误：" + ex?.ToString());
                        }

                        if (pkcs11TokenInfo == null)
                        {
                            logger.Info("无可用的slot");
                            continue;
                        }
                        else
                        {
                            _selectedSlot = _selectedLibrary.Slots[i];
                            logger.Info("找到可用的slot");
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RetInfo = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000000, ex.Message);
                    logger.Error(ex.ToString());
                    throw new Exception(RetInfo.Code + "UTCError" + RetInfo.Message);
                }
                if (_selectedSlot == null)
                {
                    RetInfo = UTConvert.ToFormatRet(UtcErrs.ErrCode.E03300002);
                    logger.Error(UTCFn.SerializeToJson(RetInfo));
                    throw new Exception(RetInfo.Code + "UTCError" + RetInfo.Message);
                }
                List<Pkcs11CertificateInfo> certInfoList = null;
                try//查找证书
                {
                    certInfoList = _selectedSlot.ReadCertificates();
                }
                catch (Exception excp)
                {
                    RetInfo = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000026);
                    logger.Error(UTC.index(CKR) + "：读取对象出现异常：" + excp?.ToString());
                    throw new Exception(RetInfo.Message);
                }
                // A missing or empty certificate list throws E0x03000012, so a returned collection
                // always holds at least one certificate.
                if (certInfoList != null && certInfoList.Count > 0)
                {
                    logger.Error("所有证书的数量："+ certInfoList.Count.ToString());
                    for (int i = 0; i < certInfoList.Count; i++)
                    {
                        Pkcs11CertificateInfo cii = certInfoList[i];
                        string label = string.Empty;

                        X509Certificate2 x509Cert = new X509Certificate2(cii.CkaValue);
                        if (x509Cert != null)
                        {
                            certs.Add(x509Cert);
                        }

                    }
                    return certs;

                }
                else//证书找空
                {
                    RetInfo=UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000012);
                   logger.Error(UTCFn.SerializeToJson(RetInfo));
                    throw new Exception(RetInfo.Code + "UTCError" + RetInfo.Message);
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Enumerates certificates through the SKF CoreApi on the device and application handles
        /// held in SKF_APP, returning them when there is at least one and throwing E0x03000012
        /// otherwise. The finally block always calls EndInitKey and swallows its errors, including
        /// the one raised when the constructor failed and oCoreApi is still null.
        /// </summary>
        public X509Certificate2Collection GetCertificateBySkf()
        {
            X509Certificate2Collection xCerts = new X509Certificate2Collection();
            Return RetInfo = new Return();
            PriveDor.Skf.API.CoreApi oCoreApi = null;
            try
            {
                oCoreApi = new PriveDor.Skf.API.CoreApi(PriveDor.Skf.SEntity.SKF_APP.phdev, PriveDor.Skf.SEntity.SKF_APP.ppapp);
                oCoreApi.EnumCerts(false, out xCerts);
                if (xCerts.Count > 0)
                {
                   return xCerts;
                }
                RetInfo = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000012));
                throw new Exception(RetInfo.Code + "UTCError" + RetInfo.Message);
                
            }
            catch (Exception excp)
            {
                throw excp;
            }
            finally
            {
                try
                {
                    oCoreApi.EndInitKey();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Delegates to UTCServices; bSafeDn is passed through unchanged.
        /// </summary>
        public static X509Certificate2 GetSignerCertByDN(string dn, bool bSafeDn = false)
        {
            return UTCServices.GetSignerCertByDN(dn, bSafeDn);
        }
        //  GetAllSignerCert
        public static X509Certificate2Collection GetAllSignerCert()
        {
            return UTCert.GetAvailableX509CertList(OpenFlags.ReadOnly);
        }
        //  GetLocalSignerCert
        public static X509Certificate2 GetLocalSignerCert()
        {
            // Serialized on the shared xLock; when UTCFn.UsingCert reports false, an exception is
            // thrown instead of a null certificate being returned.
            lock (xLock) {
                if (!UTCFn.UsingCert()) {
                    throw new Exception("未获取到证书信息");
                }
                return UTCert.GetAvailableX509Cert();
            }
        }
        /// <summary>
        /// Takes the slot from UTCServices.GetSelectedPkcsSlot, overwriting the shared
        /// _selectedSlot even when the result is null, then lists the slot's usable certificates.
        /// One certificate is returned directly, several open the selection dialog, a cancelled
        /// dialog gives null, and none throws E0x03000012.
        /// </summary>
        public X509Certificate2 GetX509CertByPkcs()
        {
            Return RetInfo = new Return();
            try
            {
                UTCServices UTC = new UTCServices();
                _selectedSlot = UTC.GetSelectedPkcsSlot();
                if (_selectedSlot == null)
                {
                    RetInfo = UTConvert.ToFormatRet(UtcErrs.ErrCode.E03300002);
                    throw new Exception(RetInfo.Code + "UTCError" + RetInfo.Message);
                }
                X509Certificate2Collection UTCertCollection = Pridevio.Cores.UTCert.GetAvailableCertList(_selectedSlot);
                if (UTCertCollection != null && UTCertCollection.Count > 0)
                {
                    if (UTCertCollection.Count == 1)
                        return UTCertCollection[0];
                    UTCertCollection = X509Certificate2UI.SelectFromCollection(UTCertCollection, "选择数字证书", "", X509SelectionFlag.SingleSelection);
                    if (UTCertCollection.Count <= 0)
                        return null;
                    return UTCertCollection[0];
                }
                RetInfo = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000012);
                throw new Exception(RetInfo.Code + "UTCError" + RetInfo.Message);
            }
            catch (Exception e)
            {
                    throw e;
            }
        }
        public static X509Certificate2 GetAllWinCert()
        {
            // Shares xLock with GetLocalSignerCert, so the two lookups never run at the same time.
            lock (xLock) {
                return UTCert.GetAvailableX509Cert(null, false, "win");
            }
        }
    }
}
