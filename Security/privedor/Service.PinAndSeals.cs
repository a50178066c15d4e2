/*
 * Exposes PIN and seal operations on a PKCS#11 key as methods that return a JSON-serialized
 * TorbeRio.Return, with Code "0" on success and a UTCENUM error code otherwise. Most methods load
 * a library and pick a slot into the shared _selectedLibrary and _selectedSlot fields, act on that
 * slot, and then call LogOutFromSlot and DisposeLibrary in a finally block. The WithOutLogout and
 * WithOutLouOut variants skip that cleanup, so a caller such as GetSealById or GetAllSealOLD must
 * run it after them. Seal data objects are read from the token, decrypted with a key made from the
 * token serial number plus a fixed tag, and returned as base64 images. Label "12" may hold ink
 * stroke data, which is drawn into an image first.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using TorbeRio;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace privedor
{
    partial class Service
    {
        /// <summary>
        /// 尚未得到登录结果时的初始值
        /// </summary>
        private const CKR LoginNotAttempted = (CKR)1000;

        /// <summary>
        /// Returns null without opening any store when UTCFn.UsingCert() is false. Otherwise UTCert
        /// picks one certificate from the list opened with MaxAllowed. The lock on the shared
        /// static xLockkey keeps concurrent callers from running this selection at the same time.
        /// </summary>
        public static X509Certificate2 GetSignerCert()
        {
            lock(xLockkey)
            {
                X509Certificate2 xert = null;
                if (!UTCFn.UsingCert())

                {
                    xert = null;
                }
                else

                {
                    xert = UTCert.SelectSingleCert(UTCert.GetAvailableX509CertList(System.Security.Cryptography.X509Certificates.OpenFlags.MaxAllowed));
                }
                return xert;

            }
        }

        /// <summary>
        /// Lists candidate certificates opened ReadOnly, unlike GetSignerCert, which opens them
        /// with MaxAllowed. No lock is taken here.
        /// </summary>
        public static X509Certificate2Collection GetAvailableCertList()
        {
            X509Certificate2Collection xert = UTCert.GetAvailableX509CertList(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            return xert;
        }

        /// <summary>
        /// Passes straight through to UTCert, without the UsingCert check or the lock that
        /// GetSignerCert applies.
        /// </summary>
        public static X509Certificate2 GetAvailableSignerCert()
        { 
            return UTCert.GetAvailableSignerCert();
        }

        /// <summary>
        /// Answers JSON in both cases. When an encryption certificate exists it returns Code "0"
        /// with the certificate as base64. When GetEncCert returns null it returns the E0x03000012
        /// error.
        /// </summary>
        public string GetEncCertBase64()
        {
            TorbeRio.Return myReturn = new TorbeRio.Return();
            X509Certificate2 EncCert = GetEncCert();
            if (EncCert != null)
            {
                string preData = string.Empty;
                try
                {
                    // X509ContentType.Cert exports only the public certificate in DER form, never
                    // the private key. If the export throws, the error is logged and the method
                    // still answers Code "0" with an empty Result string.
                    preData = Convert.ToBase64String(EncCert.Export(X509ContentType.Cert));
                }
                catch (Exception ex)
                {
                    Service.logger.Error(ex.ToString());
                }

                myReturn.Code = "0";
                myReturn.Result = preData;
                string b64Encert = JsonConvert.SerializeObject(myReturn);
                return b64Encert;
            }
            else
            {
                // The error Return is logged and then serialized again for the caller, so the log
                // and the reply carry the same JSON.
                myReturn = TorbeRio.UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000012));
                logger.Error(JsonConvert.SerializeObject(myReturn));
                return JsonConvert.SerializeObject(myReturn);
            }
        }

        public static X509Certificate2 GetEncCert()
        {
            return UTCert.GetAvailableEncCert();
        }

        /// <summary>
        /// 获取电子钥匙的编号
        /// 2019-05-16
        /// </summary>
        /// <returns></returns>
        public string GetKeyID()
        {
            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();

            try
            {
                // GetKeyInfo is expected to hold a Pkcs11TokenInfo at index 0. A different type
                // there throws InvalidCastException, which the catch turns into HandleException
                // output.
                List<object> listAllInfor = this.GetKeyInfo();

                if (listAllInfor == null  || listAllInfor.Count <= 0)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000034));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                Pkcs11TokenInfo pkcsInfo = (Pkcs11TokenInfo)listAllInfor[0];
                if (pkcsInfo == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                if (pkcsInfo != null && pkcsInfo.SerialNumber != null)
                {
                    string key = "";
                    // Replace removes every NUL, not only the trailing ones. A padded serial such
                    // as "A1B2\0\0" becomes "A1B2". A serial without a trailing NUL is returned as
                    // stored.
                    if (pkcsInfo.SerialNumber.EndsWith("\0"))
                    {
                        key = pkcsInfo.SerialNumber.Replace("\0", "");
                    }
                    else
                    {
                        key = pkcsInfo.SerialNumber;
                    }

                    myReturn.Code = "0";
                    myReturn.Result = key;
                    myReturn.Message = null;
                    return JsonConvert.SerializeObject(myReturn);
                }
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                // The library is released on every exit path, including the early error returns
                // above and the exception path.
                DisposeLibrary();
            }

            // Reached only when the token's serial number is null. The Return is then serialized
            // as freshly constructed, with no Code or Result set.
            return JsonConvert.SerializeObject(myReturn);
        }

        /// <summary>
        /// 加密专用
        /// 2018-11-14
        /// </summary>
        /// <returns></returns>
        public string GetKeyIDForEnc()
        {
            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();

            try
            {
                // Same lookup as GetKeyID, with two differences. On success it returns the serial
                // number itself, NULs kept, instead of a JSON object. Its error paths still return
                // JSON, so callers must tell the two reply shapes apart.
                List<object> listAllInfor = this.GetKeyInfo();

                if (listAllInfor == null || listAllInfor.Count <= 0)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000034));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                Pkcs11TokenInfo pkcsInfo = (Pkcs11TokenInfo)listAllInfor[0];
                if (pkcsInfo == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                if (pkcsInfo != null && pkcsInfo.SerialNumber != null)
                {
                    string key = pkcsInfo.SerialNumber;

                    myReturn.Code = "0";
                    myReturn.Result = key;
                    myReturn.Message = null;
                    return key;
                }
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                // As in GetKeyID, the library is disposed on every path, including the raw-string
                // success return.
                DisposeLibrary();
            }

            return JsonConvert.SerializeObject(myReturn);
        }

        /// <summary>
        /// 修改电子钥匙密码
        /// </summary>
        /// <param name="oldpin"></param>
        /// <param name="newpin"></param>
        /// <returns></returns>
        public string ChangePin(string oldpin, string newpin)
        {
            // Stays LoginNotAttempted if Login throws. In that case the PIN_INCORRECT test below
            // does not match, and the change is still attempted with oldpin.
            CKR selectedChangePin = LoginNotAttempted;
            
            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();
            try
            {

                // Both PINs go through StringOperator.isNoEmpty. If the check fails, E0x03000001
                // is returned without loading any library, though the finally block still runs.
                if (StringOperator.isNoEmpty(new string[] { oldpin, newpin }))

                {
                    // The key type list chooses which PKCS#11 library LoadDllLibrary loads. It is
                    // also passed into the wrong-PIN error below.
                    List<string> xtype = utc.getKeyTypeAndLoadDll();
                    // Kept in the shared _selectedLibrary field so DisposeLibrary in the finally
                    // block can release it.
                    _selectedLibrary = utc.LoadDllLibrary(xtype);
                    if (_selectedLibrary == null)
                    {
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000009));
                        logger.Error(JsonConvert.SerializeObject(myReturn));
                        return JsonConvert.SerializeObject(myReturn);
                    }

                    // A library with no slots ends here with E0x03000006, before any token is
                    // read.
                    if (_selectedLibrary.Slots.Count <= 0)
                    {
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000006));
                        logger.Error(JsonConvert.SerializeObject(myReturn));
                        return JsonConvert.SerializeObject(myReturn);
                    }

                    //获得Slot列表

                    try
                    {
                        List<Pkcs11Slot> allslot = _selectedLibrary.Slots;
                        // Picks the first slot whose token info can be read. Slots that throw or
                        // return null are logged and skipped. With three slots where only the
                        // middle one holds a token, the loop sets _selectedSlot to allslot[1] and
                        // stops.
                        for (int i = 0; i < allslot.Count; i++)
                        {
                            Pkcs11TokenInfo xtokenInfo = null;

                            try
                            {
                                xtokenInfo = allslot[i].ReadTokenInfo();
                            }
                            catch (Exception ex)
                            {
                                logger.Error("获取p11key设备信息出错：" + ex.ToString());
                            }

                            if (xtokenInfo == null)
                            {
                                logger.Info("无可用的slot");
                                continue;
                            }
                            else
                            {
                                _selectedSlot = allslot[i];
                                logger.Info("找到可用的slot");
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the slot list itself, rather than from one slot, ends
                        // the method through HandleException.
                        return utc.HandleException(ex, out myReturn);

                    }

                    if (_selectedSlot == null)
                    {
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000033));
                        logger.Error(JsonConvert.SerializeObject(myReturn));
                        return JsonConvert.SerializeObject(myReturn);
                    }

                    //先登录
                    try
                    {
                        // Logging in with the old PIN checks it and opens the user session that
                        // ChangePin runs in.
                        selectedChangePin = _selectedSlot.Login(_userType, oldpin);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.ToString());
                    }

                    // Only CKR_PIN_INCORRECT ends the method here. Every other login result,
                    // including the sentinel, falls through to ChangePin, whose return code then
                    // decides the outcome.
                    if (selectedChangePin == CKR.CKR_PIN_INCORRECT)
                    {
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000008), xtype);
                        logger.Error(JsonConvert.SerializeObject(myReturn));

                        return JsonConvert.SerializeObject(myReturn);
                    }
                    // The token compares oldpin again as part of the change, so a wrong PIN that
                    // slipped past the login check still fails here.
                    selectedChangePin = _selectedSlot.ChangePin(oldpin, newpin);

                    if (selectedChangePin == CKR.CKR_OK)
                    {
                        // On success the new PIN and the chosen slot are kept in the static
                        // UtcEUkey entity, where later code in the process can read them.
                        Pridevio.Entities.UtcEUkey.KeyPin = newpin; 
                        Pridevio.Entities.UtcEUkey.p11slot = _selectedSlot;
                        myReturn.Code = "0";
                        myReturn.Message = null;
                        myReturn.Result = "change pin success";
                    }
                    else
                    {
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000005));
                        // utc.index renders the CKR code for the log next to its enum name. The
                        // caller only sees the generic E0x03000005.
                        logger.Error(utc.index(selectedChangePin) + "||" + selectedChangePin.ToString());
                    }

                    return JsonConvert.SerializeObject(myReturn);
                }
                else
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    return JsonConvert.SerializeObject(myReturn);
                }
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                // LogOutFromSlot runs before the library is disposed, on every path, including the
                // early returns and the exception path.
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// 企巡专用
        /// 更改口令
        /// </summary>
        /// <param name="oldpin"></param>
        /// <param name="newpin"></param>
        /// <param name="proID"></param>
        /// <returns></returns>
        public string ChangePin(string oldpin, string newpin,string proID)
        {
            CKR selectedChangePin = LoginNotAttempted;

            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();
            // The empty check runs before the try, so an empty PIN returns E0x03000001 without
            // running the finally cleanup.
            if (oldpin == null || oldpin.Equals("") || newpin == null || newpin.Equals(""))
            {
                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(myReturn);
            }
            try
            {
                //强制使用验证的时候更改口令
                string x = this.GetLisenceAndProWithLogout(oldpin,proID);
                // GetLisenceAndProWithLogout is called with the old PIN and proID. Its JSON reply
                // must carry a Result that reads "true"; otherwise that reply is returned to the
                // caller unchanged. A reply without a Result key throws here and ends in
                // HandleException.
                JObject jo = (JObject)JsonConvert.DeserializeObject(x);
                if (!jo["Result"].ToString().Equals("true"))
                {
                    return x;
                }
                // No slot is chosen in this method. It uses whatever _selectedSlot holds after
                // GetLisenceAndProWithLogout, so the change depends on that call having set the
                // field. Unlike the first overload, the new PIN is not stored in UtcEUkey.
                selectedChangePin = _selectedSlot.ChangePin(oldpin, newpin);

                if (selectedChangePin == CKR.CKR_OK)
                {
                    myReturn.Code = "0";
                    myReturn.Message = null;
                    myReturn.Result = "change pin success";
                }
                else
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000005));
                    logger.Error(utc.index(selectedChangePin) + "||" + selectedChangePin.ToString());
                }
                return JsonConvert.SerializeObject(myReturn);
            }
            catch(Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                LogOutFromSlot();
                // Cleanup runs here for every path after the empty check, including the early
                // return of the license reply.
                DisposeLibrary();
            }
        }

        /// <summary>
        /// 验证电子钥匙的密码
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string CheckKeyPin(string pin)
        {

            // The sentinel lets the catch below tell a Login that threw before producing a result
            // apart from one that returned a CKR code.
            CKR selectedLogin = LoginNotAttempted;

            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();
            try
            {
                // Only a PIN that passes isNoEmpty reaches the token. Otherwise E0x03000001 is
                // returned directly.
                if (StringOperator.isNoEmpty(new string[] { pin }))

                {

                    List<string> xtype = utc.getKeyTypeAndLoadDll();
                    // GetSlotWithoutLogin picks a slot for the detected key types and replaces the
                    // shared _selectedSlot.
                    _selectedSlot = GetSlotWithoutLogin(xtype);

                    try
                    {
                        // Throws, rather than returns a code, for some failures. The catch below
                        // then tries to recover before the result codes are examined.
                        selectedLogin = _selectedSlot.Login(_userType, pin);
                    }
                    catch (Exception ex)
                    {
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000027));
                        logger.Error(utc.index(selectedLogin) + ",登录失败" + ex.ToString());
                        if (selectedLogin == CKR.CKR_USER_ALREADY_LOGGED_IN)
                        {
                            try
                            {
                                _selectedSlot.Logout();
                                selectedLogin = _selectedSlot.Login(_userType, pin);
                                logger.Error(selectedLogin + ",登录失败后在来一次：" + ex.ToString());
                            }
                            catch (Exception cc)
                            {
                                logger.Error(selectedLogin + ",登录失败1" + cc.ToString());
                            }
                        }
                        else if (selectedLogin == LoginNotAttempted)
                        {
                            try
                            {
                                // When the first Login threw without a result, a fresh slot is
                                // looked up with GetSelectedSlot(pin) and the login is retried on
                                // it. If no slot comes back, selectedLogin keeps the sentinel and
                                // ends in E0x03000031 below.
                                UTCServices xser = new UTCServices();
                                _selectedSlot = xser.GetSelectedSlot(pin);
                                if (_selectedSlot != null)
                                {
                                    selectedLogin = _selectedSlot.Login(_userType, pin);
                                }
                                logger.Error(selectedLogin + ",登录失败后在来一次：" + ex.ToString());
                            }
                            catch (Exception cc)
                            {
                                logger.Error(selectedLogin + ",登录失败1" + cc.ToString());
                            }
                        }
                    }
                    // A session that is still logged in from an earlier call is logged out and the
                    // login repeated. Otherwise a correct PIN would be reported as a failure.
                    if (selectedLogin == CKR.CKR_USER_ALREADY_LOGGED_IN)
                    {
                        try
                        {
                            if(_selectedSlot != null)
                            {
                                _selectedSlot.Logout();
                                selectedLogin = _selectedSlot.Login(_userType, pin);
                            }
                            
                        }

                        catch (Exception ex)
                        {
                            logger.Error(utc.index(selectedLogin)+",登录失败2" + ex.ToString());
                        }
                    }

                    // Only CKR_OK counts as a correct PIN. The PIN is then cached in
                    // UtcEUkey.KeyPin, and the finally block still logs the slot out afterwards.
                    if (selectedLogin == CKR.CKR_OK)
                    {
                        myReturn.Code = "0";
                        myReturn.Message = null;
                        myReturn.Result = "Correct pin";
                        Pridevio.Entities.UtcEUkey.KeyPin = pin;
                        return JsonConvert.SerializeObject(myReturn);
                    }
                    if (selectedLogin == CKR.CKR_PIN_INCORRECT)
                    {
                        // A wrong PIN returns E0x03000008, with the key types passed in to build
                        // the message.
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000008), xtype);
                        logger.Error(JsonConvert.SerializeObject(myReturn));
                    }
                    else if (selectedLogin == CKR.CKR_PIN_LOCKED)
                    {
                        // A locked PIN maps to its own error code, E0x03000022, so callers can
                        // tell it from a wrong PIN.
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000022));
                        logger.Error(JsonConvert.SerializeObject(myReturn));
                    }
                    else if (selectedLogin == CKR.CKR_PIN_LEN_RANGE)
                    {
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000054));
                        logger.Error(JsonConvert.SerializeObject(myReturn));
                        // A PIN length outside the token's allowed range is thrown rather than
                        // returned. The outer catch then reports it through HandleException
                        // instead of the plain error JSON.
                        throw new Exception(myReturn.Code + "UTCError" + myReturn.Message);
                    }
                    else
                    {
                        // Any other code, including the sentinel left by a failed retry, maps to
                        // E0x03000031, with the numeric code written to the log.
                        myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000031));
                        logger.Error(utc.index(selectedLogin) + ",电子钥匙登录失败");
                    }

                    return JsonConvert.SerializeObject(myReturn);
                }
                else
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    return JsonConvert.SerializeObject(myReturn);
                }
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// 验证电子钥匙的密码
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string CheckKeyPin(string pin,string proID)
        {
            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();
            // The empty check runs outside the try, so an empty PIN skips the finally cleanup.
            if (pin == null || pin.Equals(""))
            {
                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(myReturn);
            }
            try
            {
                // Checks the PIN through GetLisenceAndProWithLogout instead of logging in
                // directly. Only a reply whose Result reads "true" yields "Correct pin", and any
                // other reply is passed through unchanged. Unlike the one-argument overload, the
                // PIN is not cached in UtcEUkey.
                string y = this.GetLisenceAndProWithLogout(pin, proID);
                JObject jo = (JObject)JsonConvert.DeserializeObject(y);
                if (!jo["Result"].ToString().Equals("true"))
                {
                    return y;
                }
                myReturn.Code = "0";
                myReturn.Message = null;
                myReturn.Result = "Correct pin";
                return JsonConvert.SerializeObject(myReturn);

            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// 依据印章ID查出印章
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="picID"></param>
        /// <returns></returns>
        public string GetSealById(string pin,string picID)
        {
            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();
            try
            {
                // Adds the cleanup that GetSealByIdWithOutLogout leaves out. CleanEntity,
                // LogOutFromSlot and DisposeLibrary then run in that order, even when an exception
                // is thrown.
                return GetSealByIdWithOutLogout(pin, picID);
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                UTCEntity.CleanEntity();
                LogOutFromSlot();
                DisposeLibrary();
            }


        }

        /// <summary>
        /// 不登录验证的时候使用此方法
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="picID"></param>
        /// <returns></returns>
        public string GetSealByIdWithOutLogout(string pin, string picID)
        {
            UTCServices utc = new UTCServices();
            TorbeRio.Return myReturn = new TorbeRio.Return();
            try
            {
                // GetKeyInfoWithOutLogout is expected to return the data object list at index 0
                // and the token info at index 1. It leaves the slot logged in for ExportDataObject
                // below. Wrong types or a shorter list throw and end in HandleException.
                List<object> listAll = this.GetKeyInfoWithOutLogout(pin);
                logger.Error("listall:" + listAll.ToString());
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listAll[0];
                if (p11doi == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)listAll[1];
                if (p11ti == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                if (p11doi != null)
                {
                    logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                    foreach (Pkcs11DataObjectInfo xx in p11doi)
                    {
                        string ckaLabel = "";

                        ckaLabel = xx.CkaLabel;
                        logger.Info("CkaApplication:" + xx.CkaApplication + "，CkaLabel：" + ckaLabel);
                        // Labels are compared as stored, NULs included, so picID must match the
                        // raw label exactly. Objects labelled "10" are never returned, even if
                        // picID asks for them. The first match ends the search.
                        if (!ckaLabel.Equals("10\0") && !ckaLabel.Equals("10") && ckaLabel.Equals(picID))
                            {
                            String name = null;
                            Byte[] content = null;
                            // Reads the object's value from the logged-in _selectedSlot. The name
                            // output is not used here.
                            _selectedSlot.ExportDataObject(xx, out name, out content);
                            // Encoding.Default turns the stored bytes into the encrypted text that
                            // UTCDecryptString takes.
                            string ret = System.Text.Encoding.Default.GetString(content);
                            logger.Error("元数据：" + ret);
                            logger.Info("content长度统计：" + content.Length.ToString());
                            // The decryption key is the token serial number followed by the fixed
                            // UTCKEYTAG.utckey tag, so a seal is bound to the serial of the token
                            // it is read from.
                            string publicKey = (xx != null ? p11ti.SerialNumber : "") + TorbeRio.UTCKEYTAG.utckey;
                            byte[] decpic = TorbeRio.PRIDEVIOEnDe.UTCDecryptString(ret, publicKey);
                            // Label "12" may hold ink stroke text instead of an image. Decrypted
                            // text that starts with "utcink" or "zycink", in any letter case, is
                            // parsed by UTCInk and drawn with draw(100) into image bytes. If
                            // StreamIn fails, ret keeps the stored encrypted text.
                            if (ckaLabel.Equals("12"))
                            {
                                string aaa = System.Text.Encoding.Default.GetString(decpic);
                                if (aaa.ToLower().StartsWith("utcink") || aaa.ToLower().StartsWith("zycink"))
                                {
                                    ZalneLio.UTCInk utcinkData = new ZalneLio.UTCInk();
                                    if (utcinkData.StreamIn(aaa))
                                    {
                                       ret = Convert.ToBase64String( utcinkData.draw(100));
                                    }
                                }
                                else
                                {
                                    ret = Convert.ToBase64String(decpic);
                                }
                            }
                            else
                            {
                                // Labels other than "12" are treated as image bytes and only
                                // base64-encoded.
                                ret = Convert.ToBase64String(decpic);
                            }

                            myReturn.Result = ret;
                            myReturn.Code = "0";
                           
                            return JsonConvert.SerializeObject(myReturn);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            // Reached when no label matches picID. The Return is then sent with no Code or Result
            // set.
            return JsonConvert.SerializeObject(myReturn);
        }

        /// <summary>
        /// 效率太低，返回所有印章信息的接口，返回的是一个链表对象，链表对象里包含了印章字符串和用户存储到加密卡是给印章起得唯一标识ID
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string GetAllSealWithOutLouOut(string pin)
        {
            // Returns every eligible seal on the token as a list of id and value pairs. Like
            // GetSealByIdWithOutLogout, it leaves the slot logged in and the library loaded, so
            // GetAllSealOLD(pin) supplies the cleanup.
            UTCServices utc = new UTCServices();
            //这里一百张印章按，每张10-20毫秒计算，需要的时间要1000-2000毫秒，过多了
            List<SealValue> base64Code = new List<SealValue>();
            // A second result list. It is used only when every collected seal lacks an id or a
            // value.
            List<SealValueNT> base64CodeNT = new List<SealValueNT>();
            TorbeRio.Return myReturn = new TorbeRio.Return();
            // Never reassigned in this method. Only its code is printed in the export-failure log.
            CKR selectedLogin = LoginNotAttempted;

            if (pin == null || pin.Equals(""))
            {
                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(myReturn);
            }
            try
            {
                List<object> listAll = this.GetKeyInfoWithOutLogout(pin);
                // Same layout as in GetSealByIdWithOutLogout: data objects at index 0, token info
                // at index 1.
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listAll[0];
                if (p11doi == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)listAll[1];
                if (p11ti == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                //逻辑改变了，不在需要识别是哪一个印章了，而是不管几个，全部给前端，最多30个还是可以控制在0.6秒内，而且验章不在接口传入PKCS#11识别的数据内容
                String name = null;
                Byte[] xcontent = null;
                try
                {
                    logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                    foreach (Pkcs11DataObjectInfo x in p11doi)
                    {
                        string ckaLabel = "";
                       
                        ckaLabel = x.CkaLabel;
                        // NULs are stripped before filtering, so the label checks and the seal id
                        // below see "10" rather than "10\0".
                        if (ckaLabel != null && ckaLabel.Contains("\0"))
                        {
                            ckaLabel = ckaLabel.Replace("\0", "");
                        }
                        logger.Error("CkaApplication:" + x.CkaApplication + "，CkaLabel：" + ckaLabel);
                        // Keeps only labels shorter than five characters, other than "0" and "10".
                        // For example, "3" and "12" pass, "10" and "0" are skipped, and "12345" is
                        // dropped for its length.
                        if (x != null && ckaLabel != null && !ckaLabel.Equals("10\0") && !ckaLabel.Equals("10") &&  !ckaLabel.Equals("0\0") && !ckaLabel.Equals("0")  && ckaLabel.Length < 5)
                        {
                           
                            xcontent = null;
                            try
                            {

                                // A failed export is logged and the loop moves on to the next
                                // object. The error code stored in myReturn has its Code and
                                // Result overwritten at the end.
                                _selectedSlot.ExportDataObject(x, out name, out xcontent);
                                logger.Error("name:"+name);
                            }
                            catch (Exception ex)
                            {
                                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000007));
                                logger.Error("第"+ name+ "个数据发生异常：||" + utc.index(selectedLogin) + "||读出印章图片byte[]时抛出异常||" + ex.ToString());
                            }
                            if (xcontent != null && !xcontent.Equals(""))
                            {
                                try
                                {
                                 
                                    // AnaSealStr decrypts the content and appends it to
                                    // base64Code. A failure here aborts the whole listing through
                                    // HandleException, unlike a failed export.
                                    base64Code = AnaSealStr(ckaLabel, p11doi, p11ti, base64Code, xcontent);
                                }
                                catch (Exception ex)
                                {
                                    return utc.HandleException(ex, out myReturn);
                                }
                            }
                            else
                            {
                                // Content that could not be read sets E0x03000002. The loop
                                // continues, and the final Code and Result overwrite it.
                                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000002));
                            }
                        }
                    }

                    // Chooses between the two result shapes. num counts seals missing an id or a
                    // value, and isEqual becomes true only when num reaches the list size. With
                    // three seals that all lack a value, the list of three SealValueNT items is
                    // returned. If even one seal is complete, the SealValue list goes out as
                    // built. An empty list leaves isEqual false.
                    bool isEqual = false;
                    int num = 0;
                    foreach (SealValue y in base64Code)
                    {
                        string value = y.value;
                        string id = y.id;
                        if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(id))
                        {
                            SealValueNT snt = new SealValueNT();
                            snt.id = id;
                            snt.name = y.name;
                            snt.value = value;
                            base64CodeNT.Add(snt);
                            num++;
                            if (base64Code.Count == num)
                            {
                                isEqual = true;
                                break;
                            }
                        }

                    }
                    if (isEqual)
                    {
                        myReturn.Result = base64CodeNT;
                    }else
                    {
                        myReturn.Result = base64Code;
                    }
                    
                    // Code "0" is set even when some objects failed to export, so a partial list
                    // still reports success.
                    myReturn.Code = "0";
                    string jsonResult = JsonConvert.SerializeObject(myReturn);
                    // The full JSON result, including every base64 image, is written to the log
                    // before it is returned.
                    logger.Error("印章信息记录：" + jsonResult);
                    return jsonResult;


                }
                catch (Exception ex)
                {
                    return utc.HandleException(ex, out myReturn);

                }
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
        }

        /// <summary>
        /// Decodes one seal with the single-item overload, appends it to the given list and returns
        /// that same list instance. Any failure is logged and rethrown to the caller.
        /// </summary>
        internal List<SealValue> AnaSealStr(string ckaLabel, List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti, List<SealValue> json, byte[] content)
        {
            try
            {
                json.Add(this.AnaSealStr(ckaLabel, p11doi, p11ti, content));
                return json;
            }
            catch (Exception ex)
            {
                Service.logger.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Builds one SealValue whose id is the label and whose value is the base64 image. Its name
        /// is left unset. Decryption uses the token serial plus UTCKEYTAG.utckey, the same key as
        /// in GetSealByIdWithOutLogout.
        /// </summary>
        internal SealValue AnaSealStr(string ckaLabel, List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti, byte[] content)
        {
            SealValue em = new SealValue();
            logger.Error("content的长度" + content.Length.ToString());
            // Encoding.Default turns the stored bytes into the encrypted text that
            // UTCDecryptString takes.
            string ret = System.Text.Encoding.Default.GetString(content);
            logger.Error("元数据：" + ret);
            logger.Info("content长度统计：" + content.Length.ToString());
            string p11tiSer = p11ti.SerialNumber;
            //印章由加密卡唯一序列号解密
            string publicKey = p11tiSer + TorbeRio.UTCKEYTAG.utckey;
            byte[] decpic = TorbeRio.PRIDEVIOEnDe.UTCDecryptString(ret, publicKey);
            //安全卡手写签名多了一个签名类型的判断
            if (ckaLabel.Equals("12"))
            {
                // For label "12", decrypted text that starts with "utcink" or "zycink", in any
                // case, is drawn by UTCInk into image bytes. If StreamIn fails, value holds the
                // stored encrypted text rather than base64 of decrypted bytes.
                string aaa = System.Text.Encoding.Default.GetString(decpic);
                if (aaa.ToLower().StartsWith("utcink") || aaa.ToLower().StartsWith("zycink"))
                {
                    ZalneLio.UTCInk utcinkData = new ZalneLio.UTCInk();
                    if (utcinkData.StreamIn(aaa))
                    {
                        ret  = Convert.ToBase64String(utcinkData.draw(100));
                    }
                }
                else
                {
                    ret = Convert.ToBase64String(decpic);
                }
            }
            else
            {
                // Other labels are returned as the decrypted bytes in base64.
                ret = Convert.ToBase64String(decpic);
            }
            try
            {
                em.id = ckaLabel;
                em.value = ret;
                return em;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// 登录企巡后，返回此企巡下的所有印章
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string GetAllSeal(string pin)
        {
            // Delegates to ZalneLio in NoEncSealStr mode, which handles login and cleanup.
            Pridevio.Cores.ZalneLio zalneLio = new Pridevio.Cores.ZalneLio(Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr);
            // Each call builds a new ZalneLio in NoEncSealStr mode and returns its reply
            // unchanged.
            return zalneLio.GetSealImage(pin);
        }

        /// <summary>
        /// 登录企巡后，返回此企巡下的所有印章
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string GetAllSeal(string pin,string proID)
        {
            // Same as the one-argument overload, with proID passed on to GetSealImage.
            Pridevio.Cores.ZalneLio zalneLio = new Pridevio.Cores.ZalneLio(Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr);
            return zalneLio.GetSealImage(pin,proID);
        }

        /// <summary>
        /// 登录企巡后，返回此企巡下的所有印章(已过时，不着用，请使用新接口GetAllSeal())
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        [Obsolete]
        public string GetAllSealOLD(string pin)
        {
            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();
            try
            {
                // Wraps GetAllSealWithOutLouOut so that entity, session and library cleanup runs
                // in the finally block below.
                return GetAllSealWithOutLouOut(pin);
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                // CleanEntity runs first, then logout, then library disposal, the same order as in
                // GetSealById.
                UTCEntity.CleanEntity();
                LogOutFromSlot();
                DisposeLibrary();
            }


        }
        /// <summary>
        /// 登录企巡后，返回此企巡下的所有印章(已过时，不着用，请使用新接口GetAllSeal())
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="proID"></param>
        /// <returns></returns>
        [Obsolete]
        public string GetAllSealOLD(string pin, string proID)
        {
            //这里一百张印章按，每张10-20毫秒计算，需要的时间要1000-2000毫秒，过多了
            List<SealValue> base64Code = new List<SealValue>();
            // Same flow as GetAllSealWithOutLouOut, with three differences. The key info is read
            // with proID, the result is always the SealValue list, and cleanup runs in this
            // method's own finally block.
            TorbeRio.Return myReturn = new TorbeRio.Return();
            UTCServices utc = new UTCServices();
            // Never reassigned here. It only appears in the export-failure log.
            CKR selectedLogin = LoginNotAttempted;

            // The empty check runs before the try, so an empty PIN returns without the finally
            // cleanup.
            if (pin == null || pin.Equals(""))
            {
                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(myReturn);
            }
            try
            {
                // Passes proID along with the PIN. The list count is logged before the items are
                // cast to their expected types.
                List<object> listAll = this.GetKeyInfoWithOutLogout(pin,proID);
                logger.Info("listall集合元素："+listAll.Count.ToString());
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listAll[0];
                if (p11doi == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)listAll[1];
                if (p11ti == null)
                {
                    myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(myReturn));
                    return JsonConvert.SerializeObject(myReturn);
                }
                //逻辑改变了，不在需要识别是哪一个印章了，而是不管几个，全部给前端，最多30个还是可以控制在0.6秒内，而且验章不在接口传入PKCS#11识别的数据内容
                String name = null;
                Byte[] xcontent = null;
                try
                {
                   
                    logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                    foreach (Pkcs11DataObjectInfo x in p11doi)
                    {
                        string ckaLabel = "";

                        ckaLabel = x.CkaLabel;
                        if (ckaLabel != null && ckaLabel.Contains("\0"))
                        {
                            ckaLabel = ckaLabel.Replace("\0", "");
                        }
                        logger.Info("CkaApplication:" + x.CkaApplication + "，CkaLabel：" + ckaLabel);
                        // The same label filter as GetAllSealWithOutLouOut: labels under five
                        // characters, excluding "0" and "10".
                        if (x != null && ckaLabel != null &&  !ckaLabel.Equals("10\0") && !ckaLabel.Equals("10") && !ckaLabel.Equals("0\0") && !ckaLabel.Equals("0") && ckaLabel.Length < 5)
                        {
                            
                            xcontent = null;
                            try
                            {
                                // A failed export is logged and skipped. Later items are still
                                // read.
                                _selectedSlot.ExportDataObject(x, out name, out xcontent);
                                
                            }
                            catch (Exception ex)
                            {
                                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000007));
                                logger.Error(utc.index(selectedLogin) + "||读出印章图片byte[]时抛出异常||" + ex.ToString());
                            }
                
                            if (xcontent != null && !xcontent.Equals(""))
                            {
                                try
                                {
                                    // A decryption failure for any seal aborts the listing through
                                    // HandleException.
                                    base64Code = AnaSealStr(ckaLabel, p11doi, p11ti, base64Code, xcontent);
                                }
                                catch (Exception ex)
                                {
                                    return utc.HandleException(ex, out myReturn);
                                }
                          
                            }
                            else
                            {
                                myReturn = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000002));
                         
                            }
                        }
                    }

                    // Code "0" is set even if some objects could not be exported, so missing seals
                    // are not reported to the caller.
                    myReturn.Result = base64Code;
                    myReturn.Code = "0";
                    return JsonConvert.SerializeObject(myReturn);


                }
                catch (Exception ex)
                {
                    return utc.HandleException(ex, out myReturn);

                }
            }
            catch (Exception ex)
            {
                return utc.HandleException(ex, out myReturn);

            }
            finally
            {
                //还原环境

                UTCEntity.CleanEntity();
                // The slot is logged out before the library is disposed, matching the order used
                // in the other cleanup blocks.
                LogOutFromSlot();
                DisposeLibrary();

            }
        }


    }
}
