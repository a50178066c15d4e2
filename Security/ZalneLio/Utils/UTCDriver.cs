/*
 * Finds attached USB devices through the WMI class Win32_PnPEntity, takes their vendor and product
 * IDs from the PNP device ID, and filters them against ID lists read from an ini file. It resolves
 * a driver download URL, first from configuration and then from a server list matched by VID and
 * PID. It also checks whether a key driver is installed by testing for DLLs in the system
 * directory and for a CSP provider entry in the registry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Management;
using Globals = Pridevio.Entities.Globals;

namespace ZalneLio.Utils
{
    public class UTCDriver
    {
        #region 获取USB设备
        /// <summary>
        /// Returns every USB PnP device whose ID contains a VID/PID pair. Guid.Empty means devices
        /// are not filtered by class.
        /// </summary>
        private List<Entitys.PnDevice> GetPnDevices(Guid classGuid)
        {
            List<Entitys.PnDevice> lst = new List<Entitys.PnDevice>();    
            string str1 = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB%' ";
            // The "B" format wraps the GUID in braces, for example
            // "{00000000-0000-0000-0000-000000000000}".
            if (classGuid != Guid.Empty)
                str1 += " AND ClassGuid='" + classGuid.ToString("B") + "'";
            ManagementObjectCollection moc = new ManagementObjectSearcher(str1).Get();
            if (moc != null)
            {
                foreach (ManagementObject mo in moc)
                {
                    // Each device is parsed inside its own try block, so one bad entry is logged
                    // and the rest are still collected.
                    try
                    {
                        var pnDeviceId = mo["PNPDeviceID"] as string;
                        // Only uppercase hex digits are matched. Example:
                        // "USB\VID_1234&PID_ABCD\6&1" matches "VID_1234&PID_ABCD", which splits
                        // into "VID_1234" and "PID_ABCD", and Substring(4) then gives "1234" and
                        // "ABCD".
                        var match = System.Text.RegularExpressions.Regex.Match(pnDeviceId, @"VID_[0-9|A-F]{4,}&PID_[0-9|A-F]{4,}");
                        if (match.Success)
                        {
                            var strArr = match.Value.Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                            var pnDevice = new Entitys.PnDevice()
                            {
                                PNPDeviceID = pnDeviceId,
                                Name = mo["Name"] as string,
                                Description = mo["Description"] as string,
                                Service = mo["Service"] as string,
                                Status = mo["Status"] as string,
                                VID = strArr[0].Substring(4),
                                PID = strArr[1].Substring(4),
                            };
                            // ClassGuid can be missing, and in that case the property keeps its
                            // default.
                            if (mo.GetPropertyValue("ClassGuid") != null)
                                pnDevice.ClassGuid = new Guid(mo["ClassGuid"] as string);
                            lst.Add(pnDevice);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.logger.Error("获取USB设备异常：" + ex.Message);
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// 获取USB设备，注意需异步调用
        /// </summary>
        /// <returns></returns>
        internal List<Entitys.PnDevice> GetUsbDevices()
        {
            //先取配置文件
            var vids = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue("EKeyDriver", "vids");
            // Both values are plain strings, and the filter below tests with string.Contains. A
            // device therefore passes if its VID text appears anywhere in vids and its PID text
            // anywhere in pids, for example "1234" within "1234|5678".
            var pids = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue("EKeyDriver", "pids");
            if (string.IsNullOrEmpty(vids) || string.IsNullOrEmpty(pids))
            {
                Globals.logger.Error("GetUsbDevices:读取配置文件失败");
            }
            else 
            {
                var lst = GetPnDevices(Guid.Empty);
                // This block is reached only when both config values were found and at least one
                // USB device is attached.
                if (lst != null && lst.Count > 0)
                    return lst.FindAll(p =>
                        vids.Contains(p.VID) && pids.Contains(p.PID)
                    );
            }

            // Null is returned both when the config is missing and when no USB device is attached.
            // A found but non-matching set returns an empty list instead.
            return null;
        }

        public string GetDriverDownLoadUrl()
        {
            // Lookup order: the configured DriverUrl first; if reading it throws, that is logged
            // and treated as absent; then the server list, used only if a USB device is attached.
            // The first attached device with a matching VID and PID wins.
            string drurl = string.Empty;
            //先取配置文件里的驱动路径
            try
            {
                drurl = Pridevio.Entities.UtcEUkey.Ware.DriverUrl;
            }
            catch (Exception ex)
            { 
                Globals.logger.Error(ex);
                drurl = string.Empty;
            }
            if (!string.IsNullOrEmpty(drurl))
            {
                return drurl;
            }
            //没有的话再从服务器取
            //先取出已经插入的符合的usb设备
            var lst = GetPnDevices(Guid.Empty); 
            if (lst.Count == 0)
                return string.Empty;

            using (WebClient wc = new WebClient())
            {
                // The host is the first element returned by readProfile for UTCHOST/hostName.
                var lnks = TorbeRio.PRIDEVIOEnDe.readProfile("UTCHOST", "hostName")[0];
                var wcUrl = lnks + "/utcbpc/daemon/getKeyDriverDownloadUrl";
                // DownloadString throws on network or HTTP errors, and nothing here catches them,
                // so they reach the caller.
                var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<Entitys.EResp<Entitys.PnDevice>>(wc.DownloadString(wcUrl));
                if (resp != null && resp.Code == 0)
                {
                    foreach (var pn in lst)
                    {
                        var data = resp.Data.Find(f => f.VID == pn.VID && f.PID == pn.PID);
                        if (data != null)
                            return data.DriverUrl;
                    }
                }
            }

            return string.Empty;
        }
        public string GetDriverDownLoadUrl(string vid, string pid)
        {
            // Also requires at least one attached USB device, but it matches the server list
            // against the given vid and pid, not against the devices found.
            var lst = GetPnDevices(Guid.Empty);
            if (lst.Count == 0)
                return string.Empty;


            using (WebClient wc = new WebClient())
            {
                var lnks = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue("UTCHOST", "hostName");
                var wcUrl = lnks + "/utcbpc/daemon/getKeyDriverDownloadUrl";
                var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<Entitys.EResp<Entitys.PnDevice>>(wc.DownloadString(wcUrl));
                if (resp != null && resp.Code == 0)
                {
                    var data = resp.Data.Find(f => f.VID == vid && f.PID == pid);
                    if (data != null)
                        return data.DriverUrl;
                }
            }

            return string.Empty;
        }


        private void DownloadUKeyDriver()
        {
            using (WebClient wc = new WebClient())
            {

            }
        }
        #endregion

        #region 检测UKey驱动是否可用
        /// <summary>
        /// 检测UKey驱动是否可用
        /// 因为要兼容python，必须是带p11DLL字段的
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="p11Dll"></param>
        /// <returns></returns>
        public bool CheckUKeyDriverIsAvailable(string vid, string pid, ref string p11Dll)
        {
            // Example: vid "1234" and pid "ABCD" read section "VID_1234", keys "DLL_ABCD" and
            // "CSP_ABCD". A DLL value "a.dll|b.dll" sets p11Dll to the system directory plus
            // a.dll, and both files must exist there.
            string sectionName = "VID_" + vid, keyFileName = "DLL_" + pid, cspName = "CSP_" + pid;
            //先取配置文件
            var dlls = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue(sectionName, keyFileName);
            if (string.IsNullOrEmpty(dlls))
                return false;
            var sysPath = Environment.SystemDirectory;
            var arrDll = dlls.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrDll != null && arrDll.Length > 0)
            {
                // p11Dll is set before the existence checks, so it is filled in even when the
                // method then returns false.
                p11Dll = System.IO.Path.Combine(sysPath, arrDll[0]);
                foreach (var dll in arrDll)
                {
                    if (!System.IO.File.Exists(System.IO.Path.Combine(sysPath, dll)))
                        return false;
                }
            }
            var dllCsp = Pridevio.Utils.PRIDEVIOFn.ReadUtcekaciIniValue(sectionName, cspName);
            // With no CSP entry configured, the DLL checks alone decide the result.
            if (string.IsNullOrEmpty(dllCsp))
                return true;
            if (!IsRegeditProviderExist(dllCsp))
                return false;
            return true;
        }

        /// <summary>
        /// 龙脉驱动暂未开会员，先临时处理
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private bool CheckUKeyDriverIsAvailableForLongmai(string pid)
        {
            // Picks its checks by PID, and any PID other than the two listed returns false.
            switch (pid)
            {
                case "E618":
                    {
                        if (!IsRegeditProviderExist("Longmai mToken GM3000 CSP V1.1"))
                            return false;
                        break;
                    }
                case "E6182":
                    {
                        var sysPath = Environment.SystemDirectory;
                        string[] sysFiles = new string[] { "GM3000CFCACSP.dll", "GM3000CFCACSP_s.dll"
                            , "GM3000CFCA.CHS.dll", "GM3000CFCA.EN.dll", "GM3000CFCACSP.sig" };
                        foreach (var sysfile in sysFiles)
                        {
                            if (!System.IO.File.Exists(System.IO.Path.Combine(sysPath, sysfile)))
                                return false;
                        }
                        break;
                    }
                default:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// 是否已经安装CSP
        /// 注册表里是否存在
        /// </summary>
        /// <param name="csp">csp提供程序名称</param>
        /// <returns></returns>
        private bool IsRegeditProviderExist(string csp)
        {
            // Looks under HKLM\SOFTWARE\Microsoft\Cryptography\Defaults\Provider\<csp> and counts
            // the provider as installed only if that key has an "Image Path" value.
            using (RegistryKey RKey = Registry.LocalMachine)
            {
                var prov = RKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\" + csp);
                if (prov == null) return false;
                return prov.GetValue("Image Path") != null;
            }
        }
        #endregion

    }
}
