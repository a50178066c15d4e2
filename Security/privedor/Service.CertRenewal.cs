/*
 * Implements certificate operations on a PKCS#11 token for the Service class. GetKeyInfo and
 * AlterCert hand the work to helpers, and then always call LogOutFromSlot and DisposeLibrary.
 * RenewCert hands the whole job to UTCRenewKey. RenewCertOld does the full job itself, in this
 * order: validate the input, load the library, pick a slot, log in, run a three-step chain that
 * imports the certificate, rewrite the token's matching data objects with the new time range,
 * delete the older certificates with subject dn, and check that the new certificate is present.
 * Its steps share the _selectedLibrary and _selectedSlot fields. The methods report failures
 * either as JSON-serialised Return objects or as exceptions whose text joins a code, "UTCError"
 * and a message.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PriveDor.BLL;
using Pridevio.BLL;
using Pridevio.Cores;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using TorbeRio;
using static TorbeRio.UTCERROR;
using static TorbeRio.UTCPIN;
using static TorbeRio.UTCENUM;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCRenewKey = PriveDor.BLL.PRIDEVIORenewKey;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace privedor
{
    partial class Service
    {
        /// <summary>
        /// 登录尚未返回结果时的初始值
        /// </summary>
        private const CKR LoginResultUnset = (CKR)1000;

        /// <summary>
        /// 获取密钥信息
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="proID"></param>
        public List<object> GetKeyInfo(string pin, string proID)
        {
            // rt is only filled on failure, from the error table through codeStr and DES.
            Return rt = new Return();
            List<SealValue> listValue = new List<SealValue>();
            List<object> list = new List<object>();
            // A null or empty pin throws before the try block, so this path never reaches the
            // logout and dispose in the finally block.
            if (pin == null || pin.Equals(""))
            {
                rt = codeStr(DES(CODECLA.E0x03000001));
                throw new Exception(rt.Code + "UTCError" + rt.Message);
            }
            try
            {
                // The finally block below logs out and disposes the library whether this call
                // returns or throws.
                list = GetKeyInfoWithOutLogout(pin, proID);
            }
            catch (Exception ex)
            {
                rt = codeStr(DES(CODECLA.E0x03000000), ex);
                logger.Error(ex.ToString());
                // The rethrown exception carries only rt.Message, without the code and "UTCError"
                // prefix that the empty-pin path uses.
                throw new Exception(rt.Message);
            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
            return list;
        }


        /// <summary>
        /// 删除证书对象
        /// </summary>
        public string AlterCert(string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, Dictionary<string, string> recordData, string dn, string pin, string startTime, string endTime)
        {
            Return rt = new Return();
            UTCServices uTCServices = new UTCServices();
            UTChangeCert uTCert = new UTChangeCert();
            try
            {
                // Passes every argument unchanged to UTChangeCert.AlterCert and returns its string
                // as it is.
                string s = uTCert.AlterCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, recordData, dn, pin, startTime, endTime);
                return s;
            }
            catch (Exception ex)
            {
                logger.Error("删除证书报错：" + ex.ToString());
                // HandleException turns the exception into the returned string and fills rt
                // through its out parameter.
                return uTCServices.HandleException(ex, out rt);
            }
            finally
            {
                // Runs after both the success and the failure return, so the slot is logged out
                // and the library disposed on every exit.
                LogOutFromSlot();
                DisposeLibrary();
            }

        }


        /// <summary>
        /// 替换证书对象
        /// </summary>
        public string RenewCert(
                string certInfo,
                string cspName,
                string keyAlgorithm,
                int keyLength,
                string containerName,
                int certType,
                Dictionary<string, string> recordData,
                string dn,
                string pin,
                string startTime,
                string endTime,
                string oldCertSN = ""
            )
        {
            // RenewCert does no logout or dispose of its own; any session cleanup happens inside
            // UTCRenewKey.RenewCert. oldCertSN defaults to "" when the caller leaves it out.
            UTCRenewKey updateKey = new UTCRenewKey();
            string s = updateKey.RenewCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, recordData, dn, pin, startTime, endTime, oldCertSN);
            return s;
        }

        /// <summary>
        /// 替换证书对象
        /// </summary>
        [Obsolete]
        public string RenewCertOld(string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, Dictionary<string, string> recordData, string dn, string pin, string startTime, string endTime)
        {
            Return rt = new Return();
            // Overwriting the parameter means the certType check below always passes. It also
            // means the import step is attempted whenever the CSP step succeeds.
            certType = 1;
            UTCServices uTCServices = new UTCServices();
            // When the first value of the Cert/NeedSetCert profile entry contains "false", the
            // method reports success without touching the token.
            if (UTCEnDe.readProfile("Cert", "NeedSetCert")[0].Contains("false"))
            {
                rt.Code = "0";
                rt.Result = "success";
                return JsonConvert.SerializeObject(rt);
            }
            if (certInfo == null || certInfo.Equals(string.Empty))
            {
                logger.Error("证书内容为空");
                rt = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rt);
            }
            if (cspName == null || cspName.Equals(string.Empty))
            {
                logger.Error("csp内容为空");
                rt = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rt);
            }
            if (keyAlgorithm == null || keyAlgorithm.Equals(string.Empty))
            {
                logger.Error("算法内容为空");
                rt = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rt);
            }
            // Only these four key lengths are accepted. For example, 512 or 3072 fails here with
            // E0x03000001 before any library is loaded.
            if (keyLength != 1024 && keyLength != 2048 && keyLength != 4096 && keyLength != 256)
            {
                logger.Error("密钥长度不正确:" + keyLength);
                rt = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rt);
            }
            if (containerName == null || containerName.Equals(string.Empty))
            {
                logger.Error("证书容器为空");
                rt = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rt);
            }
            if (certType != 1 && certType != 2)
            {
                logger.Error("证书类型不能为空:" + certType);
                rt = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rt);
            }
            // The sentinel lets the login code tell a Login call that returned a status apart from
            // one that threw before anything was assigned.
            CKR result = LoginResultUnset;
            if (dn == null || dn.Equals("") || pin == null || pin.Equals(""))
            {
                rt = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rt);
            }


            List<Pkcs11CertificateInfo> listCertificatesInfoOld = new List<Pkcs11CertificateInfo>();
            List<Pkcs11KeyInfo> listPublicKeyInfoOld = new List<Pkcs11KeyInfo>();
            List<Pkcs11KeyInfo> listPrivateKeyInfoOld = new List<Pkcs11KeyInfo>();

            try
            {                
                // The key type found here decides which PKCS#11 library LoadDllLibrary loads into
                // the shared _selectedLibrary field.
                var types = uTCServices.getKeyTypeAndLoadDll();

                _selectedLibrary = uTCServices.LoadDllLibrary(types);
                if (_selectedLibrary == null)
                {
                    rt = codeStr(DES(CODECLA.E0x03000009));
                    logger.Error(JsonConvert.SerializeObject(rt));
                    throw new Exception(rt.Code + "UTCError" + rt.Message);
                }
                if (_selectedLibrary.Slots.Count <= 0)
                {
                    rt = codeStr(DES(CODECLA.E0x03000006));
                    logger.Error(JsonConvert.SerializeObject(rt));
                    throw new Exception(rt.Code + "UTCError" + rt.Message);
                }
                try
                {
                    IList<Pkcs11Slot> slots = _selectedLibrary.Slots;
                    // Walks the slots in order and takes the first one whose token info can be
                    // read and is not null. Slots that throw or return null are logged and
                    // skipped. Example: if slot 0 throws and slot 1 returns info, slot 1 is used.
                    for (int ii = 0; ii < slots.Count; ii++)
                    {
                        Pkcs11TokenInfo token = null;
                        try
                        {
                            token = slots[ii].ReadTokenInfo();
                        }
                        catch (Exception ex)
                        {
                            logger.Error("查找钥匙信息出现错误：" + ex);
                        }
                        if (token == null)
                        {
                            logger.Info("无可用的slot");
                        }
                        else
                        {
                            _selectedSlot = (Pkcs11Slot)slots[ii];
                            logger.Info("找到可用的slot");
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    rt = codeStr(DES(CODECLA.E0x03000000), ex);
                    logger.Error(ex.ToString());
                    throw new Exception(rt.Code + "UTCError" + rt.Message);
                }
                // Reached when no slot produced token info; reported as E03300002 through the
                // outer catch.
                if (_selectedSlot == null)
                {
                    rt = codeStr(DES(Pridevio.Entities.UtcErrs.ErrCode.E03300002));
                    logger.Error(JsonConvert.SerializeObject(rt));
                    throw new Exception(rt.Code + "UTCError" +rt.Message);
                }

                //登录
                try
                {                                     
                    // _userType and pin pass straight to the slot login; the CKR status it returns
                    // is kept in result.
                    result = _selectedSlot.Login(_userType, pin);
                }
                catch (Exception ex)
                {
                    rt = codeStr(DES(CODECLA.E0x03000027));
                    logger.Error(uTCServices.index(result) + ",登录失败" + ex.ToString());
                    if (result == CKR.CKR_USER_ALREADY_LOGGED_IN)
                    {
                        try
                        {
                            _selectedSlot.Logout();
                            result = _selectedSlot.Login(_userType, pin);
                            logger.Error(result + ",登录失败后在来一次：" + ex.ToString());

                        }
                        catch (Exception ex1)
                        {
                            logger.Error(result + ",登录失败1" + ex1.ToString());
                        }
                    }
                    else if (result == LoginResultUnset)
                    {

                        try
                        {
                            // In the fallback, UTCServices.GetSelectedSlot(pin) supplies the slot
                            // and result is set to CKR_OK. If that call throws too, the login
                            // error E0x03000027 is rethrown.
                            _selectedSlot = new UTCServices().GetSelectedSlot(pin);
                            result = CKR.CKR_OK;
                            logger.Error(result + ",登录失败后在来一次：" + ex.ToString());
                        }
                        catch (Exception ex1)
                        {
                            logger.Error(result + ",登录失败1" + ex1.ToString());
                            throw new Exception(rt.Code + "UTCError" + rt.Message);
                        }
                    }
                }


                // Covers a Login that returned CKR_USER_ALREADY_LOGGED_IN without throwing. The
                // session is logged out and logged in again; a failure here is only logged.
                if (result == CKR.CKR_USER_ALREADY_LOGGED_IN)
                {
                    try
                    {
                        _selectedSlot.Logout();
                        result = _selectedSlot.Login(_userType, pin);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(uTCServices.index(result) + ",登录失败2" + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading, slot selection or login ends here with the string from
                // HandleException.
                return uTCServices.HandleException(ex, out rt);
            }


            // flag becomes true only when the import step returns true. Every other outcome of the
            // next block returns early, so execution continues past that block only with flag set.
            bool flag = false;


            try
            {
                bool result2 = false;
                bool result3 = false;
                bool result4 = false;

                try
                {
                    result2 = CFCA_SetKeyAlgorithm(keyAlgorithm);


                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString());
                    // An exception whose message contains the null-reference text maps to
                    // E0x03000049; other exceptions from the algorithm step map to E0x03000041.
                    if (ex.Message.Contains("未将对象引用设置到"))
                    {
                        rt = codeStr(UTCENUM.DES(CODECLA.E0x03000049));
                        return JsonConvert.SerializeObject(rt);
                    }
                    logger.Error(ex.ToString() + GetLastErrorDesc());
                    rt = codeStr(DES(CODECLA.E0x03000041));
                    return JsonConvert.SerializeObject(rt);
                }
                // The three steps form a chain: each runs only if the one before it returned true.
                // A false at any stage leaves result4 false and leads to the E0x03000043 return
                // below.
                if (result2)
                {
                    try
                    {
                        result3 = CFCA_SetCSPInfo(keyLength, cspName);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.ToString() + GetLastErrorDesc());
                        rt = codeStr(DES(CODECLA.E0x03000042));
                        return JsonConvert.SerializeObject(rt);
                    }

                }
                // certType is always 1 at this point, so this test depends only on result3.
                if (result3 && certType == 1)
                {
                    try
                    {
                        result4 = CFCA_ImportSignCert(certType, certInfo, containerName);
                        
                    }
                    catch (Exception ex)
                    {
                        logger.Error("单证：" + ex.ToString() + GetLastErrorDesc());
                        rt = codeStr(DES(CODECLA.E0x03000043));
                        return JsonConvert.SerializeObject(rt);
                    }
                }
                if (result4)
                {
                    flag = true;
                    rt.Code = "0";
                    rt.Result = "success";
                    
                }
                else
                {
                    logger.Error("接口返回false：" + GetLastErrorDesc());
                    rt = codeStr(DES(CODECLA.E0x03000043));
                    return JsonConvert.SerializeObject(rt);
                }
            }
            catch (Exception ex)
            {
                logger.Error("制作证书：" + ex.ToString());
                return uTCServices.HandleException(ex, out rt);
            }
            finally
            {
                // The session is closed here only on failure. On success it stays open, because
                // the data-object and certificate-deletion steps below still need the logged-in
                // slot.
                if (!flag)
                {
                    LogOutFromSlot();
                    DisposeLibrary();
                }
            }
            try
            {
                // A null list of data objects stops the method with E0x03000001. The certificate
                // has already been imported at this point.
                var doil = _selectedSlot.ReadDataObjects();
                if (doil == null)
                {
                    rt = codeStr(DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rt));
                    return JsonConvert.SerializeObject(rt);
                }
                var token2 = _selectedSlot.ReadTokenInfo();
                if (token2 == null)
                {
                    rt = codeStr(DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rt));
                    return JsonConvert.SerializeObject(rt);
                }
                string tokenSerial = token2.SerialNumber;
                // appTag2 joins the token serial number with UTCKEYTAG.utckey. It is passed to
                // UTCDecryptString with the stored text and to DoAuthStr.
                string appTag2 = tokenSerial + UTCKEYTAG.utckey;
                bool isThere = false;
                logger.Info("p11doi的元素个数" + doil.Count);
                foreach (Pkcs11DataObjectInfo obj in doil)
                {
                    var value = "";
                    value = obj.CkaLabel;
                    logger.Info("CkaApplication:" + obj.CkaApplication + "，CkaLabel：" + value);
                    // An object is handled when its label is null, "10", or "10" followed by a NUL
                    // character. isThere records that at least one such object was seen.
                    if (isThere && obj == null || (value == null || value.Equals("10\0") || value.Equals("10")))
                    {
                        isThere = true;
                        try
                        {
                            string appTag = null;
                            byte[] bs = null;
                            // The object's bytes are read as UTF-8 text and decrypted with
                            // appTag2. The result is decoded with the system default encoding and
                            // stripped of CRLF pairs, then passed to DoAuthStr together with
                            // startTime and endTime.
                            _selectedSlot.ExportDataObject(obj, out appTag, out bs);
                            var subject2 = System.Text.Encoding.UTF8.GetString(bs);
                            byte[] value1Last = UTCEnDe.UTCDecryptString(subject2, appTag2);
                            subject2 = System.Text.Encoding.Default.GetString(value1Last);
                            subject2 = subject2.Replace("\r\n", "");
                            List<ObjectAttribute> attributesKU = DoAuthStr(obj, tokenSerial, subject2, appTag2, true, true, startTime, endTime, false, "", false, "", false, "", false, "", false, "");
                            // A new object built from the attributes is written to the token. When
                            // several objects match, rt reflects only the last one written. A
                            // "1"/"false" result does not stop the deletion step below.
                            if (UTCKey.CreateObjectToKey(_selectedSlot, attributesKU))
                            {
                                rt.Code = "0";
                                rt.Result = "true";
                            }
                            else
                            {
                                rt.Code = "1";
                                rt.Message = "false";
                            }
                        }
                        catch (Exception ex)
                        {
                            return uTCServices.HandleException(ex, out rt);
                        }
                    }
                }
                // When no matching data object exists, DoAuthStr is called with a null object and
                // an empty subject, and the resulting attributes are written as a fresh object.
                if (isThere == false)
                {
                    List<ObjectAttribute> attributesKU = DoAuthStr(null, tokenSerial, "", appTag2, false, true, startTime, endTime, false, "", false, "", false, "", false, "", false, "");
                    if (UTCKey.CreateObjectToKey(_selectedSlot, attributesKU))
                    {
                        rt.Code = "0";
                        rt.Result = "true";
                    }
                    else
                    {
                        rt.Code = "1";
                        rt.Message = "false";
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("授权时间出现BUG：" + ex.ToString());
                return uTCServices.HandleException(ex, out rt);
            }

            //根据证书主题删除证书
            if (flag)
            {
                string certSub = string.Empty;
                try
                {
                    logger.Error("certInfo:" + certInfo);
                    // certInfo is expected to be Base64 DER. If parsing fails, the error is only
                    // logged and certSub stays empty, so the final presence check finds no match.
                    byte[] bcert = Convert.FromBase64String(certInfo);
                    X509Certificate2 certObj = new X509Certificate2(bcert);
                    certSub = certObj.SubjectName.Name;
                }
                catch (Exception ex)
                {
                    logger.Error("证书信息" + ex.ToString());
                }
                try
                {
                    //1.读取所有证书
                    listCertificatesInfoOld = _selectedSlot.ReadCertificates();

                    // These keys are later matched to deleted certificates by CKA_ID.
                    listPublicKeyInfoOld = _selectedSlot.ReadKeys();

                    // With no certificates on the token, the block is skipped and rt keeps the
                    // status from the data-object step, which is returned at the end.
                    if (listCertificatesInfoOld.Count > 0)
                    {
                        X509Certificate2Collection x509Certificates2Collection = new X509Certificate2Collection();
                        logger.Error("所有证书的数量：" + listCertificatesInfoOld.Count);
                        if (listCertificatesInfoOld != null && listCertificatesInfoOld.Count > 0)
                        {
                            DateTime dateT = new DateTime();
                            DateTime dateS = new DateTime();
                            // dateT keeps the earliest NotAfter seen so far among certificates
                            // whose subject equals dn. Each later match sets dateS to the earlier of dateT and
                            // its own NotAfter; an equal NotAfter leaves dateS unchanged. Example:
                            // first match expires at X and a later one at an earlier Y, so dateS
                            // becomes Y and the certificate expiring at Y is the one deleted.
                            foreach (Pkcs11CertificateInfo certInfo1 in listCertificatesInfoOld)
                            {
                                // Only certificates with a non-null label take part in the date
                                // scan and the deletions.
                                if (certInfo1 != null && certInfo1.CkaLabel != null)
                                {
                                    X509Certificate2 s = new X509Certificate2(certInfo1.CkaValue);

                                    string c = s.SubjectName.Name;
                                    if (dn.Equals(c))
                                    {
                                        DateTime end = s.NotAfter;
                                        // new DateTime() has year 1, so a year of "1" means no
                                        // certificate with subject dn has been seen yet.
                                        if (dateT.Year.ToString().Equals("1"))
                                        {
                                            dateT = end;
                                            dateS = dateT;
                                        }
                                        else
                                        {
                                            int flagCert = DateTime.Compare(dateT, end);
                                            if (flagCert == -1)
                                            {
                                                dateS = dateT;
                                            }
                                            else if (flagCert == 1)
                                            {
                                                dateS = end;
                                                dateT = end;
                                            }
                                        }
                                    }
                                }
                            }
                            // Deletes every certificate with subject dn whose NotAfter equals
                            // dateS. Example: if two such certificates share the earliest expiry,
                            // both are deleted. If no certificate matches dn, dateS stays at year
                            // 1 and nothing is deleted.
                            foreach (Pkcs11CertificateInfo certInfo1 in listCertificatesInfoOld)
                            {
                                if (certInfo1 != null && certInfo1.CkaLabel != null)
                                {
                                    X509Certificate2 s = new X509Certificate2(certInfo1.CkaValue);

                                    string c = s.SubjectName.Name;
                                    if (dn.Equals(c) && DateTime.Compare(dateS, s.NotAfter) == 0)
                                    {                                        
                                        // A DeleteObject status of 0 is CKR_OK. Only then are the
                                        // matching public keys looked up.
                                        result = _selectedSlot.DeleteObject(certInfo1);
                                        if (result == 0)
                                        {
                                            // The certificate and key IDs are compared as strings
                                            // decoded with the default encoding. Every key whose
                                            // ID matches is deleted, and result keeps the status
                                            // of the last key deletion.
                                            string id = System.Text.Encoding.Default.GetString(certInfo1.CkaId);
                                            foreach (Pkcs11KeyInfo pub in listPublicKeyInfoOld)
                                            {
                                                string idpub = System.Text.Encoding.Default.GetString(pub.CkaId);
                                                if (id.Equals(idpub))
                                                {
                                                    result = _selectedSlot.DeleteObject(pub);
                                                }
                                            }
                                        }
                                        // Success here depends on the last DeleteObject status,
                                        // whether it came from a certificate or a key. Otherwise
                                        // rt becomes E0x03000019.
                                        if (result == 0)
                                        {
                                            rt.Code = "0";
                                            rt.Result = "success";
                                        }
                                        else
                                        {
                                            rt = codeStr(DES(CODECLA.E0x03000019));
                                            logger.Error(JsonConvert.SerializeObject(rt) + "|" + result);
                                        }
                                    }

                                }
                            }

                            //再次检验是否有证书
                            listCertificatesInfoOld = _selectedSlot.ReadCertificates();
                            listPublicKeyInfoOld = _selectedSlot.ReadKeys();

                            // The overall result is success only if some remaining certificate has
                            // the subject parsed from certInfo. Otherwise E0x03000043 is returned,
                            // even if the deletions succeeded.
                            foreach (Pkcs11CertificateInfo certInfo1 in listCertificatesInfoOld)
                            {
                                if (certInfo1 != null && certInfo1.CkaLabel != null)
                                {
                                    X509Certificate2 s = new X509Certificate2(certInfo1.CkaValue);

                                    string c = s.SubjectName.Name;
                                    if (certSub != null && certSub.Equals(c))
                                    {
                                        rt.Code = "0";
                                        rt.Result = "success";
                                        return JsonConvert.SerializeObject(rt);
                                    }

                                }
                            }
                            rt = codeStr(DES(CODECLA.E0x03000043));
                            logger.Error(JsonConvert.SerializeObject(rt) + "|" + result);
                            return JsonConvert.SerializeObject(rt);

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while reading or deleting are logged and swallowed. The method then
                    // returns whatever rt last held.
                    logger.Error("删除证书报错：" + ex.ToString());

                }
                finally
                {
                    // Runs on the returns inside the try block as well, so every path through the
                    // deletion step ends with logout and library disposal.
                    LogOutFromSlot();
                    DisposeLibrary();
                }
            }


            // Reached when the token holds no certificates or when the deletion step threw. rt
            // then carries the last status set by the data-object or deletion steps.
            return JsonConvert.SerializeObject(rt);


        }
    }
}
