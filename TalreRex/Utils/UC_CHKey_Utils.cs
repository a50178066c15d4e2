/*
 * Provides helpers for a desktop client that works with a plugged USB key. It reads system-drive
 * space over WMI and checks whether the PDF, batch-signing, Office and Chrome components are
 * present. It reads one setting from an XML config file and opens service pages in the default
 * browser. Through the Pridevio libraries it gets PKCS#11 slots, authorization data, certificates
 * and seal images, sharing the slot, PIN, certificate and driver details through the static
 * holders UC_KeyInfo and UtcEUkey. PanelScrollHelper gives a panel focus when anything inside it
 * is clicked. USBEvent turns WMI USB creation and deletion notifications into its own events once
 * startmonitor has been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using static TalreRex.Controls.UC_CHKeyInfos;
using Pridevio.Entities;
using Pridevio.Utils;
using UTCEntities = TalreRex.Entities;
using PnDevice = ZalneLio.Utils.Entitys.PnDevice;
using utc = Pridevio.Entities;
using Net.Pkcs11Admin;
using PriveDor;
using Net.Pkcs11Interop.Common;
using System.Net.Sockets;
using System.Management;
using System.Threading;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using Result = Pridevio.Entities.UtcResult;

namespace TalreRex.Utils
{
    /// <summary>
    /// 普通key的工具
    /// </summary>
    public class UC_CHKey_Utils
    {
        /// <summary>
        /// Gate around GetKeyDriverInfo. It starts signalled; that method waits on it, resets it
        /// while it enumerates devices, and sets it again in its finally block, so a return of null
        /// or an exception still leaves the gate open for the next call.
        /// </summary>
        ManualResetEvent mutgetKeydriverinfo = new ManualResetEvent(true);
        #region 制作key上写死的网址


        /// <summary>
        /// Page addresses for the key service actions. Each one is passed unchanged to Load_Browser
        /// by the matching Load_* method further down.
        /// </summary>
        private string newhandle = "https://sign.example/utcbpc/service/newkey.html?q=ecp20";

        private string renewal = "https://sign.example/utcbpc/service/renewal_1.html?q=official";

        private string alter = "https://sign.example/utcbpc/service/alterkey_1.html?q=official";

        private string unlock = "https://sign.example/utcbpc/service/unlockkey.html?q=official";

        private string more = "https://sign.example/utcbpc/service/business.html?q=official";
        #endregion


        /// <summary>
        /// Math.Round throws ArgumentOutOfRangeException for a negative digit count, so negative
        /// lengths are clamped to 0 first. For example, (3.14159, 2) gives 3.14 and (3.7, -1) gives
        /// 4. Midpoint values use the default to-even rounding, so (2.5, 0) gives 2.
        /// </summary>
        internal double ManagerDoubleValue(double _value, int Length)
        {
            if (Length < 0)
                Length = 0;
            return Math.Round(_value, Length);
        }
        /// <summary>
        /// Finds the fixed drive that holds the Windows system directory and reports its free and
        /// total space in GiB. Returns null if no drive matches or if any WMI or conversion error
        /// occurs, because the exception is swallowed. If several drives matched, the last one
        /// would win.
        /// </summary>
        internal UTCEntities.WinHardWare GetDiskInfo()
        {
            UTCEntities.WinHardWare _objHW = null;
            try
            {
                ManagementObjectSearcher _searcher = new ManagementObjectSearcher(new System.Management.SelectQuery("select * from win32_logicaldisk"));
                // _collection is only used for the emptiness check. The loop below runs the query
                // a second time through _searcher.Get().
                ManagementObjectCollection _collection = _searcher.Get();
                if (_collection != null && _collection.Count > 0)
                {
                    foreach (ManagementObject _object in _searcher.Get())
                    {
                        // Win32_LogicalDisk reports a local disk as DriveType 3, which is the same
                        // number as System.IO.DriveType.Fixed, so the two values compare equal.
                        if (Convert.ToInt32(_object["DriveType"]) == Convert.ToInt32(DriveType.Fixed))
                        {
                            string _str = _object["DeviceID"].ToString();
                            // DeviceID is a drive letter such as "C:", and SystemDirectory is a
                            // path such as "C:\Windows\system32", so the substring test picks the
                            // system drive.
                            if (Environment.SystemDirectory.Contains(_str))
                            {
                                _objHW = new UTCEntities.WinHardWare();
                                // WMI gives sizes in bytes, and three divisions by 1024 convert
                                // them to GiB. For example, 256,060,514,304 bytes becomes about
                                // 238.47.
                                _objHW.FreeSpace = Convert.ToDouble(_object["FreeSpace"]) / 1024 / 1024 / 1024;
                                _objHW.SumSpace = Convert.ToDouble(_object["Size"]) / 1024 / 1024 / 1024;
                                _objHW.PartitionName = _str;
                            }
                        }
                    }
                }
            }
            catch (Exception _e)
            {
            }
            return _objHW;
        }

        /// <summary>
        /// 获取当前key的CSP名称
        /// </summary>
        /// <returns></returns>
        internal static string GetCSP()
        {
            try
            {
                if (Pridevio.Entities.UtcEUkey.Ware == null)
                {
                    return "";
                }
                return Pridevio.Entities.UtcEUkey.Ware.CspName;
            }
            catch
            {
                return "";
            }
        }


        #region +++++++++++++++++++++ 校验是否含有key中间件和白名单API   start+++++++++++++++++++++

        /// <summary>
        /// 校验是否含有key中间件
        /// </summary>
        /// <returns></returns>
        public class UC_WhiteList
        {
            /// <summary>
            /// Returns the position of the name in UDAEnums.WhiteAPIs, or -1 when it is absent.
            /// Callers treat any value of 0 or more as allowed.
            /// </summary>
            internal static int ISFunctionInList(string functionname)
            {
                return Array.IndexOf(UDAEnums.WhiteAPIs, functionname);
            }
            internal static int ISFunctionInUTCHostList(String allowHost,string functionname)
            {
                if (string.IsNullOrEmpty(allowHost) )
                {
                    return -1;
                }
                if (PriveDor.PriveDor.Default.HostName.Contains(allowHost))
                {
                    return Array.IndexOf(UDAEnums.BPCWhiteAPIs, functionname);
                }
                return -1;
            }
            /// <summary>
            /// Has three outcomes. -1 means the name is not in MakeKeyAPIs. -2 means the name is
            /// listed but a certificate DN is already known. The list index means the name is
            /// listed and no certificate DN is available. When nothing is cached in UtcEUkey.Cert,
            /// the first certificate on the current PKCS#11 slot is read and cached before the
            /// decision is made.
            /// </summary>
            internal static int ISMakeyList(string functionname)
            {

                int i = Array.IndexOf(UDAEnums.MakeKeyAPIs, functionname);
                if (i < 0)
                {
                    return i;
                }

                UtcECert _cert;
                //服务器还是需要验证CERTDN的
                if (Pridevio.Entities.UtcEUkey.Cert == null)
                {
                    // Only the first certificate on the slot is used. If the slot has no
                    // certificates, UtcEUkey.Cert stays null and the listed index is returned
                    // further down.
                    System.Security.Cryptography.X509Certificates.X509Certificate2Collection x509Cert = Pridevio.Cores.UTCert.GetAvailableCertList(Pridevio.Cores.UTCKey.GetPkcs11Slot());
                    if (x509Cert.Count > 0)
                    {
                        System.Security.Cryptography.X509Certificates.X509Certificate2 oCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(x509Cert[0]);
                        Pridevio.Entities.UtcEUkey.Cert = new UtcECert()
                        {
                            CertDN = oCert.SubjectName.Name,
                            ExpireUnixTime = UTConvert.ToUnixTime(oCert.NotBefore),
                            StartUnixTime = UTConvert.ToUnixTime(oCert.NotAfter)
                        };
                    }
                }
                _cert = Pridevio.Entities.UtcEUkey.Cert;
                if (_cert != null && !string.IsNullOrEmpty(_cert.CertDN))
                {
                    return -2;
                }
                if (i >= 0)
                {
                    if (_cert == null || string.IsNullOrEmpty(_cert.CertDN))
                    {
                        return i;
                    }
                }

                return -1;
            }

            /// <summary>
            /// Checks the key ID stored in UtcEUkey against the driver through PRIDEVIOFn.
            /// </summary>
            internal static bool IsRightDriverID()
            {
                return Pridevio.Utils.PRIDEVIOFn.ISRigntDriverID(Pridevio.Entities.UtcEUkey.KeyId);
            }
        }
        #endregion

        #region +++++++++++++++ 获取插件是否存在   start ++++++++++++++++++++++

        /// <summary>
        /// 获取插件的路径
        /// </summary>
        private const string pdfexe = "\\UTCPDF.exe";

        /// <summary>
        /// 获取插件是否存在
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static bool IsAdaptPackageExit(string type)
        {
            // type is a file name inside the tools folder under the startup directory. A file that
            // exists but has zero length counts as absent.
            string path = System.Windows.Forms.Application.StartupPath + @"\tools\" + type;
            if (File.Exists(path))
            {
                FileInfo info = new FileInfo(path);
                if (info.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }


        #region +++++++++++++++++ 获取插件路径  start +++++++++++++++++++++

        /// <summary>
        /// 获取插件路径
        /// </summary>
        /// <returns></returns>
        internal static string GetPDFPath()
        {
            // Search order: "UTC PDF" under the startup folder, then "UTC ESeal Middle\UTC PDF"
            // under the 32-bit Program Files, then "UTC ESeal Middle" itself, then the startup
            // folder. An empty string is returned only if none of these directories exists.
            string MidPath = @"\UTC ESeal Middle";
            string PDFPath = @"\UTC PDF";

            string Path = System.Windows.Forms.Application.StartupPath + PDFPath;
            if (System.IO.Directory.Exists(Path))
            {
                return Path;
            }
            else
            {


                //兼容64位操作系统
                string programpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // A 64-bit process gets "…\Program Files" here, so it is rewritten to the "(x86)"
                // folder. A path that already names the x86 folder is left unchanged.
                if (!programpath.Contains("Program Files (x86)") && programpath.Contains("Program Files"))
                {
                    programpath = programpath.Replace("Program Files", "Program Files (x86)");
                }
                if (System.IO.Directory.Exists(programpath + MidPath + PDFPath))
                {
                    return (programpath + MidPath + PDFPath);
                }
                else if (System.IO.Directory.Exists(programpath + MidPath))
                {
                    return programpath + MidPath;
                }
                else if (System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath))
                {
                    return System.Windows.Forms.Application.StartupPath;
                }
                else
                {
                    return String.Empty;
                }
            }

        }
        /// <summary>
        /// 获取插件路径
        /// </summary>
        /// <param name="exeName"></param>
        /// <returns></returns>
        internal static string GetPDFPath(string exeName)
        {
            // exeName is expected to start with a backslash, as pdfexe does, because it is
            // appended directly to a directory. The auxiliary install path is checked before the
            // startup folder. When neither holds the file, exeName is returned unchanged.
            string AuxDllPath = UTCFn.GetAuxInstallPath() + exeName;
            if (File.Exists(AuxDllPath))
            {
                return AuxDllPath;
            }
            AuxDllPath = System.Windows.Forms.Application.StartupPath + exeName;
            if (File.Exists(AuxDllPath))
            {
                return AuxDllPath;
            }
            return exeName;
        }
        #endregion

        #region +++++++++++++++++++ PDF是否安装了组件  start +++++++++++++++++++++++

        /// <summary>
        /// PDF是否安装了组件
        /// </summary>
        /// <returns></returns>
        internal static bool PDF_IsInstalledPack()
        {
            // The directory comes from the environment variable named by UTCFn.UtcekaciDirVariable
            // when it is set, otherwise from the system directory. Both DLLs and the PDF
            // executable must all exist for a true result.
            string systempath = Environment.GetEnvironmentVariable(UTCFn.UtcekaciDirVariable) ?? Environment.SystemDirectory;

            string u11Path = systempath + "\\PDFView.dll";
            string utcpath = systempath + "\\pdfium.dll";
            if (File.Exists(u11Path) && File.Exists(utcpath) && File.Exists(GetPDFPath(pdfexe)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// PDF签名批处理
        /// </summary>
        /// <returns></returns>
        internal static bool PDFSignBactch_IsInstalledPack()
        {
            // Looks for the batch-signing executable in whichever folder the parameterless
            // GetPDFPath chooses.
            if (File.Exists(GetPDFPath() + "\\\\UTCBatchSign.exe"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// OFFICE 加载项
        /// </summary>
        /// <returns></returns>
        internal static bool Office_IsInstalledPack()
        {

            // The Office add-in counts as installed when its .pfx file exists under the startup
            // folder. Nothing else about the add-in is checked.
            string systempath = Environment.SystemDirectory;
            string path = Application.StartupPath + "\\UTC Office\\UTC ESign AddIn 2016\\braderex_addin.pfx"; ;

            if (File.Exists(path))
            {
                return true;
            }
            return false;
        }
        #endregion
        #endregion

        #region ++++++++++++++++++ 自动更新需要的逻辑   start +++++++++++++++++++
        /// <summary>
        /// 自动更新需要的逻辑
        /// </summary>
        /// <returns></returns>
        internal string xmlUpdate()
        {
            // Returns the SoftName setting from NordaRio.exe.config in the auxiliary install
            // directory. If that path cannot be built, xmlpath stays empty and File.Exists fails,
            // so the method returns null.
            string xmlpath = string.Empty;
            try
            {
                xmlpath = UTCFn.GetAuxInstallPath() + "\\NordaRio.exe.config";
            }
            catch (Exception _err)
            {
                Pridevio.Entities.Globals.logger.Error("读取文件：" + _err);
            }

            if (File.Exists(xmlpath))
            {
                string xml = File.ReadAllText(xmlpath);
                XmlDocument _xmlDocRoot = new XmlDocument();
                // A null XmlResolver stops LoadXml from fetching external DTDs or entities that
                // the file refers to.
                _xmlDocRoot.XmlResolver = null;
                try
                {
                    _xmlDocRoot.LoadXml(xml);
                }
                catch (Exception err)
                {
                    Globals.logger.Error(err);
                }

                // Expects the structure configuration/applicationSettings/NordaRio.NordaRio, the
                // layout .NET application settings use in a .config file.
                XmlNode _xmlNode = _xmlDocRoot.SelectSingleNode("configuration").SelectSingleNode("applicationSettings").SelectSingleNode("NordaRio.NordaRio");
                Console.WriteLine(_xmlNode);
                //遍历读取appdSettings的节点

                try
                {
                    foreach (XmlNode _node in _xmlNode)
                    {
                        // The setting name is matched without regard to case, so "softname" and
                        // "SoftName" both match. Anything that throws while reading attributes or
                        // children is logged and turns into null.
                        if (_node.Name == "setting" && _node.Attributes["name"].Value.ToLower() == "SoftName".ToLower())
                        {
                            // Only the first child of the matching setting is examined. For
                            // <setting name="SoftName"><value>X</value></setting> the result is
                            // "X". If the first child is anything other than <value>, the result
                            // is null.
                            foreach (XmlNode _value in _node)
                            {
                                if (_value.Name == "value")
                                {
                                    return _value.InnerText;
                                }
                                else
                                {
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                catch (Exception err)
                {
                    Pridevio.Entities.Globals.logger.Error(err.ToString());
                    return null;
                }
            }
            else
            {
                return null;
            }

            return null;
        }
        #endregion

        #region +++++++++++++++++++ 制作key或者维护 start ++++++++++++++++++++

        /// <summary>
        /// Each Load_* method opens its service page through Load_Browser.
        /// </summary>
        internal void Load_NewHandle()
        {
            Load_Browser(newhandle);
        }
        internal void Load_Renewal()
        {
            Load_Browser(renewal);
        }
        internal void Load_Alter()
        {
            Load_Browser(alter);
        }
        internal void Load_Unlock()
        {
            Load_Browser(unlock);
        }
        internal void Load_More()
        {
            Load_Browser(more);
        }
        #endregion

        #region +++++++++ 方法   ++++++++++++++++++++++
        /// <summary>
        /// Needs the PIN in UC_KeyInfo.KeyPin. Only null is rejected, so an empty PIN is still
        /// passed on. The slot, which may be null, is kept in UC_KeyInfo.slot so that
        /// GetSlotTokenID can reuse it.
        /// </summary>
        internal Pkcs11Slot GetSlot()
        {
            Pkcs11Slot slot = null;
            if (UC_KeyInfo.KeyPin == null)
            {
                Pridevio.Entities.Globals.logger.Error("电子签章密码为空，程序没存储下来");
                return null;
            }

            slot = new Pridevio.Utils.PRIDEVIOServices().GetSelectedSlot(UC_KeyInfo.KeyPin);
            UC_KeyInfo.slot = slot;
            return slot;
        }

        /// <summary>
        /// 获取slot
        /// </summary>
        /// <returns></returns>
        internal Pkcs11Slot GetSlot(string LoadSecond)
        {
            Pkcs11Slot slot = null;
            if (UC_KeyInfo.KeyPin == null)
            {
                Pridevio.Entities.Globals.logger.Error("电子签章密码为空，程序没存储下来");
                return null;
            }

            // Same as GetSlot() except that it uses the GetSelectedSlot overload that also reports
            // a CKR code and a Base64 certificate list. The slot is logged and stored in
            // UC_KeyInfo.slot.
            UTCServices services = new UTCServices();
            CKR ckr = (CKR)1000;
            List<string> certListEncodeBase64;
            slot = services.GetSelectedSlot(UC_KeyInfo.KeyPin, out ckr, out certListEncodeBase64);
            Pridevio.Entities.Globals.logger.Error("已经获取到slot"+ slot);
            UC_KeyInfo.slot = slot;
            return slot;
        }

        /// <summary>
        /// 加载浏览器
        /// </summary>
        internal void Load_Browser(string url)
        {
            // Passing an address to Process.Start relies on shell execution, which hands it to the
            // default browser.
            Process.Start(url);//调用浏览器的方法
        }
        #endregion

        /// <summary>
        /// 根据得到的信息返回getURL
        /// </summary>
        /// <returns></returns>
        internal static string GetUrl(string keyCode)
        {
            // keyCode has the form "old|new". Element 0 becomes UTCBPCURL.pOldCode and element 1
            // becomes UTCBPCURL.pCode, and empty parts are left out. For example, "A1|B2" gives
            // "…/queryplatform?{pOldCode}=A1&{pCode}=B2", while "|B2" gives "…?{pCode}=B2". The
            // EndsWith("?") test decides whether a '&' is needed.
            if (string.IsNullOrEmpty(keyCode))
            {
                return string.Empty;
            }
            string url = string.Empty;
            string queryCode = keyCode.Split(new char[] { '|' })[1];
            string oldqueryCode = keyCode.Split(new char[] { '|' })[0];
            url = PriveDor.PriveDor.Default.HostName + "/utcbpc/project/queryplatform?";
            try
            {
                if (!string.IsNullOrEmpty(oldqueryCode))
                {
                    url += UTCBPCURL.pOldCode + "=" + oldqueryCode+"";

                }
                if (!string.IsNullOrEmpty(queryCode))
                {
                    if (url.EndsWith("?"))
                    {
                        url += UTCBPCURL.pCode + "=" + queryCode;
                    }
                    else
                    {
                        url += @"&" + UTCBPCURL.pCode + "=" + queryCode;
                    }
                }
            }
            catch (Exception _err)
            {
                Globals.logger.Error("访问后台查询数据出现异常：" + _err);
            }
            return url;
        }






        /// <summary>
        /// 获取proid
        /// </summary>
        /// <returns></returns>
        internal UtcEAuth GetAuth(out string res1, out Pkcs11Slot outslot, UtcEnums.InterFaceType inter = UtcEnums.InterFaceType.P11)
        {
            // res1 is "OK" on success and "-1" on any failure, and a result Code of "0" means
            // success. outslot is set only on the P11 path, by the finally block. It stays null
            // for SKF and for a cached result, because slot is never assigned on those paths.
            outslot = null;
            Pkcs11Slot slot = null;
            UTCServices utc = new UTCServices();
            if (inter == UtcEnums.InterFaceType.SKF)
            {
                try
                {
                    UtcEAuth _outResult = new UtcEAuth();
                    UtcResult _Result = Pridevio.Cores.PRIDEVIOAuth.GetProID_Skf(out _outResult);
                    if (!string.IsNullOrEmpty(_Result.Code) && _Result.Code.Equals("0"))
                    {
                        res1 = "OK";
                        return _outResult;
                    }
                    else
                    {
                        Globals.logger.Error(_Result.Message);
                        res1 = "-1";
                        return null;
                    }
                }
                catch (Exception err)
                {
                    Globals.logger.Error(err);
                    res1 = "-1";
                    return null;
                }
            }
            else
            {
                try
                {
                    // For this library the session is logged out and the library disposed before
                    // anything else, even when a cached authorization is then returned.
                    if (Pridevio.Utils.PRIDEVIOFn.AreLibraryCfca())
                    {
                        UTCServices.LogoutSlot();
                        UTCServices.DisposeLibrary();
                        // Authorization is cached per key under "UTCAuth" plus the key ID. Only a
                        // cache miss opens a slot with the PIN, and a success is stored with the
                        // value 8 passed to CacheUtil.Set.
                        var auth = Pridevio.Utils.CacheUtil.Get("UTCAuth" + UC_KeyInfo.KeyID);
                        if (auth == null || string.IsNullOrEmpty(auth.ToString()))
                        {
                            slot = utc.GetSelectedSlot(UC_KeyInfo.KeyPin);
                            // The new slot is also published in privedor.Service._selectedSlot, so
                            // other code that reads that field uses the same session.
                            privedor.Service._selectedSlot = slot;
                            UtcEAuth _outResult = new UtcEAuth();
                            UtcResult _Result = Pridevio.Cores.PRIDEVIOAuth.GetProIDNoLogOut(privedor.Service._selectedSlot, out _outResult);
                            if (!string.IsNullOrEmpty(_Result.Code) && _Result.Code.Equals("0"))
                            {
                                res1 = "OK";
                                Pridevio.Utils.CacheUtil.Set("UTCAuth" + UC_KeyInfo.KeyID, _outResult, 8);
                                return _outResult;
                            }
                            else
                            {
                                Globals.logger.Error(_Result.Message);
                                res1 = "-1";
                                return null;
                            }
                        }
                        else
                        {
                            res1 = "OK";
                            return (UtcEAuth)auth;
                        }
                    }
                    else
                    {
                        // An existing UtcEUkey.p11slot is reused. Otherwise GetSlot opens one with
                        // the stored PIN and records it in UC_KeyInfo.slot.
                        if (UtcEUkey.p11slot != null)
                        {
                            slot = UtcEUkey.p11slot;
                        }
                        else
                        {
                            slot = GetSlot();
                        }

                        UtcEAuth _outResult = new UtcEAuth();
                        if (slot != null)
                        {
                            UtcResult _Result = Pridevio.Cores.PRIDEVIOAuth.GetProIDNoLogOut(slot, out _outResult);
                            if (!string.IsNullOrEmpty(_Result.Code) && _Result.Code.Equals("0"))
                            {
                                res1 = "OK";
                                return _outResult;
                            }
                            else
                            {
                                Globals.logger.Error(_Result.Message);
                                res1 = "-1";
                                return null;
                            }
                        }
                        else
                        {
                            // When no slot can be opened, the stored UtcEUkey.KeyPin is cleared,
                            // so GetSeals can no longer fall back to it.
                            UtcEUkey.KeyPin = string.Empty;
                            res1 = "-1";
                            return null;
                        }
                    }
                }
                catch (Exception err)
                {
                    Globals.logger.Error(err);
                    res1 = "-1";
                    return null;
                }
                finally
                {
                    outslot = slot;
                }
            }
        }

        /// <summary>
        /// 获取证书
        /// </summary>
        /// <returns></returns>
        internal System.Security.Cryptography.X509Certificates.X509Certificate2Collection GetCerts(Pkcs11Slot slot)
        {
            // Lists the certificates on the given slot for every usage, not only for signing.
            return Pridevio.Cores.UTCert.GetAvailableCertList(slot, Pridevio.Entities.Enums.CertUsage.All);
        }
        /// <summary>
        /// 获取当前证书的slid
        /// </summary>
        /// <returns></returns>
        internal string GetSlotTokenID()
        {
            #region ================当前key的sn
            // Opens a slot lazily when none is cached. The token serial number is returned with
            // all NUL characters removed.
            if (UC_KeyInfo.slot == null)
            {
                Globals.logger.Error("slot为空需要重新获取一下");
                UC_KeyInfo.slot = Pridevio.Cores.UTCKey.GetPkcs11Slot();
            }
            Pkcs11Slot slot = UC_KeyInfo.slot;
            var tokenInfo = slot.ReadTokenInfo();
            return tokenInfo.SerialNumber.Replace("\0", "");
            #endregion
        }

        /// <summary>
        /// 获取印章
        /// </summary>
        /// <returns></returns>
        internal List<utc.UtcESeal> SealFN(utc.UtcResult seals)
        {
            // Turns the loosely typed Result into a seal list by serializing it to JSON and
            // deserializing it as List<UtcESeal>. A null Result or a failed conversion gives null,
            // and an empty JSON array gives an empty list.
            if (seals.Result == null)
            {
                return null;
            }
            else
            {
                List<UtcESeal> lst;
                object _sealvar = seals.Result;
                lst = new List<UtcESeal>();
                try
                {
                    lst = UTCFn.DeserializeJson<List<utc.UtcESeal>>(UTCFn.SerializeToJson(_sealvar));
                }
                catch (Exception _err)
                {
                    Globals.logger.Error(_err);
                    return null;
                }
                return lst;
            }
        }

        /// <summary>
        /// 获取seal方法
        /// </summary>
        /// <returns></returns>
        internal UtcResult GetSeals(Pkcs11Slot _selectedSlot, UtcEnums.InterFaceType face = UtcEnums.InterFaceType.P11)
        {
            // The PIN is taken from UC_KeyInfo first and UtcEUkey second. If both are empty, a new
            // UtcResult with nothing set is returned and no key access happens. On any exception
            // the caller also gets whatever _result held at that point.
            UtcResult _result = new UtcResult();
            string decryptMsg = UC_KeyInfo.KeyPin;
            if (string.IsNullOrEmpty(decryptMsg))
            {
                decryptMsg = Pridevio.Entities.UtcEUkey.KeyPin;
                if (string.IsNullOrEmpty(decryptMsg))
                {
                    Globals.logger.Error("登录失败,PIN为保存");
                    return _result;
                }
            }
            if (face == UtcEnums.InterFaceType.SKF)
            {
                try
                {

                    // The SKF branch also constructs ZalneLio with the P11 sign type.
                    Pridevio.Cores.ZalneLio eutcse = new Pridevio.Cores.ZalneLio(UtcEnums.SealSignType.P11);
                    _result = eutcse.GetSealImage_Skf(decryptMsg);
                    return _result;
                }
                catch (Exception err)
                {
                    Globals.logger.Error(err.ToString() + _result.Message);
                    return _result;
                }
            }
            else
            {
                try
                {
                    Pridevio.Cores.ZalneLio eutcse = new Pridevio.Cores.ZalneLio(UtcEnums.SealSignType.P11);
                    // For this library the passed slot is ignored: the library is reset and a
                    // fresh slot is opened with the PIN and published in
                    // privedor.Service._selectedSlot before the seal image is read.
                    if (Pridevio.Utils.PRIDEVIOFn.AreLibraryCfca())
                    {
                        UTCServices.LogoutSlot();
                        UTCServices.DisposeLibrary();
                        UTCServices utcser = new UTCServices();
                        _selectedSlot = utcser.GetSelectedSlot(decryptMsg);
                        privedor.Service._selectedSlot = _selectedSlot;
                        _result = eutcse.GetSealImageNoLogOut(decryptMsg, _selectedSlot, false);
                    }
                    else
                    {
                        _result = eutcse.GetSealImageNoLogOut(decryptMsg, _selectedSlot, false);
                    }
                    return _result;
                }
                catch (Exception err)
                {
                    Globals.logger.Error(err.ToString() + _result.Message);
                    return _result;
                }
            }
        }
        #region+++++++++++/ Get日志的时候获取当前key的信息 start ++++++++++++++++++
        /// <summary>
        /// Get日志的时候获取当前key的信息
        /// </summary>
        /// <returns></returns>
        internal PnDevice GetKeyDriverInfo()
        {
            // Looks only at the first USB device that UTCDriver reports. It checks whether that
            // device's driver library is usable and records VID, PID, library, availability, CSP
            // name and a Unix timestamp in UtcEUkey.Ware for GetCSP to read. Returns null when no
            // device is found or on any error.
            try
            {
                mutgetKeydriverinfo.WaitOne();
                mutgetKeydriverinfo.Reset();
                //获取key驱动
                UTCDriver api = new UTCDriver();
                List<PnDevice> pndevices = api.GetUsbDevices();
                if (pndevices == null || pndevices.Count == 0)
                {
                    return null;
                }

                PnDevice pendev = pndevices[0];

                //检查库的可用性
                bool result = api.CheckUKeyDriverIsAvailable(pendev.VID, pendev.PID, ref pendev.DriverDLL);
                pendev.DriverIsAvailbale = result;
                Pridevio.Entities.UtcEUkey.Ware = new Pridevio.Entities.UtcEWare()
                {
                    VID = pendev.VID,
                    PID = pendev.PID,
                    LibraryName = pendev.DriverDLL,
                    DriverIsAvailable = result,
                    CspName = UTCFn.ReadUtcekaciIniValue("VID_" + pendev.VID, "CSP_" + pendev.PID),
                    InitTime = UTConvert.ToUnixTime(DateTime.Now)
                };
                Globals.logger.Error("是否存储了数据：" + Pridevio.Entities.UtcEUkey.Ware.InitTime);
                return pendev;
            }
            catch (Exception err)
            {
                Globals.logger.Error(err);
                return null;
            }
            finally
            {
                mutgetKeydriverinfo.Set();
            }
        }
        #endregion

        #region ++++++++++ 判断当前ECP是多少版本==》10版本新插件  start +++++++++++++++++++
        public static bool IsECP20Client(string ver)
        {
            Version fileVersion = new Version(ver);
            if (fileVersion.Major == 10)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        #endregion

        #region ================ 检查谷歌插件是否已经安装    start ============
        /// <summary>
        /// 检查谷歌插件是否已经安装
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        internal static bool IsChromeInstall(out string version)
        {
            // Looks for chrome.exe in the per-user install first, then in the 32-bit Program
            // Files. The last path is used without an existence check. A missing file makes
            // GetVersionInfo throw, and the catch turns that into false with an empty version.
            version = string.Empty;
            string fetchPath = string.Empty;
            try
            {
                string path0 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\Application\chrome.exe";
                string path1 = Environment.GetEnvironmentVariable("ProgramFiles") + @"\Google\Chrome\Application\chrome.exe";
                if (!path1.Contains("Program Files (x86)") && path1.Contains("Program Files"))
                {
                    path1 = path1.Replace("Program Files", "Program Files (x86)");
                }
                if (File.Exists(path0))
                {
                    fetchPath = path0;
                }
                else if (File.Exists(path1))
                {
                    fetchPath = path1;
                }
                else
                {
                    fetchPath = Environment.GetEnvironmentVariable("ProgramFiles").Replace("Program Files (x86)", "Program Files") + @"\Google\Chrome\Application\chrome.exe";
                }
                version = GetEXEVersion(fetchPath);
                if (string.IsNullOrEmpty(version))
                {
                    return false;
                }
                // A version below 71 gives false while version still holds the number found. For
                // example, "70.0.3538.110" gives false and "120.0.6099.130" gives true.
                if (IsLowerChrome(version))
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
            catch
            {
                version = "";
                return false;
            }

        }
        private static string GetEXEVersion(string path)
        {
            string DesAC = string.Empty;

            // FileVersion is null when the executable has no version resource, and IsChromeInstall
            // then reports false.
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;

        }


        #endregion


        #region ==================是否是71以下版本的谷歌===============
        /// <summary>
        /// Compares only the major component. For example, "70.9" gives true and "71.0" gives
        /// false. The string must parse as a Version of at least two parts.
        /// </summary>
        internal static bool IsLowerChrome(string ver)
        {

            Version fileVersion = new Version(ver);
            if (fileVersion.Major < 71)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        #endregion
        #region ================= 全局统一提示=======================
        internal static void TipTool(System.Windows.Forms.Control trl, string text)
        {
            // Delays are in milliseconds: the tip appears after 500 ms and stays for 5 s.
            // ShowAlways lets it show while the form is inactive. Each call creates a new ToolTip
            // for the control.
            ToolTip tooltip = new ToolTip();
            tooltip.AutoPopDelay = 5000;
            tooltip.InitialDelay = 500;
            tooltip.ReshowDelay = 500;
            tooltip.ShowAlways = true;
            tooltip.SetToolTip(trl, text);
        }

        #endregion

        #region ================ runkeydriver的方法 调用服务去重启服务 只能实现单个key启动==============
        /// <summary>
        /// true means only that the shell accepted the start request, not that the driver is
        /// running. Any exception, such as a missing file, gives false.
        /// </summary>
        internal static bool RunKeyDriver(string keyexe)
        {
            try
            {
                ProcessStartInfo Info = new ProcessStartInfo();
                Info.UseShellExecute = true;
                Info.FileName = keyexe;
                System.Diagnostics.Process.Start(Info);

                return true;
            }
            catch
            {


            }
            return false;
        }
        #endregion

    }
    /// <summary>
    /// 为panel增加滚轮滚动的效果
    /// </summary>
    class PanelScrollHelper
    {
        /// <summary>
        /// 为panel增加滚轮滚动的效果
        /// </summary>
        /// <param name="panel"></param>
        public static void InitializePanelScroll(Panel panel)
        {
            // Clicking the panel itself gives it focus so that the mouse wheel scrolls it. The
            // recursive overload then wires the same behaviour into the panel's children.
            panel.Click += (object obj, EventArgs arg) =>
            {
                panel.Select();
            };
            PanelScrollHelper.InitializePanelScroll(panel, panel);

        }

        /// <summary>
        /// 容器内控件获得焦点事件
        /// </summary>
        /// <param name="container"></param>
        /// <param name="panelRoot"></param>
        private static void InitializePanelScroll(Control container, Control panelRoot)
        {
            // Container controls pass their clicks to panelRoot and are searched recursively.
            // Labels cannot take focus, so they only forward the click. Other controls are left
            // alone, and only controls present at the time of the call are wired.
            foreach (Control ctl in container.Controls)
            {
                if (ctl is Panel
                    || ctl is GroupBox
                    || ctl is SplitContainer
                    || ctl is TabControl
                    || ctl is UserControl)
                {
                    ctl.Click += (object obj, EventArgs arg) =>
                    {
                        panelRoot.Select();
                    };
                    PanelScrollHelper.InitializePanelScroll(ctl, panelRoot);
                }
                else if (ctl is Label)
                {
                    ctl.Click += (object obj, EventArgs arg) =>
                    {
                        panelRoot.Select();
                    };
                }
            }
        }
    }
    /// <summary>
    /// Watches WMI for USB controller-device creation and deletion and raises UkeyInsertEvent and
    /// UkeyPlugEvent. Nothing is watched until startmonitor has been called.
    /// </summary>
    public class USBEvent
    {
        //db1s监听usb的插拔
        private ManagementEventWatcher insertWatcher;

        private ManagementEventWatcher removeWatcher;

        ManualResetEvent mut = new ManualResetEvent(true);

        /// <summary>
        /// The three counters act as toggles, one per handler. After a handled event the counter is
        /// 1, so the next event resets it to 0 and returns early. For events 1, 2 and 3 the pattern
        /// is handled, skipped, handled.
        /// </summary>
        private byte EventRunCnt = 0;


        private byte InsertEventCnt = 0;

        private byte PlugEventCnt = 0;

        object lockobj = new object();


        #region 插入释放


        /// <summary>
        /// 收到插入事件
        /// </summary>
        public event UkeyHandler UkeyInsertEvent;


        /// <summary>
        /// 收到拔出事件
        /// </summary>
        public event UkeyHandler UkeyPlugEvent;

        /// <summary>
        /// 收到变化事件
        /// </summary>
        public event UkeyHandler UkeyChangedEvent;
        #endregion

        /// <summary>
        /// Win32 ini reader. It copies the value of key lpKeyName in section lpAppName of
        /// lpFileName into the buffer, or lpDefault when the key is missing.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);
        /// <summary>
        /// Returns null for an empty path, a missing file or an empty value. Spaces are removed and
        /// the value is split on {" and "}. For example, {"A"} {"B"} becomes ["A","B"]. Values
        /// longer than the 255-character buffer are cut off.
        /// </summary>
        private static string[] readProfile(string configstr, string keyStr, string path)
        {
            if (path.Length == 0)
                return null;
            System.Text.StringBuilder strbd = new System.Text.StringBuilder(256);
            string[] szarr = null;
            if (System.IO.File.Exists(path))
            {
                GetPrivateProfileString(configstr, keyStr, "", strbd, 255, path);
                if (strbd.Length > 0)
                {
                    string[] readCfggrp = strbd.ToString().Replace(" ", "").Split(new string[] { "{\"", "\"}" }, System.StringSplitOptions.RemoveEmptyEntries);
                    szarr = readCfggrp;
                }
            }


            return szarr;
        }


        #region  USB0设备监听功能  start ++++++++++++++++++
        /// <summary>
        /// 开始监听
        /// </summary>
        public void startmonitor()
        {
            // The one-second interval becomes the WITHIN clause, so WMI polls for changes at most
            // once a second.
            AddUSBEventWatcher(USBCreationEventHandler, USBDeletionEventHandler, new TimeSpan(0, 0, 1));
        }

        /// <summary>
        /// 检测到电子钥匙插入时出发的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void USBCreationEventHandler(object sender, EventArrivedEventArgs e)

        {
            try
            {
                // Every second insertion notification is skipped; see the counter fields.
                if (InsertEventCnt > 0)
                {
                    InsertEventCnt = 0;
                    return;
                }
                lock (lockobj)
                {
                    InsertEventCnt++;
                    // The insert watcher only queries __InstanceCreationEvent, so this check
                    // passes for every event it delivers.
                    if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                    {
                        UkeyInsertEvent();
                    }
                }
            }
            catch (Exception _err)
            {
                utc.Globals.logger.Error(_err);
            }
        }


        private void USBDeletionEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                if (PlugEventCnt > 0)
                {
                    PlugEventCnt = 0;
                    return;
                }
                lock (lockobj)
                {
                    PlugEventCnt++;
                    if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                    {
                        UkeyPlugEvent();

                        // The inserted flag is cleared only after the removal subscribers have
                        // run.
                        UC_KeyInfo.IsInsertKey = false;
                    }
                }
            }
            catch (Exception _err)
            {
                utc.Globals.logger.Error(_err);
            }
        }

        /// <summary>
        /// Combined handler. A creation raises the insert event and then confirms the key through
        /// GetKeyCount. A deletion raises the removal event and warns when the USB device count
        /// differs from the count recorded at insertion. Any other event class raises
        /// UkeyChangedEvent.
        /// </summary>
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                if (EventRunCnt > 0)
                {
                    EventRunCnt = 0;
                    return;
                }
                lock (lockobj)
                {
                    EventRunCnt++;
                    if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                    {
                        UkeyInsertEvent();

                        #region--/  检查是否能获取到秘钥个数 这个方法最权威 但是返回的JSON不好获取  start --/
                        try
                        {


                            privedor.Service _uservice = new privedor.Service();
                            string _jsoncount = _uservice.GetKeyCount();
                            Result result = UTCFn.DeserializeJson<Result>(_jsoncount);
                            // The key counts as present when the JSON code is "0" or the reply
                            // mentions "Unable to load library". In that case any error form is
                            // closed and IsInsertKey is set.
                            if ("0".Equals(result.Code) || _jsoncount.Contains("Unable to load library"))
                            {
                                UTCService.CloseErrorForm();
                                UC_KeyInfo.IsInsertKey = true;
                            }


                        }
                        catch (Exception _err)
                        {
                            Globals.logger.Error(_err);
                        }
                        #endregion
                    }
                    else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                    {
                        UkeyPlugEvent();


                        #region++/ 这个方法不是权威的，当拔掉了key之后判断当前某个设备个数  start +++++++++++++++++
                        if (UC_KeyInfo.IsInsertKey)
                        {
                            try
                            {
                                UTCDriver api = new UTCDriver();
                                List<PnDevice> _listKeys = api.GetUsbDevices();
                                // The current number of USB devices is compared with
                                // UC_KeyInfo.InsertCount, the count recorded while the key was
                                // marked inserted.
                                if (_listKeys.Count != UC_KeyInfo.InsertCount)
                                {
                                    // Cleared only when the key itself went, so another device's
                                    // removal leaves it marked and pulling the key later still warns.
                                    UC_KeyInfo.IsInsertKey = false;
                                    // The warning runs on a background thread, so the WMI callback
                                    // returns at once and the thread does not keep the process
                                    // alive.
                                    System.Threading.Thread _thread = new System.Threading.Thread(new System.Threading.ThreadStart(PopKeyPlug));
                                    _thread.IsBackground = true;
                                    _thread.Start();
                                }
                            }
                            catch (Exception _err)
                            {
                                Pridevio.Entities.Globals.logger.Error(_err);
                            }

                        }
                        #endregion
                    }
                    else
                    {
                        UkeyChangedEvent();
                    }
                }
            }
            catch (Exception _err)
            {
                utc.Globals.logger.Error(_err);
            }
        }

        /// <summary>
        /// 当拔掉key之后给不可用提示
        /// </summary>
        internal void PopKeyPlug()
        {
            // Clears the inserted flag, disposes the singleton service form if there is one, and
            // shows a tray balloon warning from UTC_MainForm.mini_noti. Errors are logged, not
            // thrown.
            try
            {
                UC_KeyInfo.IsInsertKey = false;
                if (UTCService.FrmSingleton != null)
                {
                    UTCService.FrmSingleton.Dispose();
                }
                UTC_MainForm.mini_noti.ShowBalloonTip(500, "提醒", "电子签章已拔出", ToolTipIcon.Warning);
            }
            catch (Exception _err)
            {
                Pridevio.Entities.Globals.logger.Error("弹出对话框的时候报错：" + _err);
            }

        }

        /// <summary>
        /// Both watchers share one root\CIMV2 scope and run WQL such as "SELECT * FROM
        /// __InstanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_USBControllerDevice'".
        /// A null handler skips its watcher. An exception is logged, and a watcher already started
        /// before it keeps running.
        /// </summary>
        private void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                System.Management.ManagementScope ms = new ManagementScope(@"root\CIMV2");
                // EnablePrivileges turns on the caller's available privileges for the WMI
                // connection.
                ms.Options.EnablePrivileges = true;

                if (usbInsertHandler != null)
                {
                    //检测到创建事件后调用的方法
                    insertWatcher = new ManagementEventWatcher(ms, new WqlEventQuery("__InstanceCreationEvent", withinInterval, @"TargetInstance isa 'Win32_USBControllerDevice'"));
                    // Watchers raise EventArrived on a WMI thread, not on the UI thread, so
                    // subscribers must marshal any UI work.
                    insertWatcher.EventArrived += new EventArrivedEventHandler(usbInsertHandler);
                    insertWatcher.Start();

                }
                if (usbRemoveHandler != null)
                {
                    //检测到删除事件后调用的方法

                    removeWatcher = new ManagementEventWatcher(ms, new WqlEventQuery("__InstanceDeletionEvent", withinInterval, @"TargetInstance isa 'Win32_USBControllerDevice'"));
                    removeWatcher.EventArrived += new EventArrivedEventHandler(usbRemoveHandler);
                    removeWatcher.Start();

                }

            }
            catch (Exception _err)
            {
                utc.Globals.logger.Error(_err);
            }

        }



        #endregion+++++++++++++++++++++++++++++++++++++++++++++

        #region 插入释放
        /// <summary>
        /// inserted 掉线
        /// </summary>
        public delegate void UkeyHandler();

        #endregion
    }
}
