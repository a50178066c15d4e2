/*
 * Finds the USB security key attached to the machine, resolves a driver download URL for it, and
 * checks whether that key's driver files and CSP registration are installed. GetPnDevices queries
 * WMI for USB plug-and-play entities and parses a VID and PID out of each device ID. GetUsbDevices
 * narrows that list to the VID and PID strings read from the EKeyDriver section of the ini config.
 * Two GetDriverDownLoadUrl overloads first use a URL already held on UtcEUkey.Ware; all three then
 * fetch the driver list from UECfgs.HostUrl and pick the entry whose VID and PID both equal the
 * device's. CheckUKeyDriverIsAvailable reads per-vendor ini entries naming the required DLLs and
 * an optional CSP, and relies on IsRegeditProviderExist for the registry check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using ZalneLio.Utils.Entitys;
using System.Management;
using Pridevio.Entities;
using Microsoft.Win32;
using Pridevio.Utils;
using System.Text.RegularExpressions;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace TalreRex
{
    /// <summary>
    /// Has no instance fields, so the methods can be called in any order; every call reads WMI, the
    /// ini config, the registry, UtcEUkey.Ware or the server afresh.
    /// </summary>
    public class UTCDriver
    {
        /// <summary>
        /// 获取指定类型的设备
        /// </summary>
        /// <param name="classGuid"></param>
        /// <returns></returns>
        private List<PnDevice> GetPnDevices(Guid classGuid)
        {
            List<PnDevice> devices = new List<PnDevice>();
            // The LIKE 'USB%' filter keeps only entities whose PNPDeviceID starts with USB; when
            // classGuid is Guid.Empty no class filter is added, so every USB entity is returned.
            string sql = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB%' ";
            if (classGuid != Guid.Empty)
            {
                // Format "B" writes the GUID inside braces, the form used to compare against the
                // ClassGuid property.
                sql += " AND ClassGuid='" + classGuid.ToString("B") + "'";
            }
            //查询系统中即插即用设备
            ManagementObjectCollection sysPns = new ManagementObjectSearcher(sql).Get();
            if (sysPns != null)
            {
                //遍历所有数据集
                foreach (ManagementObject o in sysPns)
                {
                    // The try wraps each device on its own, so one entity that fails to parse is
                    // logged and skipped while the remaining ones are still collected.
                    try
                    {
                        string pnPDeviceID = o["PNPDeviceID"] as string;
                        // IDs without a VID_xxxx&PID_xxxx pair (at least four characters each) are
                        // dropped without any log entry.
                        Match match = Regex.Match(pnPDeviceID, @"VID_[0-9|A-F]{4,}&PID_[0-9|A-F]{4,}");
                        if (match.Success)
                        {
                            // Splitting on & gives the two halves, and Substring(4) removes the
                            // VID_ and PID_ prefixes; e.g. VID_1234&PID_ABCD gives VID 1234 and
                            // PID ABCD.
                            string[] matches = match.Value.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                            PnDevice pn = new PnDevice();
                            pn.PNPDeviceID = pnPDeviceID;
                            pn.Name = o["Name"] as string;
                            pn.Description = o["Description"] as string;
                            pn.Service = o["Service"] as string;
                            pn.Status = o["Status"] as string;
                            pn.VID = matches[0].Substring(4);
                            pn.PID = matches[1].Substring(4);
                            // Some entities have no ClassGuid; the field keeps its default value
                            // for those.
                            if (o.GetPropertyValue("ClassGuid") != null)
                            {
                                pn.ClassGuid = new Guid(o["ClassGuid"] as string);
                            }
                            devices.Add(pn);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.logger.Error("获取USB设备异常：" + ex.Message);
                    }
                }
            }
            return devices;
        }
        /// <summary>
        /// 获取USB设备
        /// </summary>
        /// <returns></returns>
        internal List<PnDevice> GetUsbDevices()
        {
            // Both values are kept as raw strings; the filter below tests them with
            // string.Contains, so their list format is never split or parsed.
            string vids = UTCFn.ReadUtcekaciIniValue("EKeyDriver", "vids");
            string pids = UTCFn.ReadUtcekaciIniValue("EKeyDriver", "pids");

            // Missing config returns null rather than an empty list, so callers must check for
            // null.
            if (string.IsNullOrEmpty(vids) || string.IsNullOrEmpty(pids))
            {
                Globals.logger.Error("GetUsbDevices:读取配置文件失败");
                return null;
            }
            
            List<PnDevice> pnDevices = GetPnDevices(Guid.Empty);
            
            if (pnDevices != null && pnDevices.Count > 0)
            {
                // Contains is a substring test, e.g. a device VID of 1234 matches a vids value of
                // 1234,5678. The result can be an empty list when no device matches.
                return pnDevices.FindAll(p => vids.Contains(p.VID) && pids.Contains(p.PID));
            }
            // Null is also returned when no USB device carrying a VID/PID was found.
            return null;
        }


        /// <summary>
        /// 获得厂商网站上对应驱动的下载地址
        /// </summary>
        /// <returns></returns>
        public string GetDriverDownLoadUrl()
        {
            string stKeyDvr = string.Empty;
            string u_vid ="";
            string u_pid = "";
            try
            {
                // Values on Ware take precedence: a non-empty DriverUrl is returned without a
                // device scan or any network call.
                if (UtcEUkey.Ware != null)
                {
                    stKeyDvr = UtcEUkey.Ware.DriverUrl;
                    u_vid = UtcEUkey.Ware.VID;
                    u_pid = UtcEUkey.Ware.PID;
                }

                if (!string.IsNullOrEmpty(stKeyDvr))
                {
                    return stKeyDvr;
                }
                

                // The USB scan runs only when Ware supplied no PID; the first matching USB device
                // then provides both VID and PID, and finding none ends with an empty string.
                if(string.IsNullOrEmpty(u_pid)){
                    List<PnDevice> usbDevices = GetUsbDevices();
                    if (usbDevices != null && usbDevices.Count > 0)
                    {
                        PnDevice dev = usbDevices[0];
                        u_vid = dev.VID;
                        u_pid = dev.PID;
                    }else{
                        return string.Empty;
                    }
                }
                using (WebClient Client = new WebClient())
                {
                    string url = UECfgs.HostUrl + "/utcbpc/daemon/getKeyDriverDownloadUrl";
                    string getDriverListResultText = Client.DownloadString(url);
                    // The response's Data list of PnDevice records is searched locally rather than
                    // being filtered by the server.
                    var getDriverListResult = JsonConvert.DeserializeObject<EResp<PnDevice>>(getDriverListResultText);
                    // Code 0 counts as success; a null response or any other code falls through to
                    // an empty string.
                    if (getDriverListResult != null && getDriverListResult.Code == 0)
                    {
                        //查找使用的驱动U盾驱动
                        PnDevice device = getDriverListResult.Data.Find(f => f.VID == u_vid && f.PID == u_pid);
                        if (device != null)
                        {
                            return device.DriverUrl;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the try (network, JSON, config or device scan) is logged and
                // turned into an empty string, so this overload does not throw.
                Globals.logger.Error(ex);
                stKeyDvr = string.Empty;
            }
            return string.Empty;
        }


        /// <summary>
        /// Performs the same lookup for a device list supplied by the caller; unlike the
        /// parameterless overload, errors from the download or parsing are not caught here and
        /// reach the caller.
        /// </summary>
        public string GetDriverDownLoadUrl(List<PnDevice> PnDevices)
        {
            string stKeyDvr = string.Empty;
            // A null Ware throws here and is caught, leaving an empty URL so that the server
            // lookup runs instead.
            try
            {
                stKeyDvr = UtcEUkey.Ware.DriverUrl;
            }
            catch (Exception)
            {
                stKeyDvr = string.Empty;
            }

            if (!string.IsNullOrEmpty(stKeyDvr))
            {
                return stKeyDvr;
            }

            // An empty device list returns before any network call is made.
            if (PnDevices.Count == 0)
            {
                return string.Empty;
            }
            EResp<PnDevice> getDriverListResult;
            using (WebClient Client = new WebClient())
            {
                string url = UECfgs.HostUrl + "/utcbpc/daemon/getKeyDriverDownloadUrl";
                string getDriverListResultText = Client.DownloadString(url);
                getDriverListResult = JsonUtil.Deserialize<EResp<PnDevice>>(getDriverListResultText);
            }
            if (getDriverListResult != null && getDriverListResult.Code == 0)
            {
                // Devices are tried in list order, and the first one with a server entry wins;
                // e.g. if devices A and B both have entries, A's URL is returned.
                foreach (PnDevice pn in PnDevices)
                {
                    //查找使用的驱动U盾驱动
                    PnDevice device = getDriverListResult.Data.Find(f => f.VID == pn.VID && f.PID == pn.PID);
                    if (device != null)
                    {
                        return device.DriverUrl;
                    }
                }
            }
            return string.Empty;
        }



        /// <summary>
        /// Ignores Ware and looks up the given vid and pid directly; network and parsing errors are
        /// not caught here.
        /// </summary>
        public string GetDriverDownLoadUrl(string vid, string pid)
        {
            // This check only requires that some USB device with a VID/PID is attached, not that
            // it matches vid and pid.
            if (GetPnDevices(Guid.Empty).Count == 0)
            {
                return string.Empty;
            }
            EResp<PnDevice> getDriverListResult;
            using (WebClient Client = new WebClient())
            {
                string url = UECfgs.HostUrl + "/utcbpc/daemon/getKeyDriverDownloadUrl";
                string getDriverListResultText = Client.DownloadString(url);
                getDriverListResult = JsonConvert.DeserializeObject<EResp<PnDevice>>(getDriverListResultText);
            }
            if (getDriverListResult != null && getDriverListResult.Code == 0)
            {
                PnDevice device = getDriverListResult.Data.Find(f => f.VID == vid && f.PID == pid);
                if (device != null)
                {
                    return device.DriverUrl;
                }
            }
            return string.Empty;
        }



        /// <summary>
        /// 下载U盾驱动
        /// </summary>
        private void DownloadUKeyDriver()
        {
            using (WebClient Client = new WebClient())
            {

            }
        }
        /// <summary>
        /// 检查驱动是否可用
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="p11Dll"></param>
        /// <returns></returns>
        public bool CheckUKeyDriverIsAvailable(string vid,string pid,ref string p11Dll)
        {
            // Entries are stored per vendor: section VID_<vid>, key DLL_<pid>; e.g. vid 1234 and
            // pid ABCD read key DLL_ABCD from section VID_1234. A missing entry means the driver
            // counts as unavailable.
            string dll_pid = UTCFn.ReadUtcekaciIniValue("VID_" + vid, "DLL_" + pid);
            if(string.IsNullOrEmpty(dll_pid)){
                return false;
            }
            string sysFolder = Environment.SystemDirectory;
            // The value is a |-separated list of DLL file names that must be present in the system
            // directory.
            string[] dlls = dll_pid.Split(new string[] { "|"}, StringSplitOptions.RemoveEmptyEntries);
            if (dlls != null && dlls.Length > 0)
            {
                // p11Dll is set to the first DLL's full path before the existence checks, so the
                // ref argument can be overwritten even when the method then returns false.
                p11Dll = Path.Combine(sysFolder, dlls[0]);
                //检查设备DLL是否均已经存在
                foreach (var d in dlls)
                {
                    // Every listed file must exist, and a single missing one returns false; e.g.
                    // a.dll|b.dll needs both files in the system directory.
                    if (!File.Exists(Path.Combine(sysFolder, d)))
                    {
                        return false;
                    }
                }
            }
            // The CSP entry is optional: without it the DLL check alone decides the result, and
            // with it the named provider must also be registered.
            string csp = UTCFn.ReadUtcekaciIniValue("VID_" + vid, "CSP_" + pid);
            if (string.IsNullOrEmpty(csp))
            {
                return true;
            }
            if (!IsRegeditProviderExist(csp))
            {
                return false;
            }
            return true;
        }

        private bool CheckUKeyDriverIsAvailableForLongmai(string pid)
        {
            switch (pid)
            {
                case "E618":
                    {
                        // For PID E618 the named CSP provider must be registered and all five
                        // listed files must exist in the system directory.
                        if (!IsRegeditProviderExist("Longmai mToken GM3000 CSP V1.1"))
                        {
                            return false;
                        }
                        string sysFolder = Environment.SystemDirectory;
                        string[] fileName = new string[] { "GM3000CFCACSP.dll", "GM3000CFCACSP_s.dll", "GM3000CFCA.CHS.dll", "GM3000CFCA.EN.dll", "GM3000CFCACSP.sig" };
                        foreach (var v in fileName)
                        {
                            if (!File.Exists(Path.Combine(sysFolder, v)))
                            {
                                return false;
                            }
                        }
                    }
                    break;
                case "E6182":
                    {
                    }
                    break;
            }
            return false;
        }

        private bool IsRegeditProviderExist(string csp)
        {
            // The provider name is appended to the HKLM Cryptography Defaults Provider path; a
            // provider counts as present only when that key exists and has an Image Path value.
            using (RegistryKey local = Registry.LocalMachine)
            {
                RegistryKey key1 = local.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography\\Defaults\\Provider\\" + csp);
                if (key1 == null)
                {
                    return false;
                }
                else if (key1.GetValue("Image Path") == null)
                {
                    return false;
                }
                return true;
            }
        }
  
    }
}
