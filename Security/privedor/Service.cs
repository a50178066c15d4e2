/*
 * Manages a PKCS#11 hardware key and a reflectively loaded interop component, and declares Win32
 * HID, SetupAPI, file and notification functions for device access. The static constructor finds
 * an install folder in the current-user registry, falling back to the application base directory,
 * then loads Interop.CryptoKitLib.dll from that folder and creates an instance of a named type
 * from it. The instance methods load a PKCS#11 library chosen by UTCServices and pick the first
 * slot whose token info can be read. Some then log in with the user PIN and read token info,
 * certificates or data objects. The library and slot live in static fields shared by every method
 * and by LogOutFromSlot and DisposeLibrary, so a method that logs in without logging out leaves a
 * session that the next caller inherits. Seal and certificate checks parse the JSON returned by
 * GetSealParmWithOutLogOut and compare certificate expiry and subject names.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using TorbeRio;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace privedor
{
    /// <summary>
    /// 首先从注册表中查找当前安装路径，出错时调用应用程序域的默认目录获取当前程序集的路径
    /// </summary>
    internal partial class Service
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so the logger is ready
        /// when the constructor logs its fallbacks.
        /// </summary>
        internal static NLogger logger = NLogger.GetInstance();

        #region //为了实现设备插入监听的win函数的定义
        private static string ft_vid = "";

        private static string lm_vid = "";

        private static string cc_vid = "";
        /// <summary>
        /// Fills in the HID interface class GUID, which is the GUID the SetupAPI enumeration calls
        /// below take to list HID device interfaces.
        /// </summary>
        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(ref Guid HidGuid);

        /// <summary>
        /// Returns a device information set that must be released with SetupDiDestroyDeviceInfoList
        /// once enumeration ends.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, uint Enumerator, IntPtr HwndParent, DIGCF Flags);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Enumeration walks memberIndex upward from zero and stops when the call returns false,
        /// which also happens when there are no more interfaces.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        /// <summary>
        /// A first call with a zero buffer size fails but sets requiredSize, which is how the
        /// detail buffer is sized before a second call that fetches the device path.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, Int32 deviceInterfaceDetailDataSize, ref Int32 requiredSize, SP_DEVINFO_DATA deviceInfoData);

        [DllImport("hid.dll")]
        private static extern bool HidD_GetAttributes(IntPtr hidDeviceObject, out HIDD_ATTRIBUTES attributes);

        /// <summary>
        /// bufferLength is in bytes, and the serial number is written into the unmanaged buffer as
        /// a wide-character string.
        /// </summary>
        [DllImport("hid.dll")]
        private static extern bool HidD_GetSerialNumberString(IntPtr hidDeviceObject, IntPtr buffer, int bufferLength);

        /// <summary>
        /// Preparsed data is allocated by the HID library and must be handed back to
        /// HidD_FreePreparsedData after HidP_GetCaps has read it.
        /// </summary>
        [DllImport("hid.dll")]
        private static extern bool HidD_GetPreparsedData(IntPtr hidDeviceObject, out IntPtr PreparsedData);

        [DllImport("hid.dll")]
        private static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        /// <summary>
        /// Returns a status code rather than a bool, so success has to be checked against the HID
        /// success status.
        /// </summary>
        [DllImport("hid.dll")]
        private static extern uint HidP_GetCaps(IntPtr PreparsedData, out HIDP_CAPS Capabilities);

        /// <summary>
        /// The returned handle must be released with CloseHandle; on failure it is
        /// INVALID_HANDLE_VALUE (-1), not zero.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, uint securityAttributes, uint creationDisposition, uint flagsAndAttributes, uint templateFile);
        //返回值:一个内核句柄，用于在以后的API函数中存取此设备。

        [DllImport("kernel32.dll")]
        private static extern int CloseHandle(IntPtr hObject);
        //关闭内核句柄  【不会影响USB设备正在执行的command】

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(IntPtr file, byte[] buffer, uint numberOfBytesToRead, out uint numberOfBytesRead, IntPtr lpOverlapped);
        //返回值：如果这个函数工作成功则返回TRUE，
        //        其中lpNumberOfBytesRead返回实际从文件中读出的字节数
        //        如果工作失败则返回FALSE，此时可以调用GetLastError获取失败的原因。

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(IntPtr file, byte[] buffer, uint numberOfBytesToWrite, out uint numberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// The filter points to an unmanaged device broadcast structure, and the returned handle
        /// must later be passed to UnregisterDeviceNotification.
        /// </summary>
        [DllImport("User32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// A call with pvData set to zero reports the needed size in pcbData, so a property is
        /// normally read by calling twice.
        /// </summary>
        [DllImport("CRYPT32.DLL", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CertGetCertificateContextProperty
        (
            IntPtr pCertContext,
            Int32 dwPropId,
            [In, Out]
        IntPtr pvData,
        ref Int32 pcbData
        );
        #endregion 为了实现设备插入监听的win函数的定义

        #region 全局变量定义

        /// <summary>
        /// Replaced by each method that loads a library and released by DisposeLibrary; being
        /// static, it is shared by all Service instances.
        /// </summary>
        public static Pkcs11Library _selectedLibrary = null;
        /// <summary>
        /// Login uses the normal user type; the security-officer type is kept beside it.
        /// </summary>
        public static CKU _userType = CKU.CKU_USER;
        public static CKU _soType = CKU.CKU_SO;

        /// <summary>
        /// LoginKeyByp11 clears this before its slot scan, while the other scans only overwrite it
        /// when a slot is found, so a slot from an earlier call can remain there.
        /// </summary>
        public static Pkcs11Slot _selectedSlot { get; set; }

        //最多支持的USB数量
        private const int MAX_USB_DEVICES = 640;

        //获取国密dll路径
        private static string interopSetCertPath = null;

        //CryptoKit的类名
        private static string className = "CryptoKitLib.CryptoAgentClass";
        //程序集
        private static Assembly ass = null;
        //类型
        internal static Type getType = null;
        //实例
        internal static object InstanceOB = null;

        /// <summary>
        /// Install-derived folder with a trailing backslash; the interop DLL path is built from it.
        /// </summary>
        internal static string logFile = string.Empty;

        /// <summary>
        /// The key is opened writable and is held in this field after the constructor ends.
        /// </summary>
        internal static RegistryKey vRegistryKey = null;
        internal static string compname = "样例软件集团";
        /// <summary>
        /// Runs once, before the first use of Service, and resolves the folder first because the
        /// assembly path depends on it. If the registry key is absent, no exception occurs and
        /// logFile stays empty, so the DLL path becomes the relative "Interop.CryptoKitLib.dll".
        /// The base-directory fallback is used only when the registry read throws.
        /// </summary>
        static Service()
        {
            try
            {
                // The client type value "TES20" selects one registry key; any other value selects
                // the other key.
                if ("TES20".Equals(UtcECfg.ClientType))
                {
                    vRegistryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Quavotix\ESealDaemon", true);
                }
                else
                {
                    vRegistryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Braderex\ESealDaemon", true);
                }
                if (vRegistryKey != null)
                {
                    //直接从注册表获取安装路径
                    string path = (string)vRegistryKey.GetValue("InstallPath", "");
                    // A missing InstallPath yields the default "", so logFile becomes
                    // "\CryptoKit.CertEnrollment.Pro\", rooted at the current drive. A value that
                    // is not a string makes the cast throw, and the catch below takes over.
                    UtcECfg.InstallPath = path;
                    //客户端文件存储目录
                    logFile = path + @"\CryptoKit.CertEnrollment.Pro\";
                }
            }
            catch (Exception e)
            {
                try
                {
                    logger.Error(e);
                    // The folder name is appended without a leading separator, as the base
                    // directory is expected to end with one.
                    logFile = AppDomain.CurrentDomain.BaseDirectory + @"CryptoKit.CertEnrollment.Pro\";
                }
                catch (Exception e1)
                {
                    logger.Error(e1);
                    // Last resort: a folder relative to the process working directory.
                    logFile = @"CryptoKit.CertEnrollment.Pro\";
                }
            }

            //加载程序集
            try
            {
                // For example, logFile "C:\App\CryptoKit.CertEnrollment.Pro\" gives
                // "C:\App\CryptoKit.CertEnrollment.Pro\Interop.CryptoKitLib.dll".
                interopSetCertPath = logFile + "Interop.CryptoKitLib.dll";
                ass = GetAss(interopSetCertPath);
                // UTCFn resolves the type from the same path and instantiates it; if any step
                // throws, the remaining fields stay null, and users of getType and InstanceOB must
                // cope with that.
                getType = UTCFn.GetTypeComm(interopSetCertPath, className);
                InstanceOB = UTCFn.GetInstanceComm(getType);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        #endregion

        

        private static object xLock = new object();
        private static object xLockkey = new object();
        /// <summary>  
        /// 从应用程序人指定的目录装载程序集  
        ///   
        /// </summary>  
        /// <param name="inerPath"></param>  
        /// <returns></returns>  
        private static Assembly GetAss(string inerPath)
        {
            // Loads from an in-memory byte copy of interopSetCertPath, the same path the
            // constructor passes in, so the file is not held open after loading.
            return Assembly.Load(File.ReadAllBytes(interopSetCertPath));
        }
        /// <summary>
        /// 获取印章的通用名，并校验证书是否为空，是否过期，校验图片是否和印章相同
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="sealID"></param>
        /// <returns>正常0，没有找到印章图片1，印章图片已经过期-1</returns>
        public string ChkPicName(string pin, string sealID)
        {
            // GetSealNameById logs in, reads the seal list, then logs out and disposes the
            // library, so no session is left when the name comes back. It returns "" when no entry
            // matches sealID.
            string sealName = GetSealNameById(pin, sealID);

            // A name equal to "Notings" is treated as no seal data.
            if (!sealName.Equals("Notings"))
            {
                logger.Info("取到了印章名称");
                // An empty name, from an unmatched id or a non-zero Code in the seal JSON, ends
                // here with an exception.
                if (!sealName.Equals("") && sealName != null)
                {
                    logger.Info("图片名称不是none");
                    // The result is the overload's string code: "0" means the name matches, "1"
                    // means it does not, and "-1" means the certificate has expired.
                    return ChkPicName(sealName);

                }
                else
                {
                    throw new Exception("印章没有名称");
                }
            }
            else
            {
                throw new Exception("无印章数据");
            }
        }
        /// <summary>
        /// Expiry is checked before the name comparison, so an expired certificate returns "-1"
        /// even when the names match.
        /// </summary>
        private string ChkPicName(string picName)
        {
            X509Certificate2 cert = GetSignerCertByDN(picName, false);
            string picDn = string.Empty;
            DateTime notafter;
            DateTime dtnow;
            if (cert != null)
            {
                try
                {
                    // Subject names that cannot be read are logged and reported as a DN error
                    // instead of propagating the original exception.
                    picDn = cert.SubjectName.Name;
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString());
                    throw new Exception("获取证书DN异常");
                }

            }
            else
            {
                string error = "找不到证书对应的印章图片:" + picName;
                logger.Error(error);
                throw new Exception(error);
            }
            notafter = cert.NotAfter;
            dtnow = DateTime.Now;//获取当前时间
            // NotAfter earlier than now gives a negative comparison, meaning expired; equal times
            // still count as valid.
            if (DateTime.Compare(notafter, dtnow) < 0)
            {
                return "-1";
            }
            // This is a substring test of picName against the subject DN. For example, picName
            // "CN=Seal1, O=Org" contains the subject "CN=Seal1", which gives "0".
            if (picName.Contains(picDn))
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }

        /// <summary>
        /// 登录找到的第一个p11槽，不管插入的是什么设备
        /// </summary>
        /// <param name="keyPin"></param>
        public void LoginKeyByp11(string keyPin)
        {
            TorbeRio.Return ret = new TorbeRio.Return();
            UTCServices ut = new UTCServices();
            CKR selectret = CKR.CKR_CANCEL;
            List<SealValue> slist = new List<SealValue>();
            List<object> keyInfo = new List<object>();
            // The PIN is validated before any library is loaded, so an empty or null PIN fails
            // without touching the device.
            if (keyPin == null || keyPin.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                throw new Exception(ret.Code + "UTCError" + ret.Message);
            }
            //1.查询厂商及加载dll
            try
            {
                //3> 加载动态库
                List<string> keyTypes = ut.getKeyTypeAndLoadDll();
                // The library is chosen from the key types that getKeyTypeAndLoadDll reports, and
                // it replaces any previous library in the static field.
                _selectedLibrary = ut.LoadDllLibrary(keyTypes);
                if (_selectedLibrary == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000009));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                //4> 获取支持的槽
                if (_selectedLibrary.Slots.Count <= 0)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000006));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                try
                {
                    _selectedSlot = null;
                    List<Pkcs11Slot> sl = _selectedLibrary.Slots;
                    // Takes the first slot whose token info is non-null; a slot that throws is
                    // logged and skipped, so one faulty slot does not stop the scan.
                    for (int i = 0; i < sl.Count; i++)
                    {
                        Pkcs11TokenInfo sinfo = null;
                        try
                        {
                            sinfo = sl[i].ReadTokenInfo();
                        }
                        catch (Exception e)
                        {
                            logger.Error("查找钥匙信息出现错误：" + e?.ToString());
                        }
                        if (sinfo == null) logger.Info("无可用的slot"); else { _selectedSlot = sl[i]; logger.Info("找到可用的slot"); break; }
                    }
                }
                catch (Exception e)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                    logger.Error(e.ToString());
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                if (_selectedSlot == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000033));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                ///同一把钥匙，不同厂商的封装卡会抢占钥匙
                //8> 登录已打开的会话 
                try
                {
                    // Login reports PIN problems as CKR values rather than exceptions, so those
                    // values are examined below; a thrown exception is wrapped with the general
                    // code.
                    selectret = _selectedSlot.Login(_userType, keyPin);
                }
                catch (Exception e)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                    logger.Error(e.ToString());
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }

                // The key types are passed with the incorrect-PIN code so that the error text can
                // refer to the device kind.
                if (selectret == CKR.CKR_PIN_INCORRECT)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000008), keyTypes);
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                else if (selectret == CKR.CKR_PIN_LOCKED)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000022));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                else
                {
                    // A token that is already logged in is accepted as success, as is a fresh
                    // login; any other code fails with the login-failure code.
                    switch (selectret)
                    {
                        case CKR.CKR_OK:
                        case CKR.CKR_USER_ALREADY_LOGGED_IN:
                            {
                                break;
                            }
                        default:
                            {
                                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000031));
                                logger.Error(ut.index(selectret) + ",电子钥匙登录失败");
                                throw new Exception(ret.Code + "UTCError" + ret.Message);
                            }
                    }
                }
                // The PIN and slot are stored in UtcEUkey only after a fresh login;
                // CKR_USER_ALREADY_LOGGED_IN leaves the values from the earlier login in place.
                if (selectret == CKR.CKR_OK)
                {
                    UtcEUkey.KeyPin = keyPin;
                    UtcEUkey.p11slot = _selectedSlot;
                }
            }
            catch (Exception e)
            {
                // Every failure, including the coded ones above, ends here. The
                // code-plus-"UTCError"-plus-text message passes through unchanged, while the stack
                // trace goes only to the log.
                ret.Code = "0x0300000";
                ret.Message = e.ToString();
                ret.Result = null;
                logger.Error(JsonConvert.SerializeObject(ret));
                throw new Exception(e.Message);
            }

        }
        /// <summary>
        /// 检查证书是否过期
        /// </summary>
        /// <returns>未过期0，已过期-1</returns>
        private string ChkCertTime(string Dn)
        {
            // Uses the same certificate lookup as ChkPicName but checks only expiry, returning
            // "-1" for expired and "0" otherwise.
            X509Certificate2 cert = GetSignerCertByDN(Dn, false);
            DateTime notafter;
            DateTime dtnow;
            if (cert != null)
            {
                try
                {
                    notafter = cert.NotAfter;
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString());
                    throw new Exception("不能取到对应的证书有效期");
                }

            }
            else
            {
                throw new Exception("证书为空");
            }
            dtnow = DateTime.Now;//获取当前时间
            if (DateTime.Compare(notafter, dtnow) < 0)
            {
                return "-1";
            }
            else
            {
                return "0";
            }

        }


        /// <summary>
        /// 通过pkcs11的id获取印章名称
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="sealID"></param>
        /// <returns></returns>
        private string GetSealNameById(string pin, string sealID)
        {
            new List<SealValue>();
            TorbeRio.Return ret = new TorbeRio.Return();
            string sealIdJsonName = "sealID";
            string sealNameJsonName = "sealName";
            string sealName = string.Empty;
            try
            {
                // The response is JSON with Code and Result, and Result holds the seal list as
                // JSON text, which is why it is deserialized a second time below.
                string sealvalukeyretJson = GetSealParmWithOutLogOut(pin);
                JObject s = (JObject)JsonConvert.DeserializeObject(sealvalukeyretJson);
                // A missing Code property throws here; that exception is rethrown after the
                // finally block has logged out.
                if (s["Code"].ToString().Equals("0"))
                {
                    JArray sealvaluelistarray = (JArray)JsonConvert.DeserializeObject(s["Result"].ToString());
                    foreach (var item in sealvaluelistarray.Children())
                    {
                        // Only an exact id match is taken, and the loop does not break, so with
                        // duplicate ids the later item's name is returned.
                        if (item.SelectToken(sealIdJsonName).ToString().Equals(sealID))
                        {
                            sealName = item.SelectToken(sealNameJsonName).ToString();
                        }
                    }
                }
                else
                {
                    logger.Error(sealvalukeyretJson);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on success and on failure. The logout comes before the library is disposed,
                // and afterwards _selectedLibrary can no longer be used by the caller.
                LogOutFromSlot();
                DisposeLibrary();
            }
            return sealName;
        }

        /// <summary>
        /// 判断设备数量
        /// </summary>
        /// <returns></returns>
        private string ChkKeyNums()
        {
            UTCServices ut = new UTCServices();
            List<string> keyTypes = ut.getKeyTypeAndLoadDll();
            int slotid;
            // GetSlotId returns a comma-separated string, and here the part at index 1 is parsed;
            // a string with one part or a non-numeric part throws. The method returns "" whenever
            // no exception occurs.
            slotid = Convert.ToInt32(GetSlotId(keyTypes).Split(',')[1]);
            return "";
        }

        /// <summary>
        /// 获取剩余次数
        /// </summary>
        /// <returns></returns>
        public unsafe int ReadPinCount()
        {
            UTCServices ut = new UTCServices();
            CKR rc = CKR.CKR_OK;
            TorbeRio.GetPinCount.AUX_FUNC_LIST* pAuxFuncList = null;
            //逻辑不变——获取设备的认证，获取剩余次数函数
            rc = (CKR)TorbeRio.GetPinCount.E_GetAuxFunctionList(ref pAuxFuncList); //第3步，调用GetAuxFunctionList获取认证设备的库函数定义地址
            // Only when the auxiliary function list is obtained is the PIN counter read; otherwise
            // that failure code is returned as is.
            if (rc == CKR.CKR_OK)
            {
                TorbeRio.GetPinCount.GETPININFO GetPinInfo = (TorbeRio.GetPinCount.GETPININFO)(Marshal.GetDelegateForFunctionPointer(pAuxFuncList->pFunc7,
                        typeof(TorbeRio.GetPinCount.GETPININFO)));   //第4步，通过上一步casting出来的函数地址，将其转化为临时变量delegate
                TorbeRio.GetPinCount.AUX_PIN_INFO pininfo = new TorbeRio.GetPinCount.AUX_PIN_INFO();
                uint ulCount = 0;
                List<string> keyTypes = ut.getKeyTypeAndLoadDll();
                // This method parses the part at index 0 of the GetSlotId string; for example,
                // "3,1" gives slot 3.
                int slotid = Convert.ToInt32(GetSlotId(keyTypes).Split(',')[0]);
                // The return code from this call is overwritten by the next line, so only
                // GetPinInfo decides the result.
                rc = (CKR)TorbeRio.GetPinCount.C_GetSlotList(1, 0, ref ulCount); //获得授权应用的Slot列表
                rc = (CKR)GetPinInfo((uint)slotid, ref pininfo);
                if (rc == CKR.CKR_OK)
                {
                    // On success the current user-PIN counter is returned; on failure the CKR
                    // value itself is returned as an int in place of a count.
                    return (int)pininfo.bUserPinCurCounter;
                }
                return (int)rc;
            }

            return (int)rc;
        }
        /// <summary>
        /// 判断设备下是否有令牌信息和证书
        /// </summary>
        /// <returns></returns>
        public List<object> GetKeyInfo()
        {
            TorbeRio.Return ret = new TorbeRio.Return();
            // No login happens in this method; selectret is only passed to ut.index in the error
            // log.
            CKR selectret = (CKR)1000;
            List<SealValue> slist = new List<SealValue>();
            List<object> keyinfo = new List<object>();
            UTCServices ut = new UTCServices();
            try
            {

                //3> 加载动态库
                List<string> keyTypes = ut.getKeyTypeAndLoadDll();
                _selectedLibrary = ut.LoadDllLibrary(keyTypes);
                if (_selectedLibrary == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000009));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                //4> 获取支持的槽
                if (_selectedLibrary.Slots.Count <= 0)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000006));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                // Stays -2 and is only written to the log.
                int slotnumber = -2;
                try
                {
                    List<Pkcs11Slot> sl = _selectedLibrary.Slots;
                    for (int i = 0; i < sl.Count; i++)
                    {
                        Pkcs11TokenInfo sinfo = null;
                        try
                        {
                            sinfo = sl[i].ReadTokenInfo();
                        }
                        catch (Exception e)
                        {
                            logger.Error("查找钥匙信息出现错误：" + e?.ToString());
                        }
                        //如果某个槽内有钥匙则进行使用
                        if (sinfo == null) logger.Info("无可用的slot"); else { _selectedSlot = sl[i]; logger.Info("找到可用的slot"); break; }
                    }
                }
                catch (Exception e)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                    logger.Error(e.ToString());
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                // Reached when no slot was found in this scan and no earlier call left a slot in
                // the static field.
                if (_selectedSlot == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(Pridevio.Entities.UtcErrs.ErrCode.E03300002));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                Pkcs11TokenInfo tokenInfo = null;
                List<Pkcs11CertificateInfo> cert = null;
                try
                {
                    //8>读取令牌信息包含令牌的序列号及名称

                    tokenInfo = _selectedSlot.ReadTokenInfo();
                    if (tokenInfo != null)
                    {
                        keyinfo.Add(tokenInfo);
                    }
                    else
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000035));
                        logger.Error(JsonConvert.SerializeObject(ret));
                        throw new Exception(ret.Code + "UTCError" + ret.Message);
                    }

                    //9> 读取所有证书对象
                    cert = _selectedSlot.ReadCertificates();
                    if (tokenInfo != null)
                    {
                        keyinfo.Add(cert);
                    }
                    else
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000037));
                        logger.Error(JsonConvert.SerializeObject(ret));
                    }
                    logger.Info("该数据在在第几个曹中发现：" + slotnumber);

                    // A count of 2 means the list holds the token info at index 0 and the
                    // certificate list at index 1.
                    if (keyinfo != null && keyinfo.Count == 2)
                    {
                        logger.Info("信息全部获取");
                        return keyinfo;
                    }
                    else
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000032));
                        logger.Error(JsonConvert.SerializeObject(ret));
                        throw new Exception(ret.Code + "UTCError" + ret.Message);
                    }
                }
                catch (Exception e)
                {
                    // Failures in the reads and in the count check are replaced by the generic
                    // object-read message, so their specific codes appear only in the log.
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000026));
                    logger.Error(ut.index(selectret) + "：读取对象出现异常：" + e.ToString());
                    throw new Exception(ret.Message);
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                throw new Exception(e.Message);
            }
            finally
            {
                //每次都要注销掉
                LogOutFromSlot();
            }
        }
        /// <summary>
        /// 获取token和数据对象的信息——调用结束后会注销
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public List<object> GetKeyInfo(string pin)
        {
            TorbeRio.Return ret = new TorbeRio.Return();
            List<object> keyinfo = new List<object>();
            // The PIN is checked here as well as in GetKeyInfoWithOutLogout, so an empty PIN fails
            // before any logout runs.
            if (pin == null || pin.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                throw new Exception(ret.Code + "UTCError" + ret.Message);
            }
            try
            {
                // The returned list holds the data objects at index 0 and the token info at index
                // 1, the reverse of the order GetKeyInfo() uses.
                keyinfo = GetKeyInfoWithOutLogout(pin);
            }
            catch (Exception e)
            {
                // Each inner failure is replaced with the general error message, and the finally
                // block still logs out.
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                logger.Error(e.ToString());
                throw new Exception(ret.Message);
            }
            finally
            {
                //每次都要注销掉
                LogOutFromSlot();
            }
            return keyinfo;
        }
        /// <summary>
        /// 获取数据对象及ukey的令牌信息
        /// 登录操作，不会进行退出操作
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns> 
        public List<object> GetKeyInfoWithOutLogout(string pin)
        {
            TorbeRio.Return ret = new TorbeRio.Return();
            UTCServices ut = new UTCServices();
            CKR selectret = CKR.CKR_CANCEL;
            List<SealValue> slist = new List<SealValue>();
            List<object> keyinfo = new List<object>();
            // The same PIN guard as in GetKeyInfo(pin) applies, because this method is public and
            // can be called directly.
            if (pin == null || pin.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                throw new Exception(ret.Code + "UTCError" + ret.Message);
            }
            try
            {
                //3> 加载动态库
                List<string> keyTypes = ut.getKeyTypeAndLoadDll();
                _selectedLibrary = ut.LoadDllLibrary(keyTypes);
                if (_selectedLibrary == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000009));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                //4> 获取支持的槽
                if (_selectedLibrary.Slots.Count <= 0)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000006));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                //查找槽内有钥匙的位置
                try
                {
                    // Unlike in LoginKeyByp11, _selectedSlot is not cleared before this scan.
                    List<Pkcs11Slot> sl = _selectedLibrary.Slots;
                    for (int i = 0; i < sl.Count; i++)
                    {
                        Pkcs11TokenInfo sinfo = null;
                        try
                        {
                            sinfo = sl[i].ReadTokenInfo();
                        }
                        catch (Exception e)
                        {
                            logger.Error("查找钥匙信息出现错误：" + e?.ToString());
                        }
                        if (sinfo == null) logger.Info("无可用的slot"); else { _selectedSlot = sl[i]; logger.Info("找到可用的slot"); break; }
                    }
                }
                catch (Exception e)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                    logger.Error(e.ToString());
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                if (_selectedSlot == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000033));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                ///同一把钥匙，不同厂商的封装卡会抢占钥匙
                //8> 登录已打开的会话 
                try
                {
                    selectret = _selectedSlot.Login(_userType, pin);
                }
                catch (Exception e)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), e);
                    logger.Error(e.ToString());
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                
                if (selectret == CKR.CKR_PIN_INCORRECT)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000008), keyTypes);
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                else if (selectret == CKR.CKR_PIN_LOCKED)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000022));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                else if (selectret == CKR.CKR_PIN_LEN_RANGE)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000054));
                    logger.Error(JsonConvert.SerializeObject(ret));
                    throw new Exception(ret.Code + "UTCError" + ret.Message);
                }
                else
                {
                    switch (selectret)
                    {
                        case CKR.CKR_OK:
                        case CKR.CKR_USER_ALREADY_LOGGED_IN:
                            {
                                break;
                            }
                        default:
                            {
                                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000031));
                                logger.Error(ut.index(selectret) + ",电子钥匙登录失败");
                                throw new Exception(ret.Code + "UTCError" + ret.Message);
                            }
                    }
                }
                // As in LoginKeyByp11, only a fresh login updates the stored PIN and slot. The
                // session stays open for later calls until LogOutFromSlot runs.
                if (selectret == CKR.CKR_OK)
                {
                    UtcEUkey.KeyPin = pin;
                    UtcEUkey.p11slot = _selectedSlot;
                }
                Pkcs11TokenInfo tokenInfo = null;
                List<Pkcs11DataObjectInfo> d = null;
                try
                {
                    //测试对象个数
                    d = _selectedSlot.ReadDataObjects();
                    // A null list is only logged; the count check below then turns the missing
                    // entry into an exception.
                    if (d != null)
                    {
                        keyinfo.Add(d);
                    }
                    else
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                        logger.Error(JsonConvert.SerializeObject(ret));
                    }

                    tokenInfo = _selectedSlot.ReadTokenInfo();
                    if (tokenInfo != null)
                    {
                        keyinfo.Add(tokenInfo);
                    }
                    else
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000035));
                        logger.Error(JsonConvert.SerializeObject(ret));
                    }

                    // Both reads must succeed for a list of exactly two entries to be returned.
                    if (keyinfo != null && keyinfo.Count == 2)
                    {
                        logger.Info("信息全部获取");
                        return keyinfo;
                    }
                    else
                    {
                        ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000032));
                        logger.Error(JsonConvert.SerializeObject(ret));
                        throw new Exception(ret.Code + "UTCError" + ret.Message);
                    }
                }
                catch (Exception e)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000026));
                    logger.Error(ut.index(selectret) + "：读取对象出现异常：" + e.ToString());
                    throw new Exception(ret.Message);
                }
            }
            catch (Exception e)
            {
                // Any failure ends here with only the message passed on, and the session opened
                // above is not logged out.
                ret.Code = "0x0300000";
                ret.Message = e.ToString();
                ret.Result = null;
                logger.Error(JsonConvert.SerializeObject(ret));
                throw new Exception(e.Message);
            }
        }
    }
}
