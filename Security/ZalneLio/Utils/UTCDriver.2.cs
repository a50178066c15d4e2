/*
 * Finds connected USB devices through WMI, narrows them to configured key hardware by vendor and
 * product ID, and looks up or checks drivers for them. GetPnDevices is the common source: it reads
 * VID and PID out of each Win32_PnPEntity device ID. GetUsbDevices filters that list with ID
 * strings from the INI configuration. The two download-URL methods match devices against a list
 * fetched from the server. The availability check looks for DLL files in the system directory and
 * for a registered cryptographic provider.
 */
using System;
using System.Collections.Generic;
using Pridevio.Entities;
using System.Net;
using Microsoft.Win32;
using System.Management;
using Newtonsoft.Json;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalneLio.Utils
{
    class UTCDriver
    {
        /// <summary>
        /// Guid.Empty means no class filter; any other value is added to the query in braced form.
        /// Entries whose ID has no VID and PID pair are skipped. A device that throws while being
        /// read is logged and skipped, so the rest of the scan goes on.
        /// </summary>
        private List<PnDevice> GetPnDevices(Guid classGuid)
        {
            List<PnDevice> pns = new List<PnDevice>();

            string query = @"SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB%' ";
            if (classGuid != Guid.Empty)
                query += " AND ClassGuid='" + classGuid.ToString("B") + "'";

            ManagementObjectCollection collection = new ManagementObjectSearcher(query).Get();

            if (collection != null)
            {
                foreach (ManagementObject device in collection)
                {
                    try
                    {
                        string pnpDeviceId = device["PNPDeviceID"] as string;

                        // For USB\VID_096E&PID_0703\1 the match is VID_096E&PID_0703. Splitting on
                        // & gives VID_096E and PID_0703, and Substring(4) strips the first four
                        // characters to leave 096E and 0703.
                        Match m = Regex.Match(pnpDeviceId, @"VID_[0-9|A-F]{4,}&PID_[0-9|A-F]{4,}");
                        if (!m.Success)
                            continue;

                        string[] subs = m.Value.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);

                        PnDevice pn = new PnDevice();

                        #region 获取VID PID
                        pn.PNPDeviceID = pnpDeviceId;
                        pn.Name = device["Name"] as string;
                        pn.Description = device["Description"] as string;
                        pn.Service = device["Service"] as string;
                        pn.Status = device["Status"] as string;
                        pn.VID = subs[0].Substring(4);
                        pn.PID = subs[1].Substring(4);
                        if (device.GetPropertyValue("ClassGuid") != null)
                            pn.ClassGuid = new Guid(device["ClassGuid"] as string);
                        #endregion
                        pns.Add(pn);
                    }
                    catch (Exception ex)
                    {
                        Globals.logger.Error("获取USB设备异常：" + ex.Message);
                    }
                }
            }

            return pns;
        }

        /// <summary>
        /// Returns null when either configuration value is missing or no USB device is found, and
        /// an empty list when devices exist but none match. Matching is by substring: a device
        /// passes when its VID occurs anywhere in vids and its PID anywhere in pids, checked
        /// separately. With vids 096E,055C, the VID 055C passes.
        /// </summary>
        internal List<PnDevice> GetUsbDevices()
        {
            string vids = Pridevio.Utils.UTCFn.ReadUtcekaciIniValue("EKeyDriver", "vids");
            string pids = Pridevio.Utils.UTCFn.ReadUtcekaciIniValue("EKeyDriver", "pids");
            if (string.IsNullOrEmpty(vids) || string.IsNullOrEmpty(pids))
            {
                Globals.logger.Error("GetUsbDevices:读取配置文件失败");
            }
            else
            {
                var pns = GetPnDevices(Guid.Empty);
                if (pns != null && pns.Count > 0)
                {
                    return pns.FindAll(p => vids.Contains(p.VID) && pids.Contains(p.PID));
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the configured driver URL first. If reading it throws or gives an empty value, the
        /// server is asked instead. Local devices are tried in list order, and the first one whose
        /// VID and PID pair is in the server list decides the URL. Download and JSON errors are not
        /// caught here.
        /// </summary>
        public string GetDriverDownLoadUrl()
        {
            string driverUrl = string.Empty;
            try
            {
                driverUrl = Pridevio.Entities.UtcEUkey.Ware.DriverUrl;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
                driverUrl = string.Empty;
            }
            if (!string.IsNullOrEmpty(driverUrl)) return driverUrl;
            var pns = GetPnDevices(Guid.Empty);
            if (pns.Count == 0)
                return string.Empty;
            EResp<PnDevice> resp;
            using (WebClient wc = new WebClient())
            {
                // The host is the first element that readProfile returns for hostName in the
                // UTCHOST section.
                string url = TorbeRio.UTCEnDe.readProfile("UTCHOST", "hostName")[0] + "/utcbpc/daemon/getKeyDriverDownloadUrl";
                resp = JsonConvert.DeserializeObject<EResp<PnDevice>>(wc.DownloadString(url));
            }
            if (resp != null && resp.Code == 0)
            {
                foreach (var pn in pns)
                {
                    PnDevice find = resp.Data.Find(f => f.VID == pn.VID && f.PID == pn.PID);
                    if (find != null)
                        return find.DriverUrl;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The local scan only decides whether any USB device is present. The lookup uses the given
        /// vid and pid, not the local devices.
        /// </summary>
        public string GetDriverDownLoadUrl(string vid, string pid)
        {
            var pns = GetPnDevices(Guid.Empty);
            if (pns.Count == 0)
                return string.Empty;
            EResp<PnDevice> resp;
            using (WebClient wc = new WebClient())
            {
                string url = Pridevio.Utils.UTCFn.ReadUtcekaciIniValue("UTCHOST", "hostName") + "/utcbpc/daemon/getKeyDriverDownloadUrl";
                resp = JsonConvert.DeserializeObject<EResp<PnDevice>>(wc.DownloadString(url));
            }
            if (resp != null && resp.Code == 0)
            {
                PnDevice find = resp.Data.Find(f => f.VID == vid && f.PID == pid);
                if (find != null)
                    return find.DriverUrl;
            }

            return string.Empty;
        }

        private void DownloadUKeyDriver()
        {
            using (WebClient wc = new WebClient())
            {

            }
        }

        /// <summary>
        /// Reads section VID_ plus vid, with keys DLL_ and CSP_ plus pid: vid 096E and pid 0703
        /// read DLL_0703 under VID_096E. DLL names are separated by | and each must exist in the
        /// system directory. p11Dll gets the first name's full path before the checks, so it is set
        /// even when false is returned. An empty CSP value means no provider is needed.
        /// </summary>
        public bool CheckUKeyDriverIsAvailable(string vid, string pid, ref string p11Dll)
        {
            string dllName = Pridevio.Utils.UTCFn.ReadUtcekaciIniValue("VID_" + vid, "DLL_" + pid);
            if (string.IsNullOrEmpty(dllName)) return false;
            string dllPath = Environment.SystemDirectory;

            string[] dlls = dllName.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            if (dlls != null && dlls.Length > 0)
            {
                p11Dll = System.IO.Path.Combine(dllPath, dlls[0]);
                foreach (string dll in dlls)
                {
                    if (!System.IO.File.Exists(System.IO.Path.Combine(dllPath, dll)))
                        return false;
                }
            }
            string csp = Pridevio.Utils.UTCFn.ReadUtcekaciIniValue("VID_" + vid, "CSP_" + pid);
            if (string.IsNullOrEmpty(csp)) return true; // 有的盘不需要csp
            if (!IsRegeditProviderExist(csp))
                return false;

            return true;
        }

        private bool CheckUKeyDriverIsAvailableForLongmai(string pid)
        {
            switch (pid)
            {
                case "E618": // 龙脉 01 Gm3000
                    {
                        // 查找龙脉GM3000驱动
                        if (!IsRegeditProviderExist("Longmai mToken GM3000 CSP V1.1"))
                            return false;

                        // 获取System32的路径
                        string dllPath = Environment.SystemDirectory;

                        // 查找龙脉的关联文件是否在System32下
                        string[] temp = new string[] { "GM3000CFCACSP.dll", "GM3000CFCACSP_s.dll", "GM3000CFCA.CHS.dll", "GM3000CFCA.EN.dll", "GM3000CFCACSP.sig" };
                        foreach (string fi in temp)
                        {
                            if (!System.IO.File.Exists(System.IO.Path.Combine(dllPath, fi)))
                                return false;
                        }
                    }
                    break;
                case "E6182": // 龙脉 02 Gm3000
                    break;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// True only when the provider's key exists under the machine cryptography defaults and
        /// holds an Image Path value.
        /// </summary>
        private bool IsRegeditProviderExist(string csp)
        {
            using (var localKey = Registry.LocalMachine)
            {
                var providerKey = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\" + csp);
                if (providerKey == null)
                    return false;
                return providerKey.GetValue("Image Path") != null;
            }
        }

    } // eoc
}
