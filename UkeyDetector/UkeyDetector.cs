/*
 * Watches Windows Management Instrumentation for USB controller devices being added or removed,
 * rescans for a connected key device on each event, and raises insert, removal or change events
 * when the number of detected devices differs from the previous scan. A scan produces entries of a
 * driver-available flag plus eight strings: seven device fields, with the driver library at index
 * 3, and a remembered value at index 7. Entries are kept index-aligned with cached token details
 * in returnkeyinfo_tokeninfo. Other members load that PKCS#11 library on demand to log in, decrypt
 * private data objects, read certificates, report validity, change the PIN or read the remaining
 * retry count. The shared _selectedLibrary is loaded when needed and disposed and cleared before
 * each of those methods returns normally. checkstatus must run before getKeydriverinfo, because it
 * fills the directory array that getKeydriverinfo reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using TalreRex;
using PnDevice = ZalneLio.Utils.Entitys.PnDevice;
using PRIDEVIODriver = TalreRex.UTCDriver;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioEWare = Pridevio.Entities.UtcEWare;
using PRIDEVIOService = TalreRex.Utils.UTCService;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows.Forms;
using Pridevio.Entities;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Ecp.Core.Base;
using System.Security;

namespace UkeyDetector
{
    public class UkeyDetector
    {
        /// <summary>
        /// Three directories searched in order for a driver file: the folder SHGetSpecialFolderPath
        /// returns for id 41, the system directory, and the startup directory. checkstatus fills
        /// them, and getKeydriverinfo reads its INI file from the first one.
        /// </summary>
        private string[] patharray = new string[3];
        /// <summary>
        /// checkstatus sets this to the application startup directory.
        /// </summary>
        private string[] patharraycfg = new string[1];

        /// <summary>
        /// Set to 1 after an event changes the device count. The next event resets it and returns
        /// without scanning, so two notifications for one plug lead to one rescan.
        /// </summary>
        private byte eventRunCnt;

        /// <summary>
        /// Win32 INI reader. It copies the value of a key in a section into the buffer and falls
        /// back to the default when the key is absent. readProfile calls it.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Resolves a shell folder id to a path in the supplied buffer. checkstatus calls it with
        /// id 41.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out]StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Install check in the setup library. getKeydriverinfo treats any result above zero as
        /// installed.
        /// </summary>
        [DllImport("NGSetup.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 instMW_IsHaveInstalled(string param);
        /// <summary>
        /// Exports of a fixed native PKCS#11 module, bound directly. PinCnt uses them instead of
        /// the library path it is given, together with the auxiliary function table.
        /// </summary>
        [DllImport("ngp11v211.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 C_Initialize(UInt32 pInitArgs);
        [DllImport("ngp11v211.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 C_GetSlotList(byte tokenPresent, UInt32 pSlotList, ref UInt32 pulCount);
        // 取得一些辅助函数
        [DllImport("ngp11v211.dll", CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern UInt32 E_GetAuxFunctionList(ref AUX_FUNC_LIST* auxfunlist);

        /// <summary>
        /// Two-byte version pair, laid out as the PKCS#11 version structure.
        /// </summary>
        public struct CK_VERSION
        {
            public byte major;
            public byte minor;
        }

        /// <summary>
        /// Auxiliary function table filled by E_GetAuxFunctionList: a version, a count, then twenty
        /// function pointers in a row. Pack 4 fixes the offsets so the pointers line up with the
        /// native table, and PinCnt reads pFunc7 from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct AUX_FUNC_LIST
        {
            public CK_VERSION version;
            public uint ulFuncCount;
            public System.IntPtr pFunc0;
            public System.IntPtr pFunc1;
            public System.IntPtr pFunc2;
            public System.IntPtr pFunc3;
            public System.IntPtr pFunc4;
            public System.IntPtr pFunc5;
            public System.IntPtr pFunc6;
            public System.IntPtr pFunc7;
            public System.IntPtr pFunc8;
            public System.IntPtr pFunc9;
            public System.IntPtr pFunc10;
            public System.IntPtr pFunc11;
            public System.IntPtr pFunc12;
            public System.IntPtr pFunc13;
            public System.IntPtr pFunc14;
            public System.IntPtr pFunc15;
            public System.IntPtr pFunc16;
            public System.IntPtr pFunc17;
            public System.IntPtr pFunc18;
            public System.IntPtr pFunc19;
        }

        /// <summary>
        /// Pack 1 places the four retry bytes directly before the flags, giving eight bytes in
        /// total. PinCnt returns bUserPinCurCounter as the remaining user PIN attempts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public struct AUX_PIN_INFO
        {
            public Byte bSOPinMaxRetries;
            public Byte bSOPinCurCounter;
            public Byte bUserPinMaxRetries;
            public Byte bUserPinCurCounter;
            public uint pinflags;
        }

        /// <summary>
        /// Cdecl signature used to call the native function in pFunc7 with a slot id and a PIN-info
        /// structure to fill.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UInt32 GETPININFO(UInt32 slotID, ref AUX_PIN_INFO PinInfo);

        /// <summary>
        /// Result record that GetCertInfoFromUkeyLib fills for one token: serial number, slot,
        /// login result, PIN, decrypted data objects, licence check result and certificate
        /// summaries.
        /// </summary>
        public class TokenInfo
        {
            public string TokenSerialNumber;
            public Pkcs11Slot CurrentSlot;
            public string Password;
            public int PasswordRetryCnt;
            public CKR LoginCKR;
            public bool Authorized;
            /// <summary>
            /// Dash-separated parts of the decrypted object labelled "10", stored whether or not
            /// the check passed.
            /// </summary>
            public string[] AuthInfo;
            /// <summary>
            /// Each new entry is compared only with the current first entry. If both labels are
            /// numeric, the smaller one goes first; otherwise the new entry goes to the front.
            /// Labels 5, 3, 7 arriving in that order give [5], then [3,5], then [3,5,7].
            /// </summary>
            public List<TokenObjData> ListTokenDataInfo = new List<TokenObjData>();
            public TokenObjData TokenDataInfo = new TokenObjData();
            public List<CertInfo> ListCertInfo = new List<CertInfo>();
            public CertInfo TokenCertInfo = new CertInfo();

            public class TokenObjData
            {
                public string CkaLabel;
                public byte[] Data;
                public string strData;
            }

            /// <summary>
            /// Certificate summary. Expired is false only when the current time lies strictly
            /// between NotBefore and NotAfter.
            /// </summary>
            public class CertInfo
            {
                public string SerialNumber;
                public string AlgName;
                public DateTime NotAfter;
                public DateTime NotBefore;
                public string IssuerName;
                public string SubjectName;
                public bool Expired;
            }
        }

        /// <summary>
        /// Lookbehind and lookahead on backslashes with a greedy middle, so it returns the text
        /// between the first and last backslash. For
        /// "USB\VID_1234&amp;PID_5678\6&amp;ab&amp;0&amp;2" the result is "VID_1234&amp;PID_5678".
        /// </summary>
        private Regex rg = new Regex(@"(?<=\\)([.\S\s]*)(?=\\)", RegexOptions.Singleline | RegexOptions.Multiline);

        // 这个是当前算法返回的数据
        public List<KeyValuePair<bool, string[]>> returnkeyinfo = new List<KeyValuePair<bool, string[]>>();
        /// <summary>
        /// Token details kept alongside returnkeyinfo. The scan methods clear it and add one item
        /// for every entry they return, in the same order. A device that matches an entry from the
        /// last scan gets back the item at that entry's index; other devices get the default pair
        /// (false, null).
        /// </summary>
        public List<KeyValuePair<bool, List<TokenInfo>>> returnkeyinfo_tokeninfo = new List<KeyValuePair<bool, List<TokenInfo>>>();
        /// <summary>
        /// Gate around device scanning. A scanner waits until it is signalled, resets it to claim
        /// it, and sets it again when done.
        /// </summary>
        private ManualResetEvent mutgetKeydriverinfo = new ManualResetEvent(true);

        private ManualResetEvent mut = new ManualResetEvent(true);

        /// <summary>
        /// Serializes USBEventHandler, because the insert and remove watchers deliver events on
        /// their own threads.
        /// </summary>
        private object lockobj = new object();

        /// <summary>
        /// When ifwritelog is true, GetCertInfoFromUkeyLib writes UTF-8 progress lines to fs and
        /// flushes after each one, so fs must be open for writing by then.
        /// </summary>
        public FileStream fs;
        public bool ifwritelog = false;
        /// <summary>
        /// Appended to the token serial number to form the key that decrypts private data objects.
        /// </summary>
        public static string utckey = TorbeRio.UTCKEYTAG.utckey;

        /// <summary>
        /// USBEventHandler invokes these events directly, so each needs a subscriber once
        /// monitoring starts.
        /// </summary>
        public delegate void UkeyHandler();

        // Ukey的插入
        public event UkeyHandler UkeyInsertEvent;

        // Ukey的拔出
        public event UkeyHandler UkeyPlugEvent;

        // Ukey状态的变化
        public event UkeyHandler UkeyChangedEvent;

        /// <summary>
        /// Shared PKCS#11 library handle. It is loaded when it is null or its first slot is null,
        /// and consumers dispose it and set it to null before returning normally, so the next call
        /// loads it again.
        /// </summary>
        public Pkcs11Library _selectedLibrary = null;
        /// <summary>
        /// Sends both creation and deletion events to USBEventHandler, with a one-second WITHIN
        /// interval for WMI polling.
        /// </summary>
        public void startmonitor()
        {
            // 开始监控
            AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 1));
        }

        /// <summary>
        /// Returns the shared list itself rather than a copy, so the caller sees later updates that
        /// comparestatus makes in place. After an exception it returns the list as it stands.
        /// </summary>
        public List<KeyValuePair<bool, string[]>> checkstatus()
        {
            try
            {
                StringBuilder appdatapath = new StringBuilder(256);
                // The buffer holds 256 characters, and the call's result is not checked before the
                // text is used.
                SHGetSpecialFolderPath(IntPtr.Zero, appdatapath, 41, false);
                patharray[0] = appdatapath.ToString();
                patharray[1] = Environment.SystemDirectory;
                patharray[2] = Application.StartupPath;
                patharraycfg[0] = Application.StartupPath;

                // Replaces returnkeyinfo only when the device count has changed.
                comparestatus();
                return returnkeyinfo;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return returnkeyinfo; ;
            }
        }

        /// <summary>
        /// Returns null for an empty path, a missing file or an empty value. Otherwise it returns
        /// the value with every space removed, split into the pieces enclosed in {" and "}.
        /// </summary>
        private static string[] readProfile(string configstr, string keyStr, string path)
        {
            if (path.Length == 0)
            {
                return null;
            }

            StringBuilder temp = new StringBuilder(256);
            string[] ret = null;

            if (File.Exists(path))
            {
                // nSize 255 stays within the 256-character capacity, so longer values come back
                // cut off.
                GetPrivateProfileString(configstr, keyStr, "", temp, 255, path);

                if (temp.Length > 0)
                {
                    // For {"a"}{"b c"} the spaces are removed first, and splitting on both
                    // delimiters with empty pieces dropped gives ["a","bc"].
                    ret = temp.ToString().Replace(" ", "").Split(new string[] { @"{""", @"""}" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            return ret;
        }

        /// <summary>
        /// Matches WMI USB entities against numbered INI entries of seven fields each. Fields 4 and
        /// 6 must occur in the device's VID/PID text, field 3 is a driver file name resolved
        /// against the search directories, and field 2 is a name that gets the slot number
        /// appended. It builds entries in the same eight-string layout as GetKeyDriverInfo2.
        /// </summary>
        private List<KeyValuePair<bool, string[]>> getKeydriverinfo()
        {
            try
            {
                // Claims the gate. It is set again only on the normal return path.
                mutgetKeydriverinfo.WaitOne();
                mutgetKeydriverinfo.Reset();

                // 该部分为解决ukey接入但获取不到证书的问题
                var templist = new List<KeyValuePair<bool, List<TokenInfo>>>();
                // Snapshots the previous token details before clearing them, so they can be
                // reattached by index to devices whose fields match a previous entry.
                foreach (var item in returnkeyinfo_tokeninfo)
                {
                    templist.Add(item);
                }

                returnkeyinfo_tokeninfo.Clear();

                // Driver file names already resolved in this scan. A later device using the same
                // file takes the first search directory as its prefix without another file check.
                List<string> statuscontrol = new List<string>();
                // PNPDeviceIDs already handled, so a repeated entry in the WMI results is skipped.
                List<string> statuscontrol3 = new List<string>();
                // (slot number, driver file) pairs already emitted, so the same driver on the same
                // slot number appears only once.
                List<KeyValuePair<int, string>> statuscontrol2 = new List<KeyValuePair<int, string>>();


                List<KeyValuePair<bool, string[]>> returnkeyinfotemp1 = new List<KeyValuePair<bool, string[]>>();

                // Covers every Plug and Play entity whose device id starts with USB.
                ManagementObjectCollection moc = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where PNPDeviceID like 'USB%'").Get();

                // The "cnt" value gives the number of numbered entries. With no value the scan
                // finds nothing and returns an empty list.
                string[] keytypecnt = readProfile("PRIDEVIOAllEKey", "cnt", patharray[0] + "\\UTCEKACI");
                if (keytypecnt != null)
                {
                    string keytypecnt1 = keytypecnt[0];

                    foreach (ManagementObject mo in moc)
                    {
                        string PNPDeviceID = (string)mo.GetPropertyValue("PNPDeviceID");
                        // The text after the last '&' is treated as the slot number. For "...&0&2"
                        // it is "2". A non-decimal suffix makes Convert.ToInt32 throw, which ends
                        // in the catch and a null result.
                        string lastHexChar = PNPDeviceID.Substring(PNPDeviceID.LastIndexOf('&') + 1);//插槽
                        string VPID = rg.Match(PNPDeviceID).Value;
                        string ClassGuid = "";
                        string Status = "";

                        if (mo.GetPropertyValue("ClassGuid") != null)
                        {
                            ClassGuid = mo.GetPropertyValue("ClassGuid").ToString();
                        }

                        if (mo.GetPropertyValue("Status") != null)
                        {
                            Status = mo.GetPropertyValue("Status").ToString();
                        }

                        // Only devices whose WMI Status is "OK" are considered, each once.
                        if (!statuscontrol3.Contains(PNPDeviceID) && Status == "OK")
                        {
                            statuscontrol3.Add(PNPDeviceID);

                            // Entries are keyed "1" through cnt inclusive.
                            for (int i = 1, j = Convert.ToInt32(keytypecnt1); i <= j; i++)
                            {
                                string[] keytyperc = readProfile("PRIDEVIOAllEKey", i.ToString(), patharray[0] + "\\UTCEKACI");
                                bool isnotdefaultdriver = false;

                                // An entry counts only with exactly seven fields and when both
                                // field 4 and field 6 occur in the device's VID/PID text.
                                if (keytyperc.Length == 7 && VPID.Contains(keytyperc[4]) && VPID.Contains(keytyperc[6]))
                                {
                                    int t = Convert.ToInt32(lastHexChar);

                                    if (!statuscontrol2.Contains(new KeyValuePair<int, string>(t, keytyperc[3])))
                                    {
                                        statuscontrol2.Add(new KeyValuePair<int, string>(t, keytyperc[3]));

                                        // Adds the slot number to the display name so two devices
                                        // of one type stay distinct.
                                        keytyperc[2] = keytyperc[2] + "_插槽" + lastHexChar;

                                        isnotdefaultdriver = false;

                                        // Search order is the special folder, then the system
                                        // directory, then the startup directory. The first
                                        // directory holding the file wins.
                                        foreach (string path in patharray)
                                        {
                                            if (statuscontrol.Contains(keytyperc[3]))
                                            {
                                                keytyperc[3] = path + "\\" + keytyperc[3];
                                                isnotdefaultdriver = true;
                                                break;
                                            }
                                            else
                                            {
                                                // A file is accepted only when it exists and the
                                                // device reports a ClassGuid. The Status check
                                                // cannot fail here, because Status is already "OK".
                                                if (File.Exists(path + "\\" + keytyperc[3]) && ClassGuid != "" && Status != "Error")
                                                {
                                                    statuscontrol.Add(keytyperc[3]);

                                                    keytyperc[3] = path + "\\" + keytyperc[3];

                                                    // For names that contain this vendor marker, the
                                                    // driver counts as available only when the setup
                                                    // library reports an installation. Otherwise the
                                                    // search moves on to the next directory.
                                                    if (keytyperc[2].Contains("飞天"))
                                                    {
                                                        if (instMW_IsHaveInstalled("") > 0)
                                                        {
                                                            isnotdefaultdriver = true;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        isnotdefaultdriver = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // Single slot for the value carried over from a matching
                                        // previous entry. It stays null when nothing matches.
                                        string[] statuscontrol10 = new string[1];
                                        // An earlier entry matches when its seven fields
                                        // concatenate to the same string, its flag is the same and
                                        // its index 7 is not null.
                                        string keytyperc11 = keytyperc[0] + keytyperc[1] + keytyperc[2] + keytyperc[3] + keytyperc[4] + keytyperc[5] + keytyperc[6];

                                        var ktem = new KeyValuePair<bool, List<TokenInfo>>();
                                        foreach (var item in returnkeyinfo)
                                        {
                                            string s = item.Value[0] + item.Value[1] + item.Value[2] + item.Value[3] + item.Value[4] + item.Value[5] + item.Value[6];
                                            if (isnotdefaultdriver == item.Key && s == keytyperc11 && item.Value[7] != null)
                                            {
                                                statuscontrol10[0] = item.Value[7];

                                                // Position of the matched entry, used to fetch the
                                                // token details cached at the same index. If the
                                                // snapshot is shorter, none are attached.
                                                int index = returnkeyinfo.IndexOf(item);
                                                if (templist.Count <= index)
                                                {
                                                    break;
                                                }

                                                ktem = templist[index];

                                                break;
                                            }
                                        }

                                        // Seven fields plus the carried-over value make the
                                        // eight-element entry that ChangePwd and later scans index
                                        // into.
                                        string[] statuscontrol4 = new string[keytyperc.Length + statuscontrol10.Length];
                                        keytyperc.CopyTo(statuscontrol4, 0);
                                        statuscontrol10.CopyTo(statuscontrol4, keytyperc.Length);
                                        returnkeyinfotemp1.Add(new KeyValuePair<bool, string[]>(isnotdefaultdriver, statuscontrol4));
                                        // Added even when nothing matched (default pair), so the
                                        // token list stays aligned with the returned entries.
                                        returnkeyinfo_tokeninfo.Add(ktem);

                                        // Only the first matching INI entry is used for each
                                        // device.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                mutgetKeydriverinfo.Set();
                return returnkeyinfotemp1;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Takes only the first USB device that PRIDEVIODriver reports, checks its driver and
        /// records it in PridevioEUkey.Ware. The finally always releases the gate.
        /// </summary>
        private PnDevice GetKeyDriverInfo()
        {
            try
            {
                // Claims the gate. The finally block sets it again on every exit, including the
                // early null return.
                mutgetKeydriverinfo.WaitOne();
                mutgetKeydriverinfo.Reset();

                PRIDEVIODriver drivermgr = new PRIDEVIODriver();
                /*判断获取Usb的数量*/
                var ojList = drivermgr.GetUsbDevices();
                // No USB device reported means null and no change to PridevioEUkey.Ware.
                if (ojList == null || ojList.Count == 0)
                    return null;

                // Any further devices in the list are ignored.
                PnDevice device = ojList[0];

                /*获取driver的第一个PNpDevice n 加驱动，可能匹配多个*/
                bool isAvailbale = drivermgr.CheckUKeyDriverIsAvailable(device.VID, device.PID, ref device.DriverDLL);
                device.DriverIsAvailbale = isAvailbale;

                /*保存当前连接的Ware信息*/
                PridevioEUkey.Ware = new PridevioEWare { VID = device.VID, PID = device.PID, LibraryName = device.DriverDLL, DriverIsAvailable = isAvailbale, CspName = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue("VID_" + device.VID, "CSP_" + device.PID), InitTime = Pridevio.Utils.UTConvert.ToUnixTime(DateTime.Now) };

                // The returned device carries the driver flag and library name that
                // GetKeyDriverInfo2 copies into its entry.
                return device;

            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return null;
            }
            finally
            {
                mutgetKeydriverinfo.Set();
            }
        }

        /// <summary>
        /// Builds a list of at most one entry, in the same eight-string layout as getKeydriverinfo,
        /// from the device GetKeyDriverInfo reports. It returns an empty list, never null, when no
        /// device is found or an exception occurs. In both cases the cached token details are
        /// cleared as well.
        /// </summary>
        private List<KeyValuePair<bool, string[]>> GetKeyDriverInfo2()
        {
            var returnkeyinfotemp1 = new List<KeyValuePair<bool, string[]>>();

            try
            {
                // 该部分为解决ukey接入但获取不到证书的问题
                var templist = new List<KeyValuePair<bool, List<TokenInfo>>>();
                // Snapshot of the previous token details so they can be reattached by index after
                // the clear below.
                foreach (var item in returnkeyinfo_tokeninfo)
                {
                    templist.Add(item);
                }

                // Refilled below with exactly one item when a device is found, keeping it aligned
                // with the single entry.
                returnkeyinfo_tokeninfo.Clear();

                // The device Obj From The Driver
                var device = GetKeyDriverInfo();
                // Without a device the method returns an empty list, and comparestatus then
                // empties returnkeyinfo if it had entries.
                if (device != null)
                {
                    /*复制常见的参数*/
                    var arr = new string[] { "", "1", "", device.DriverDLL, device.VID, "", "PID_" + device.PID };
                    /*制造商信息需要从UTCEKACI.ini的车配件VID_XXXXX下获取 */
                    device.Vendor = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue("VID_" + device.VID, "Vendor");
                    // The INI "Vendor" value is expected as two '|'-separated parts. "A|B" sets
                    // arr[0]="A" and arr[2]="B". A value with fewer parts leaves both empty.
                    if (!string.IsNullOrEmpty(device.Vendor))
                    {
                        string[] vendors = device.Vendor.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        if (vendors != null && vendors.Length >= 2)
                        {
                            arr[0] = vendors[0];
                            arr[2] = vendors[1];
                        }
                    }

                    /*保存历史值*/
                    string[] temp10 = new string[1];

                    // Key compared with the first seven strings of each previous entry to find the
                    // device again across scans.
                    string keytyperc11 = arr[0] + arr[1] + arr[2] + arr[3] + arr[4] + arr[5] + arr[6];

                    // The driver-available flag serves as the entry's bool and must equal the
                    // previous entry's flag for a match.
                    var isAvailable = device.DriverIsAvailbale;
                    var ktem = new KeyValuePair<bool, List<TokenInfo>>();
                    foreach (var item in returnkeyinfo)
                    {
                        string s = item.Value[0] + item.Value[1] + item.Value[2] + item.Value[3] + item.Value[4] + item.Value[5] + item.Value[6];
                        if (isAvailable == item.Key && s == keytyperc11 && item.Value[7] != null)
                        {
                            temp10[0] = item.Value[7];

                            // The matching previous entry's index selects its cached token
                            // details. A snapshot too short to reach that index leaves ktem as the
                            // default.
                            int index = returnkeyinfo.IndexOf(item);
                            if (templist.Count <= index)
                            {
                                break;
                            }

                            ktem = templist[index];

                            break;
                        }
                    }

                    // Seven fields plus the carried-over value, for example a PIN that ChangePwd
                    // stored at index 7.
                    string[] statuscontrol4 = new string[arr.Length + temp10.Length];
                    arr.CopyTo(statuscontrol4, 0);
                    temp10.CopyTo(statuscontrol4, arr.Length);
                    returnkeyinfotemp1.Add(new KeyValuePair<bool, string[]>(isAvailable, statuscontrol4));
                    // Added even as the default pair, so index 0 of both lists refers to this
                    // device.
                    returnkeyinfo_tokeninfo.Add(ktem);

                    mutgetKeydriverinfo.Set();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("GetKeyDriverInfo2:" + ex);
            }
            return returnkeyinfotemp1;
        }

        /// <summary>
        /// Returns the remaining user PIN attempts from the native module's auxiliary function. It
        /// returns -1 when slot information or the native calls fail and -2 on any exception. The
        /// library at dll is used only to choose a slot id; the count itself comes from the fixed
        /// native module.
        /// </summary>
        public unsafe int PinCnt(string dll)
        {
            try
            {
                Net.Pkcs11Interop.LowLevelAPI41.Pkcs11Library p11LL = new Net.Pkcs11Interop.LowLevelAPI41.Pkcs11Library(dll, false);

                Net.Pkcs11Interop.HighLevelAPI.IPkcs11Library pkcs11 = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().Pkcs11LibraryFactory.LoadPkcs11Library(new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories(), dll, Net.Pkcs11Interop.Common.AppType.MultiThreaded, Net.Pkcs11Interop.Common.InitType.WithFunctionList);
                // Lists every slot, whether or not a token is present, so the flag test below
                // chooses among them.
                var slotList = pkcs11.GetSlotList(Net.Pkcs11Interop.Common.SlotsType.WithOrWithoutTokenPresent);
                UInt32 slotId = 0;

                Net.Pkcs11Interop.LowLevelAPI41.CK_SLOT_INFO pkcs11SlotInfo = new Net.Pkcs11Interop.LowLevelAPI41.CK_SLOT_INFO();

                foreach (var item in slotList)
                {
                    try
                    {
                        // 获取指定ID的插槽信息
                        var retVal2 = p11LL.C_GetSlotInfo((uint)item.SlotId, ref pkcs11SlotInfo);
                        if (retVal2 == CKR.CKR_OK)
                        {
                            // Bit 0 of the slot flags is CKF_TOKEN_PRESENT in PKCS#11. Flags 7 is
                            // odd, so that slot is chosen; flags 6 is even, so it is skipped. If
                            // no slot has a token, slotId stays 0.
                            if (pkcs11SlotInfo.Flags % 2 == 1)
                            {
                                slotId = (UInt32)item.SlotId;
                                break;
                            }
                            else if (pkcs11SlotInfo.Flags % 2 == 0)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // A slot that cannot report its information ends the method with -1
                            // straight away.
                            Globals.logger.Error("电子签章异常，请拔掉电子签章后重新插入");

                            return -1;
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.logger.Error("电子签章异常，请拔掉电子签章后重新插入:" + ex.ToString());

                        return -1;
                    }
                }


                // Both wrappers are released before the native module is called directly.
                p11LL.Dispose();
                pkcs11.Dispose();

                // Starts at a value other than CKR_OK. The call below overwrites it, so only
                // E_GetAuxFunctionList's own result decides the branch.
                CKR iR = (CKR)1000;
                AUX_FUNC_LIST aux_func = new AUX_FUNC_LIST();

                // 取得辅助函数集合
                AUX_FUNC_LIST* pAuxFuncList = &aux_func;
                // The pointer is passed by ref, so the module can point it at its own table. The
                // local struct is only the starting target.
                iR = (CKR)E_GetAuxFunctionList(ref pAuxFuncList);
                // Null initialization arguments. The result is not checked.
                C_Initialize(0);

                if (iR == CKR.CKR_OK)
                {
                    // Entry 7 of the auxiliary table is called through the GETPININFO signature.
                    GETPININFO getPin = new GETPININFO(Marshal.GetDelegateForFunctionPointer(pAuxFuncList->pFunc7, typeof(GETPININFO)) as GETPININFO);
                    AUX_PIN_INFO aux_PIN_INFO = new AUX_PIN_INFO();

                    UInt32 readCnt = 0;
                    // A null list pointer asks only for the number of slots with a token. iR is
                    // overwritten by the next call.
                    iR = (CKR)C_GetSlotList(1, 0, ref readCnt);

                    iR = (CKR)getPin.Invoke(slotId, ref aux_PIN_INFO);
                    if (iR == CKR.CKR_OK)
                    {
                        // Logs the remaining count at error level before returning it.
                        Globals.logger.Error("登陆失败，密码剩余次数" + aux_PIN_INFO.bUserPinCurCounter.ToString());

                        return aux_PIN_INFO.bUserPinCurCounter;
                    }
                    else
                    {
                        Globals.logger.Error("电子签章异常，请拔掉电子签章后重新插入");
                        return -1;
                    }
                }
                else
                {
                    Globals.logger.Error("电子签章异常，请拔掉电子签章后重新插入");
                    return -1;
                }
            }
            catch (Exception e)
            {
                // -2 separates a driver or loading failure from the -1 slot and module errors.
                Globals.logger.Error("电子签章驱动异常，请重装电子签章驱动程序后重启电脑:" + e);
                return -2;
            }
        }

        /// <summary>
        /// 更改PIN
        /// </summary>
        /// <param name="OldPin"></param>
        /// <param name="NewPin"></param>
        /// <param name="indexkey"></param>
        /// <returns></returns>
        public bool ChangePwd(string OldPin, string NewPin, int indexkey)
        {
            #region 核心消息循环超时处理

            // Loads the library through FuncTimeout with 20000 as the timeout. A null result from
            // doAction leaves res false, and the method then returns false.
            var t1 = new FuncTimeout(
                new FuncTimeout.EventNeedRun(
                    delegate (object[] param)
                    {
                        // indexkey must be a valid index into returnkeyinfo. Index 3 of that entry
                        // holds the driver library path.
                        if (_selectedLibrary == null || _selectedLibrary.Slots[0] == null)
                        {
                            _selectedLibrary = new Net.Pkcs11Admin.Pkcs11Library(returnkeyinfo[indexkey].Value[3]);
                        }

                        return true;
                    }
                    ), 20000);

            object obj = t1.doAction();
            bool res = false;

            if (obj != null)
            {
                res = (bool)obj;
            }
            #endregion

            if (res)
            {
                // Only the first slot whose token info can be read is tried. Any open session is
                // logged out, the user logs in with the old PIN, and the PIN is changed. The
                // finally block disposes the slot and the library on every return from that slot.
                foreach (Pkcs11Slot slot in _selectedLibrary.Slots)
                {
                    try
                    {
                        // 尝试未插入有效USBkey时获取序列号抛出的异常
                        string tokensn = slot.ReadTokenInfo().SerialNumber;
                    }
                    catch
                    {
                        // A slot without a token throws when asked for its serial and is skipped.
                        continue;
                    }

                    try
                    {
                        CKR ckr = CKR.CKR_OK;

                        if (slot.SessionInfo != null && slot.SessionInfo.CanLogout)
                        {
                            slot.Logout();
                        }

                        // A failed login returns false without trying other slots.
                        ckr = slot.Login(CKU.CKU_USER, OldPin);

                        if (ckr == CKR.CKR_OK)
                        {
                            ckr = slot.ChangePin(OldPin, NewPin);

                            if (ckr == CKR.CKR_OK)
                            {
                                // Stores the new PIN in the entry's index 7. Later scans carry it
                                // forward for as long as the device keeps matching that entry.
                                returnkeyinfo[indexkey].Value[7] = NewPin;
                                return true;
                            }

                            return false;
                        }

                        return false;
                    }
                    catch (Exception e)
                    {
                        Globals.logger.Error(e);
                        return false;
                    }
                    finally
                    {
                        slot.Dispose();
                        _selectedLibrary.Dispose(); _selectedLibrary = null;
                    }
                }
            }

            // Reached when no slot held a readable token.
            _selectedLibrary.Dispose(); _selectedLibrary = null;
            return false;
        }

        /// <summary>
        /// 是数字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNumeric(string value)
        {
            // Optional sign, digits, an optional dot, then digits. "12" and "1.5" match, "a1" does
            // not, and because both digit runs may be empty, "", "+" and "." match too.
            return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        /// <summary>
        /// Checks the first certificate on the first slot that holds a token. It returns the time
        /// left if the certificate is currently valid and TimeSpan.Zero if it is not. It returns
        /// TimeSpan.MinValue when the file is missing or no slot yields a certificate, and
        /// TimeSpan.MaxValue after an exception.
        /// </summary>
        public TimeSpan lefttimeforcert(string DLLpath)
        {
            try
            {
                if (File.Exists(DLLpath))
                {
                    #region 核心消息循环超时处理

                    // Loads the library under the same 20000 timeout wrapper as ChangePwd. A null
                    // result means no slot is read.
                    var t1 = new FuncTimeout(
                        new FuncTimeout.EventNeedRun(
                            delegate (object[] param)
                            {
                                if (_selectedLibrary == null || _selectedLibrary.Slots[0] == null)
                                {
                                    _selectedLibrary = new Net.Pkcs11Admin.Pkcs11Library(DLLpath);
                                }

                                return true;
                            }
                            ), 20000);

                    object obj = t1.doAction();
                    bool res = false;

                    if (obj != null)
                    {
                        res = (bool)obj;
                    }
                    #endregion

                    if (res)
                    {

                        foreach (Pkcs11Slot slot in _selectedLibrary.Slots)
                        {
                            try
                            {
                                // 尝试未插入有效USBkey时获取序列号抛出的异常
                                string tokensn = slot.ReadTokenInfo().SerialNumber;
                            }
                            catch
                            {
                                continue;
                            }

                            // Every certificate object on the token. Only the first one is
                            // examined, because both branches below return.
                            List<Pkcs11CertificateInfo> lstCertInfos = slot.ReadCertificates();
                            foreach (Pkcs11CertificateInfo certinfo in lstCertInfos)
                            {
                                X509Certificate2 cert = new X509Certificate2(certinfo.CkaValue);

                                // Valid strictly between NotBefore and NotAfter. A certificate
                                // with NotAfter 30 days ahead returns about 30 days.
                                if (cert.NotBefore < DateTime.Now && DateTime.Now < cert.NotAfter)
                                {
                                    slot.Dispose();
                                    _selectedLibrary.Dispose(); _selectedLibrary = null;
                                    return cert.NotAfter - DateTime.Now;
                                }
                                else
                                {
                                    slot.Dispose();
                                    _selectedLibrary.Dispose(); _selectedLibrary = null;
                                    // A certificate that is expired or not yet valid gives zero,
                                    // so callers can tell it apart from "none found" (MinValue).
                                    return TimeSpan.Zero;
                                }
                            }
                        }
                    }

                    _selectedLibrary.Dispose(); _selectedLibrary = null;
                    return TimeSpan.MinValue;
                }

                _selectedLibrary.Dispose(); _selectedLibrary = null;
                return TimeSpan.MinValue;
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                // MaxValue marks a failure, distinct from the other two sentinels.
                return TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Reads the first slot that holds a token. A null or empty PIN ends in null. Otherwise the
        /// user logs in; on success private data objects are decrypted and certificates summarized.
        /// Any login outcome, including an exception inside the login block, returns a one-element
        /// list. A missing file, no token or an outer exception returns null.
        /// </summary>
        public List<TokenInfo> GetCertInfoFromUkeyLib(string DLLpath, string pin = null)
        {
            try
            {
                // Logs the library path at error level.
                Globals.logger.Error("DLLpath:" + DLLpath);

                byte[] by = null;

                if (ifwritelog)
                {
                    by = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString() + "\r\n开始查找签章内对象\r\n");
                    fs.Write(by, 0, by.Length);
                    fs.Flush();
                }

                // One record is reused across slots. Its serial is overwritten for each slot whose
                // token info can be read.
                TokenInfo tokeninfo = new TokenInfo();
                List<TokenInfo> tokenInfoList = new List<TokenInfo>();
                if (File.Exists(DLLpath))
                {
                    // Reuses a loaded library unless it is null or its first slot is null.
                    if (_selectedLibrary == null || _selectedLibrary.Slots[0] == null)
                    {
                        _selectedLibrary = new Net.Pkcs11Admin.Pkcs11Library(DLLpath);
                    }

                    foreach (Pkcs11Slot slot in _selectedLibrary.Slots)
                    {
                        try
                        {
                            // 尝试未插入有效USBkey时获取序列号抛出的异常
                            if (ifwritelog)
                            {
                                by = System.Text.Encoding.UTF8.GetBytes("读取令牌序号成功\r\n");
                                fs.Write(by, 0, by.Length);
                                fs.Flush();
                            }

                            // Throws for a slot without a token, which moves on to the next slot.
                            tokeninfo.TokenSerialNumber = slot.ReadTokenInfo().SerialNumber;
                        }
                        catch
                        {
                            continue;
                        }

                        if (pin != null)
                        {
                            // An empty PIN skips this slot without returning, so the loop
                            // continues and the method ends with null after the loop.
                            if (pin.Length > 0)
                            {

                                try
                                {
                                    // Logs out any open session first, so the login below starts
                                    // from a clean state.
                                    if (slot.SessionInfo != null && slot.SessionInfo.CanLogout)
                                    {
                                        slot.Logout();
                                    }

                                    // The slot and the raw login result are recorded before the
                                    // result is checked, so callers can read a failing CKR from
                                    // LoginCKR.
                                    var ckr = slot.Login(CKU.CKU_USER, pin);
                                    tokeninfo.CurrentSlot = slot;
                                    tokeninfo.LoginCKR = ckr;

                                    if (ckr == CKR.CKR_OK)
                                    {
                                        if (ifwritelog)
                                        {
                                            by = System.Text.Encoding.UTF8.GetBytes("登陆成功\r\n");
                                            fs.Write(by, 0, by.Length);
                                            fs.Flush();
                                        }

                                        tokeninfo.Password = pin;
                                        // With a null result, nothing is exported and certificates
                                        // are still read.
                                        var lstDataInfo = slot.ReadDataObjects();
                                        if (lstDataInfo != null)
                                        {
                                            foreach (Pkcs11DataObjectInfo item in lstDataInfo)
                                            {
                                                // Only private objects are exported and decrypted.
                                                if (item.CkaPrivate)
                                                {
                                                    string label = null;
                                                    byte[] data = null;
                                                    // NUL characters are removed from the label, so
                                                    // "10\0" still selects the licence branch.
                                                    string kesky = item.CkaLabel.Replace("\0", "");
                                                    slot.ExportDataObject(item, out label, out data);

                                                    // Objects exported with no data are skipped.
                                                    if (data.Length > 0)
                                                    {
                                                        if (ifwritelog)
                                                        {
                                                            by = System.Text.Encoding.UTF8.GetBytes("导出对象成功\r\n");
                                                            fs.Write(by, 0, by.Length);
                                                            fs.Flush();
                                                        }

                                                        // Data is decoded with the system default code page.
                                                        // The decryption key is the token serial followed by
                                                        // utckey.
                                                        string tt = System.Text.Encoding.Default.GetString(data);
                                                        string kkk = tokeninfo.TokenSerialNumber + utckey;
                                                        byte[] temdata = null;

                                                        //兼容U解密
                                                        if (tt.Contains("PRIDEVIOSplit"))
                                                        {
                                                            // When the marker is present, only the text after
                                                            // its first occurrence is decrypted.
                                                            // "hdr<marker>payload" decrypts "payload".
                                                            string tags = "PRIDEVIOSplit";

                                                            temdata = TorbeRio.PRIDEVIOEnDe.PRIDEVIODecryptString(tt.Split(new string[] { tags }, StringSplitOptions.None)[1], kkk);
                                                        }
                                                        else
                                                        {
                                                            temdata = TorbeRio.PRIDEVIOEnDe.PRIDEVIODecryptString(tt, kkk);
                                                        }

                                                        // Objects labelled "10" hold the licence text. All
                                                        // others go into ListTokenDataInfo.
                                                        if (kesky != "10")
                                                        {
                                                            var _data = new TokenInfo.TokenObjData();
                                                            // Underscores are removed from the stored label. The
                                                            // numeric ordering below compares these cleaned
                                                            // labels.
                                                            _data.CkaLabel = label.Replace("_", "");
                                                            _data.Data = temdata;
                                                            _data.strData = Encoding.Default.GetString(temdata);
                                                            if (tokeninfo.ListTokenDataInfo.Count == 0)
                                                            {
                                                                tokeninfo.ListTokenDataInfo.Add(_data);
                                                            }
                                                            else if (IsNumeric(tokeninfo.ListTokenDataInfo[0].CkaLabel) && IsNumeric(_data.CkaLabel))
                                                            {
                                                                if (Convert.ToInt32(tokeninfo.ListTokenDataInfo[0].CkaLabel) > Convert.ToInt32(_data.CkaLabel))
                                                                {
                                                                    tokeninfo.ListTokenDataInfo.Insert(0, _data);

                                                                }
                                                                else
                                                                {
                                                                    tokeninfo.ListTokenDataInfo.Add(_data);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                tokeninfo.ListTokenDataInfo.Insert(0, _data);
                                                            }
                                                        }
                                                        else if (kesky == "10")
                                                        {
                                                            // The licence text has CRLFs removed and "--END--"
                                                            // turned into a dash, and is then split on dashes
                                                            // with empties dropped. Fewer than three parts
                                                            // throws, which the catch below turns into the
                                                            // partially filled record.
                                                            tt = System.Text.Encoding.Default.GetString(temdata);
                                                            tt = tt.Replace("\r\n", "");
                                                            tt = tt.Replace("--END--", "-");
                                                            char[] tempChar = new char[] { '-' };
                                                            var _strs = tt.Split(tempChar, StringSplitOptions.RemoveEmptyEntries);
                                                            // Authorized is true only when part 0 and part 2
                                                            // contain the expected markers and part 1 contains
                                                            // one of two accepted markers. Every other case sets
                                                            // it false.
                                                            if ((_strs[0].Contains("星海电子签章系统")) && (_strs[2].Contains("2004")))
                                                            {
                                                                if (_strs[1].Contains("PRIDEVIOLisence") || _strs[1].Contains("Hanmeilin"))
                                                                {
                                                                    tokeninfo.Authorized = true;

                                                                }
                                                                else
                                                                {
                                                                    tokeninfo.Authorized = false;

                                                                }
                                                            }
                                                            else
                                                            {
                                                                tokeninfo.Authorized = false;
                                                            }

                                                            tokeninfo.AuthInfo = _strs;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Logs when the token returned no data-object list.
                                            if (ifwritelog)
                                            {
                                                by = System.Text.Encoding.UTF8.GetBytes("导出对象失败\r\n");
                                                fs.Write(by, 0, by.Length);
                                                fs.Flush();
                                            }
                                        }


                                        // Certificates are summarized for every successful login,
                                        // independent of the data objects.
                                        List<Pkcs11CertificateInfo> lstCertInfos = slot.ReadCertificates();
                                        foreach (Pkcs11CertificateInfo certinfo in lstCertInfos)
                                        {
                                            if (ifwritelog)
                                            {
                                                by = System.Text.Encoding.UTF8.GetBytes("读取证书...\r\n");
                                                fs.Write(by, 0, by.Length);
                                                fs.Flush();
                                            }

                                            X509Certificate2 cert = new X509Certificate2(certinfo.CkaValue);
                                            TokenInfo.CertInfo cert1 = new TokenInfo.CertInfo();
                                            cert1.AlgName = cert.SignatureAlgorithm.FriendlyName;
                                            cert1.SerialNumber = cert.SerialNumber.Trim();
                                            cert1.IssuerName = cert.IssuerName.Name.Trim();
                                            cert1.SubjectName = cert.SubjectName.Name.Trim();
                                            cert1.NotBefore = cert.NotBefore;
                                            cert1.NotAfter = cert.NotAfter;
                                            DateTime nowTime = DateTime.Now;
                                            // Expired unless the current time lies strictly inside
                                            // the validity window.
                                            if (cert.NotBefore < nowTime && nowTime < cert.NotAfter)
                                            {
                                                cert1.Expired = false;
                                            }
                                            else
                                            {
                                                cert1.Expired = true;
                                            }

                                            tokeninfo.ListCertInfo.Add(cert1);
                                        }

                                        // Returns after the first slot with a successful login;
                                        // later slots are not read.
                                        tokenInfoList.Add(tokeninfo);
                                        return tokenInfoList;
                                    }
                                    else
                                    {
                                        // A rejected PIN still returns the record. Password stays
                                        // unset and LoginCKR holds the failing code.
                                        tokenInfoList.Add(tokeninfo);
                                        return tokenInfoList;
                                    }
                                }
                                catch
                                {
                                    // An exception during login, export or decryption returns
                                    // whatever the record holds so far.
                                    tokenInfoList.Add(tokeninfo);
                                    return tokenInfoList;
                                }
                                finally
                                {
                                    // Runs for all three returns above, so the slot and the shared
                                    // library are released before the caller gets the list.
                                    slot.Dispose();
                                    _selectedLibrary.Dispose(); _selectedLibrary = null;
                                }
                            }
                        }
                        else
                        {
                            // A null PIN ends at the first slot with a token.
                            _selectedLibrary.Dispose(); _selectedLibrary = null;
                            tokeninfo.CurrentSlot = null;
                            return null;
                        }

                    }

                    // Reached when no slot had a readable token, or when the PIN was empty.
                    _selectedLibrary.Dispose(); _selectedLibrary = null;
                    tokeninfo.CurrentSlot = null;

                    return null;
                }
                else
                {
                    tokeninfo.CurrentSlot = null;
                    return null;
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("获取证书：" + ex);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns, logging out and releasing
                // through PRIDEVIOServices.
                Pridevio.Utils.PRIDEVIOServices.LogoutSlot();
                Pridevio.Utils.PRIDEVIOServices.DisposeLibrary();
            }
        }

        /// <summary>
        /// Returns true and copies the new scan into returnkeyinfo only when the number of entries
        /// changed. Going from 0 to 1 entries on insertion returns true; swapping one key for
        /// another between events leaves the count at 1 and returns false. The scan clears and
        /// refills returnkeyinfo_tokeninfo even when false is returned.
        /// </summary>
        private bool comparestatus()
        {
            try
            {
                var returnnewkeyinfo = GetKeyDriverInfo2();
                if (returnnewkeyinfo == null)
                {
                    return true;
                }

                if (returnnewkeyinfo.Count != returnkeyinfo.Count)
                {
                    // Cleared and refilled in place, so the list object that checkstatus returned
                    // also shows the new entries.
                    returnkeyinfo.Clear();
                    if (returnnewkeyinfo.Count > 0)
                    {
                        foreach (KeyValuePair<bool, string[]> item in returnnewkeyinfo)
                        {
                            returnkeyinfo.Add(item);
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                // An exception counts as "no change", so no event is raised.
                return false;
            }
        }

        /// <summary>
        /// 通知处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Checked outside the lock. Plugging in a key raises two events: the first rescans
                // and sets the counter, and the second only clears it.
                if (eventRunCnt > 0)
                {
                    eventRunCnt = 0;
                    return;//Cause 2 times run
                }

                // Only one thread at a time compares, updates returnkeyinfo and raises events.
                lock (lockobj)
                {
                    // 查看驱动状态是否发生变化
                    if (comparestatus())
                    {
                        // Arms the skip for the next event.
                        eventRunCnt++;
                        // 插入Ukey
                        if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                        {
                            // Before the insert event, any open singleton form is disposed, and a
                            // failure there is only logged.
                            try
                            {
                                if (PRIDEVIOService.FrmSingleton != null)
                                {
                                    PRIDEVIOService.FrmSingleton.Dispose();
                                }

                            }
                            catch (Exception ex)
                            {
                                Globals.logger.Error(ex);

                            }
                            // Raised on the watcher's thread while the lock is still held.
                            UkeyInsertEvent();
                        }
                        // 拔出Ukey
                        else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                        {
                            try
                            {
                                // Removal disposes the form on a background thread and raises
                                // UkeyPlugEvent without waiting for it.
                                Thread thread = new Thread(PopKeyPlug) { IsBackground = true };
                                thread.Start();
                            }
                            catch (Exception ex)
                            {
                                Globals.logger.Error(ex);
                            }

                            UkeyPlugEvent();
                        }
                        else
                        {
                            // With only the creation and deletion watchers registered, this branch
                            // is reached for no other event class.
                            UkeyChangedEvent();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs on a background thread after a key is removed. It disposes the singleton form if it
        /// exists and logs any failure.
        /// </summary>
        internal void PopKeyPlug()
        {
            try
            {
                if (PRIDEVIOService.FrmSingleton != null)
                {
                    PRIDEVIOService.FrmSingleton.Dispose();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("弹出对话框的时候报错：" + ex.ToString());
            }
        }
        /// <summary>
        /// Kept so RemoveUSBEventWatcher can stop the watchers that AddUSBEventWatcher started.
        /// </summary>
        private ManagementEventWatcher insertWatcher = null;
        private ManagementEventWatcher removeWatcher = null;

        /// <summary>
        /// 监控USB设备是否插拔
        /// </summary>
        /// <param name="usbInsertHandler">插入事件</param>
        /// <param name="usbRemoveHandler">移除事件</param>
        /// <param name="withinInterval">间隔时间</param>
        private void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                //usb插拔事件
                ManagementScope Scope = new ManagementScope("root\\CIMV2");
                // Enables privileges on the connection to the CIMV2 namespace.
                Scope.Options.EnablePrivileges = true;

                if (usbInsertHandler != null)
                {
                    // Builds a creation-event query on Win32_USBControllerDevice, polled at the
                    // given WITHIN interval.
                    WqlEventQuery insertQuery = new WqlEventQuery(
                        "__InstanceCreationEvent",
                        withinInterval, //间隔时间
                        "TargetInstance isa 'Win32_USBControllerDevice'");

                    insertWatcher = new ManagementEventWatcher(Scope, insertQuery);
                    insertWatcher.EventArrived += new EventArrivedEventHandler(usbInsertHandler);
                    // After Start, each arriving event calls the handler on a watcher thread.
                    insertWatcher.Start();
                }

                if (usbRemoveHandler != null)
                {
                    // Same query for deletion events, which report removed USB devices.
                    WqlEventQuery removeQuery = new WqlEventQuery(
                        "__InstanceDeletionEvent",
                        withinInterval, //间隔时间
                        "TargetInstance isa 'Win32_USBControllerDevice'");

                    removeWatcher = new ManagementEventWatcher(Scope, removeQuery);
                    removeWatcher.EventArrived += new EventArrivedEventHandler(usbRemoveHandler);
                    removeWatcher.Start();
                }
            }
            catch (Exception e)
            {
                // A failure is only logged. A watcher started before the failure keeps running.
                Globals.logger.Error(e);
            }
        }

        /// <summary>
        /// 取消USB设备插拔的监控
        /// </summary>
        private void RemoveUSBEventWatcher()
        {
            try
            {
                if (insertWatcher != null)
                {
                    // Stops delivery. The field is cleared so a later AddUSBEventWatcher call
                    // creates a new watcher.
                    insertWatcher.Stop();
                    insertWatcher = null;
                }

                if (removeWatcher != null)
                {
                    removeWatcher.Stop();
                    removeWatcher = null;
                }
            }
            catch (Exception e)
            {
                // Errors while stopping are logged and the remaining watcher may stay active.
                Globals.logger.Error(e);
            }
        }
    }
}
