/*
 * Finds the USB security key attached to the machine and drives it through two interfaces: Windows
 * CryptoAPI provider calls and PKCS#11 slots. Device discovery asks WMI for USB PnP entities,
 * keeps those whose VID and PID appear in INI settings, and builds a ware record from the first
 * match, with DLL and CSP names read from per-VID INI sections. LoginKey picks its login path from
 * that CSP name and keeps the acquired provider handle in the static hProv, which LogoutKey later
 * releases. The ChkAuth overloads compare an authorization's validity window with the
 * certificate's and write the authorization back when they differ too much. State is shared
 * through static fields here and on UtcEUkey and Service, so the order of login, check and logout
 * calls matters.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using privedor;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using TorbeRio;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCAuth = Pridevio.Cores.PRIDEVIOAuth;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace Pridevio.Cores
{
    /// <summary>
    /// 驱动接口
    /// </summary>
    internal class UTCKey
    {
        /// <summary>
        /// Provider handle stored only after a CSP login has accepted the PIN; LogoutKey releases
        /// it when it is non-zero.
        /// </summary>
        public static IntPtr hProv = IntPtr.Zero;

        static NLogger logger = NLogger.GetInstance();

        /// <summary>
        /// Re-detects the device on each call to get the CSP name. If the name contains the
        /// configured provider name, login goes through Service.loginAndRemeberPin. Otherwise a
        /// CryptoAPI context is acquired and the PIN is set as the key-exchange PIN. Both success
        /// paths record the PIN through UtcEUkey.LoginOK and return code "0". Any exception clears
        /// UtcEUkey.KeyPin and returns E0x03000000 with the exception message.
        /// </summary>
        public static Return LoginKey(string pin)
        {
            IntPtr phProv = IntPtr.Zero;
            Return rt = new Return();
            try
            {
                string _ProviderName = GetKeyCspName();
                if (_ProviderName.Contains(PriveDor.PriveDor.Default.CSP_1_FT3000))
                {
                    Service iface = new Service();
                    string __iface_Rt = iface.loginAndRemeberPin(pin);
                    // The service reports success as "0"; any other reply is already a serialized
                    // Return and is passed back after deserializing.
                    if (!__iface_Rt.Equals("0"))
                    {
                        return __iface_Rt.Deserialize<Return>();
                    }
                    UtcEUkey.LoginOK(pin);
                    rt.Code = "0";
                    rt.Result = "login success";
                    return rt;
                }
                logger.Error("CSP接口调用：" + _ProviderName);
                // A null container name asks the provider for its default container.
                string pszContainer = null;
                string pszProvider = _ProviderName;
                int dwProvType = 1;    // RSA全功能CSP
                uint dwFlags = 0xF0000000;


                #region CSP接口方式
                // Success of the acquire is judged by the CryptSetProvParam call that follows. It
                // fails when the handle or PIN is unusable and then yields E0x03000031 with the
                // system error text.
                PriveDor.Utils.CSP.CryptAcquireContext(ref phProv, pszContainer, pszProvider, (uint)dwProvType, dwFlags);
                StringBuilder pszPin = new StringBuilder(pin);
                if (!PriveDor.Utils.CSP.CryptSetProvParam(phProv, (uint)CSP_PROV.PP_KEYEXCHANGE_PIN, pszPin, 0))
                {
                    string msg = PriveDor.Utils.CSP.GetSysErrMsg();
                    return UTConvert.ToErrRet(Entities.UtcErrs.ErrCode.E0x03000031, msg).ToFormatRet();
                }

                // The handle is published only after the PIN is accepted, so hProv never holds a
                // context whose PIN was rejected.
                hProv = phProv;
                Entities.UtcEUkey.LoginOK(pin);
                rt.Code = "0";
                rt.Result = "login success";
                return rt;
                #endregion

            }
            catch (Exception ex)
            {
                logger.Error(ex);
                rt = UTConvert.ToFormatRet(Entities.UtcErrs.ErrCode.E0x03000000, ex.Message);
                Entities.UtcEUkey.KeyPin = "";
                return rt;
            }
        }
        /// <summary>
        /// Releases the CSP handle if one is held. The finally block then logs out the PKCS#11 slot
        /// and disposes the library even if the release throws. The result is always code "0".
        /// </summary>
        public static Return LogoutKey()
        {
            try
            {
                if (IntPtr.Zero != hProv)
                {
                    uint dwFlags = 0;
                    if (PriveDor.Utils.CSP.CryptReleaseContext(hProv, dwFlags))
                    {
                        logger.Error("释放CSP");
                    }
                }
            }
            catch { }
            finally
            {
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
                GC.Collect();
            }

            Return rt = new Return
            {
                Code = "0",
                Result = "Logout success"
            };

            return rt;

        }

        /// <summary>
        /// Checks a PIN by performing a full LoginKey and stores it as VerifyedPin only when the
        /// code is "0". The finally block then logs out the PKCS#11 slot and disposes the library,
        /// but hProv set by the CSP path is left as is.
        /// </summary>
        public Return ChecKeyPin(string pin)
        {
            Return rt = new Return();
            try
            {
                rt = LoginKey(pin);
                if (rt.Code == "0")
                {
                    Entities.UtcEUkey.VerifyedPin = pin;
                }
                return rt;
            }
            catch { }
            finally
            {
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
            }

            return rt;

        }
        public Return ChangeKeyPin(string oldpin, string newpin, out CKR rv, out List<string> keys)
        {
            // rv starts at 1000, which is not CKR_PIN_INCORRECT. If Login throws, the
            // incorrect-PIN check below does not fire and ChangePin is still tried.
            rv = (CKR)1000;
            UTCServices utc = new UTCServices();
            Pkcs11Slot slot = Service._selectedSlot;
            Return rt = new Return();
            keys = new List<string>();

            // Rejects the call with E0x03000001 when StringOperator.isNoEmpty fails for the two
            // PINs, before any slot is touched.
            if (!StringOperator.isNoEmpty(oldpin, newpin))
            {
                rt = UTCENUM.codeStr(UTCENUM.DES(UtcErrs.ErrCode.E0x03000001));
                return rt;
            }
            try
            {
                if (slot == null)
                {
                    // GetSelectedSlot also fills keys, which is returned to the caller with the
                    // incorrect-PIN error.
                    slot = utc.GetSelectedSlot(oldpin, out rv, out keys);
                    Service._selectedSlot = slot;
                }
                try
                {
                    rv = slot.Login(Service._userType, oldpin);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString());
                }
                // Only an incorrect PIN ends the call early; other login results fall through to
                // ChangePin, which is given the old PIN again.
                if (rv == CKR.CKR_PIN_INCORRECT)
                {
                    rt = UTCENUM.codeStr(UTCENUM.DES(UtcErrs.ErrCode.E0x03000008), keys);
                    return rt;
                }
                rv = slot.ChangePin(oldpin, newpin);
                // Zero is CKR_OK; any other code is reported as E0x03000005 and logged with
                // utc.index output.
                if ((uint)rv == 0)
                {
                    rt.Code = "0";
                    rt.Result = "change pin success";
                    return rt;
                }

                rt = UTCENUM.codeStr(UTCENUM.DES(UtcErrs.ErrCode.E0x03000005));
                logger.Error(utc.index(rv) + "||" + rv.ToString());
                return rt;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                rt = UTConvert.ToFormatRet(Entities.UtcErrs.ErrCode.E0x03000000, ex.Message);
                return rt;
            }
            finally
            {
                // Runs on every path, including the early returns. It logs out, disposes the
                // library and clears the shared Service._selectedSlot, so the next caller resolves
                // a fresh slot.
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
                slot = null;
                Service._selectedSlot = null;
            }
        }
        /// <summary>
        /// 权限到期 和 
        /// 有效期 验证 
        /// </summary>
        /// <returns></returns>
        public static string ChkEkey(string pin)
        {
            // Loads UtcEUkey.Cert only when it is absent, and reloads Auth when it is absent or
            // not authorized. It then runs the certificate-based ChkAuth. Exceptions are logged
            // and an empty UtcResult is serialized to JSON.
            UtcResult rlt = new UtcResult();
            try
            {
                string ukeyId = Entities.UtcEUkey.KeyId;

                if (Entities.UtcEUkey.Cert == null)
                {
                    Entities.UtcEUkey.Cert = UTCert.GetAvailableLatestCert();
                }
                if (Entities.UtcEUkey.Auth == null || !Entities.UtcEUkey.Auth.IsAuth)
                {
                    Entities.UtcEUkey.Auth = UTCAuth.GetKeyAuth(pin);
                }
                rlt = ChkAuth(ukeyId, pin, Entities.UtcEUkey.Auth, Entities.UtcEUkey.Cert);
            }
            catch (Exception ex)
            {
                logger.Error("ChkEkey:" + ex.Message);
            }
            return rlt.SerializeToJson();
        }
        public static string ChkEkey(string pin, Pkcs11Slot _slot)
        {
            // Uses the cached Auth and Cert without loading them; the PKCS#11 ChkAuth resolves the
            // slot itself.
            UtcResult rlt = new UtcResult();
            try
            {
                rlt = ChkAuth(Entities.UtcEUkey.KeyId, pin, _slot, Entities.UtcEUkey.Auth, Entities.UtcEUkey.Cert);
            }
            catch (Exception ex)
            {
                logger.Error("ChkEkey更新SQ:" + ex.Message);
            }
            return rlt.SerializeToJson();
        }

        public UtcResult GetKeyIDForUtcSoft(string keyPin)
        {
            // Returns the token serial number only if all of these hold: the key holds no
            // certificates or data objects (else E03300006), the serial is non-empty (else
            // E0x03000009), and it passes IsNumberAndLitter (else E03300007).
            Pkcs11Slot slot = Entities.UtcEUkey.p11slot;
            if (slot == null)
            {
                slot = new UTCServices().GetSelectedSlot(keyPin);
            }
            List<Pkcs11CertificateInfo> pcis = slot.ReadCertificates();
            List<Pkcs11DataObjectInfo> pdis = slot.ReadDataObjects();
            if (pcis.Count > 0 || pdis.Count > 0)
            {
                return UTConvert.ToErrRet(Entities.UtcErrs.ErrCode.E03300006, "");
            }

            string snTxt = slot.ReadTokenInfo().SerialNumber;
            if (string.IsNullOrEmpty(snTxt))
            {
                return UTConvert.ToErrRet(Entities.UtcErrs.ErrCode.E0x03000009, "");
            }
            if (!ValidateUtil.IsNumberAndLitter(snTxt))
            {
                return UTConvert.ToErrRet(Entities.UtcErrs.ErrCode.E03300007, "");
            }

            return snTxt.ToSuccessRet("Success");
        }
        public static CKR DeleteObjectFormKey(Pkcs11Slot slot, Pkcs11DataObjectInfo pdi)
        {
            // Returns the CKR from the deletion. If the call throws, it logs and returns the
            // initial 1000.
            CKR ret = (CKR)1000;
            try
            {
                ret = slot.DeleteObject(pdi);
            }
            catch (Exception ex)
            {
                logger.Error("导入数据错误：" + ret + "|" + ex);
            }
            return ret;
        }
        public static bool CreateObjectToKey(Pkcs11Slot slot, List<ObjectAttribute> objectAttributes)
        {
            // Reports false instead of throwing when creating the object fails with an exception.
            try
            {
                return slot.CreateObject(objectAttributes);
            }
            catch (Exception ex)
            {
                logger.Error("导入数据错误：" + ex);
                return false;
            }
        }
        /// <summary>
        /// 加载指定库以获取Pkcs11Slot
        /// </summary>
        /// <param name="dllName"></param>
        /// <returns></returns>
        public static Pkcs11Slot GetPkcs11Slot(string dllName)
        {
            // Loads the named PKCS#11 library and returns the first slot whose token info can be
            // read. Slots that throw are logged and skipped. The result is null when dllName is
            // empty, loading fails, or no slot qualifies.
            Pkcs11Slot _slot = null;
            try
            {
                if (!string.IsNullOrEmpty(dllName))
                {
                    Pkcs11Library library = null;
                    library = new Pkcs11Library(dllName, null);
                    if (library != null)
                    {
                        List<Pkcs11Slot> slots = library.Slots;
                        for (int i = 0; i < slots.Count; i++)
                        {
                            try
                            {
                                if (slots[i].ReadTokenInfo() != null)
                                {
                                    _slot = slots[i];
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error("GetPkcs11Slot Error：" + ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetPkcs11Slot library:" + ex);
            }
            return _slot;
        }

        /// <summary>
        /// 分析得到的USB当前设备所在的动态库
        /// </summary>
        /// <returns></returns>

        public static Pkcs11Slot GetPkcs11Slot()
        {
            // The detected ware is cached on UtcEUkey.Ware, so later calls reuse it. LibraryName
            // is preferred over DllName.
            if (Entities.UtcEUkey.Ware == null)
            {
                Entities.UtcEUkey.Ware = GetUsbEWare();
            }
            return Entities.UtcEUkey.Ware != null
                ? GetPkcs11Slot(Entities.UtcEUkey.Ware.LibraryName ?? Entities.UtcEUkey.Ware.DllName)
                : null;
        }
        /// <summary>
        /// 获取指定的ukey
        /// </summary>
        /// <returns></returns>
        public static Pkcs11Slot GetPkcs11SlotVary()
        {
            // Unlike the overload above, the detected ware is not stored in UtcEUkey.Ware.
            Entities.UtcEWare ware = GetUsbEWare();
            if (ware == null)
            {
                return null;
            }
            return GetPkcs11Slot(ware.LibraryName ?? ware.DllName);
        }
        /// <summary>
        /// 获取与配置匹配的USB设备
        /// </summary>
        /// <returns></returns>
        public static List<USPnDevice> GetUsbDevices()
        {
            // vids and pids are plain strings from the EKeyDriver section. Matching uses substring
            // Contains, so a vids value of "1A2B,3C4D" accepts a device with VID "3C4D".
            string vids = UTCFn.ReadUtcekaciIniValue("EKeyDriver", "vids");
            string pids = UTCFn.ReadUtcekaciIniValue("EKeyDriver", "pids");
            if (string.IsNullOrEmpty(vids) || string.IsNullOrEmpty(pids))
            {
                Globals.logger.Error("GetUsbDevices:读取配置文件失败");
                return null;
            }
            // Guid.Empty means no device-class filter is added to the WMI query.
            List<USPnDevice> pnDevices = GetPnDevices(Guid.Empty);
            if (pnDevices != null && pnDevices.Count > 0)
            {
                return pnDevices.FindAll(p => vids.Contains(p.VID) && pids.Contains(p.PID));
            }
            // Returns null, not an empty list, when WMI finds no USB devices; FindAll can still
            // return an empty list.
            return null;
        }

        /// <summary>
        /// 从驱动读取USB设备信息。
        /// </summary>
        /// <param name="upd"></param>
        /// <returns></returns>
        public static Entities.UtcEWare GetUsbEWare(USPnDevice upd = null)
        {
            Entities.UtcEWare ewin;
            // With no device given, the cached Ware is returned while UtcEUkey.OnPlugIn is set.
            // Otherwise the first configured device found is used, and null is returned when there
            // is none.
            if (upd == null)
            {
                if (Entities.UtcEUkey.OnPlugIn && Entities.UtcEUkey.Ware != null)
                {
                    return Entities.UtcEUkey.Ware;
                }
                List<USPnDevice> _upds = GetUsbDevices();
                if (_upds != null && _upds.Count > 0)
                {
                    upd = _upds[0];
                }
                else
                {
                    return null;
                }
            }
            // Each call builds a new record. Looking up the CSP name also overwrites
            // UtcEUkey.KeyCsp as a side effect.
            ewin = new Entities.UtcEWare
            {
                VID = upd.VID,
                PID = upd.PID,
                DllName = GetKeyDllType(upd.VID, upd.PID),
                CspName = GetKeyCspName(upd.VID, upd.PID),
                LibraryName = upd.DriverDLL,
                InitTime = UTConvert.ToUnixTime(DateTime.Now)
            };
            // Falls back to the INI DLL name when WMI gave no driver DLL for the device.
            if (string.IsNullOrEmpty(ewin.LibraryName)) { ewin.LibraryName = ewin.DllName; }
            return ewin;
        }
        internal static string GetKeyCspName()
        {
            // Returns an empty string when no configured device is attached.
            Entities.UtcEWare ewin = GetUsbEWare();
            return ewin != null ? ewin.CspName : string.Empty;
        }

        public string GetKeyDllLibrary(bool withCsp = false)
        {
            Entities.UtcEWare ewin = GetUsbEWare();
            // With withCsp the two names are joined by a bar, e.g. "a.dll|ProviderName"; otherwise
            // only the DLL name is returned. The result is an empty string without a device.
            return ewin != null ? (withCsp ? string.Format("{0}|{1}", ewin.DllName, ewin.CspName) : ewin.DllName) : string.Empty;
        }

        #region auth

        private static UtcResult ChkAuth(string ukeyId, string pin, UtcEAuth auth, UtcECert cert)
        {
            UtcResult rlt = new UtcResult();
            // A missing certificate, or one with a zero expiry time, returns code 0x32000000
            // without touching the authorization.
            if (cert == null || cert.ExpireUnixTime == 0)
            {
                rlt.Code = "0x32000000";
                rlt.Message = "没有获取到证书";
                return rlt;
            }
            if (auth != null)
            {
                // Writes the certificate's start and expiry into the key only when the
                // authorization is active and ends more than one day before the certificate. For
                // example, an authorization ending three days earlier is rewritten, but one ending
                // half a day earlier is not.
                if (auth.IsAuth && auth.ExpireUnixTime < cert.ExpireUnixTime && (cert.ExpireUnixTime - auth.ExpireUnixTime > 1 * UTConvert.DayBySecond))
                {
                    rlt = UTCAuth.WriteKeyAuth(pin, null, cert.StartUnixTime.ToString(), cert.ExpireUnixTime.ToString());
                    rlt.Code.ValidRetCode();
                }
            }
            return rlt;
        }
        #endregion    
        #region pkcs
        private static UtcResult ChkAuth(string ukeyId, string pin, Pkcs11Slot _slot, UtcEAuth auth, UtcECert cert)
        {
            UtcResult rlt = new UtcResult();
            try
            {
                // Prefers the slot already selected on Service. Otherwise it opens one with the
                // PIN, and if that throws, the caller's slot is kept.
                if (Service._selectedSlot != null)
                {
                    _slot = Service._selectedSlot;
                }
                else
                {
                    _slot = new UTCServices().GetSelectedSlot(pin);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取slot：" + ex);
            }
            if (auth != null)
            {
                if (cert != null)
                {
                    // Copies the certificate dates into the authorization when the certificate
                    // outlives it by more than seven days, or when the authorization starts after
                    // the certificate. For example, an authorization ending ten days before the
                    // certificate is extended to the certificate's expiry.
                    if ((cert.ExpireUnixTime - auth.ExpireUnixTime > (7 * UTConvert.DayBySecond)) || auth.StartUnixTime > cert.StartUnixTime)
                    {
                        auth.ExpireUnixTime = cert.ExpireUnixTime;
                        auth.StartUnixTime = cert.StartUnixTime;
                        auth.isNeedRewrite = true;
                    }
                }
                // A rewrite can also be requested by isNeedRewrite having been set before this
                // call. Without any rewrite, an empty UtcResult is returned.
                if (auth.isNeedRewrite)
                {
                    rlt = UTCAuth.WriteKeyAuth(_slot, auth);
                    if (rlt.Code.ValidRetCode())
                    {
                        logger.Error(string.Format("同步签章使用权限(WithCert){0},{1}", auth.AuthName, auth.ExpireUnixTime));
                    }
                }
            }
            return rlt;
        }
        #endregion


        #region WindowsFun

        /// <summary>
        /// 手动获取计算机接入的USB设备信息，不依赖驱动接口
        /// </summary>
        /// <param name="classGuid"></param>
        /// <returns></returns>
        private static List<USPnDevice> GetPnDevices(Guid classGuid)
        {
            List<USPnDevice> pnps = new List<USPnDevice>();
            // Reads every WMI PnP entity whose device ID starts with USB; no driver interface is
            // involved.
            string query = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB%' ";

            if (classGuid != Guid.Empty)
            {
                // The "B" format wraps the GUID in braces, matching the form WMI stores for
                // ClassGuid.
                query = query + " AND ClassGuid='" + classGuid.ToString("B") + "'";
            }

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection moc = searcher.Get();

            if (moc != null)
            {
                foreach (ManagementBaseObject mo in moc)
                {
                    try
                    {
                        string PNPDeviceID = mo["PNPDeviceID"] as string;
                        // Pulls the VID and PID pair from the device ID. For example,
                        // "USB\VID_1A2B&PID_3C4D\..." yields "VID_1A2B&PID_3C4D", and devices
                        // without such a pair are skipped.
                        Match m = Regex.Match(PNPDeviceID, @"VID_[0-9|A-F]{4,}&PID_[0-9|A-F]{4,}");
                        if (m.Success)
                        {
                            // Splitting on "&" gives the VID and PID parts. Substring(4) strips
                            // the "VID_" and "PID_" prefixes, leaving "1A2B" and "3C4D".
                            string[] _vidpid = m.Value.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                            USPnDevice p = new USPnDevice();

                            p.PNPDeviceID = PNPDeviceID;
                            p.Name = mo["Name"] as string;
                            p.Description = mo["Description"] as string;
                            p.Service = mo["Service"] as string;
                            p.Status = mo["Status"] as string;
                            p.VID = _vidpid[0].Substring(4);
                            p.PID = _vidpid[1].Substring(4);
                            // ClassGuid is set only when WMI reports one for the device.
                            if (mo.GetPropertyValue("ClassGuid") != null)
                            {
                                p.ClassGuid = new Guid(mo["ClassGuid"] as string);
                            }
                            pnps.Add(p);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A device that fails to parse is logged and skipped, so the other devices
                        // are still returned.
                        Globals.logger.Error("获取USB设备异常：" + ex.Message);
                    }
                }
            }

            return pnps;
        }

        private static string GetKeyCspName(string vid, string pid)
        {
            // Reads key "CSP_" plus PID from section "VID_" plus VID, and also stores the result
            // in UtcEUkey.KeyCsp.
            var keyCsp = UTCFn.ReadUtcekaciIniValue("VID_" + vid, "CSP_" + pid);
            Entities.UtcEUkey.KeyCsp = keyCsp;
            return keyCsp;
        }

        private static string GetKeyDllType(string vid, string pid)
        {
            try
            {
                // The DLL entry may list several names separated by "|", and only the first is
                // used, e.g. "a.dll|b.dll" gives "a.dll". Read errors yield an empty string.
                string __dllInfo = UTCFn.ReadUtcekaciIniValue("VID_" + vid, "DLL_" + pid);
                if (!string.IsNullOrEmpty(__dllInfo) && __dllInfo.Contains("|"))
                {
                    string[] __dllInfos = __dllInfo.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    if (__dllInfos != null && __dllInfos.Length > 0)
                        __dllInfo = __dllInfos[0];
                }
                return __dllInfo;
            }
            catch (Exception ex)
            {
                Entities.Globals.logger.Error("UTCFn_GetEKeyDllType Fail" + ex);
                return string.Empty;
            }
        }
        #endregion
    }

}
