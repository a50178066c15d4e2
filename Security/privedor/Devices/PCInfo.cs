using System;
using System.Management;
using System.Net.NetworkInformation;

namespace PriveDor.Devices
{
    /// <summary>
    /// Identifiers of this computer. The hardware IDs come from WMI, so they throw where WMI is
    /// missing (the caller, PRIDEVIOUnion.GetPCInfo, catches each one and leaves it empty).
    /// </summary>
    class PCInfo
    {
        public static string GetCpuID()
        {
            return GetWmiValue("Win32_Processor", "ProcessorId");
        }

        public static string GetDiskID()
        {
            return GetWmiValue("Win32_DiskDrive", "SerialNumber");
        }

        public static string GetMotherBoardID()
        {
            return GetWmiValue("Win32_BaseBoard", "SerialNumber");
        }

        public static string GetBIOSID()
        {
            return GetWmiValue("Win32_BIOS", "SerialNumber");
        }

        /// <summary>
        /// MAC address of the first network interface that is up and not loopback, as
        /// 12 hex digits; "" when there is none.
        /// </summary>
        public static string GetMacID()
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    string mac = ni.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(mac))
                    {
                        return mac;
                    }
                }
            }
            return string.Empty;
        }

        public static string GetHostName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// The property of the first instance of the WMI class that has it, trimmed; "" when none has.
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    object value = mo[property];
                    if (value != null && !string.IsNullOrEmpty(value.ToString().Trim()))
                    {
                        return value.ToString().Trim();
                    }
                }
            }
            return string.Empty;
        }
    }
}
