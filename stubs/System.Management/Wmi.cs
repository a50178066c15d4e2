// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the WMI classes the product
// queries, answered from what this machine truly has, and WQL SELECT over them.
//  - Win32_PnPEntity, Win32_USBControllerDevice: the plugged-in USB devices, one a line of
//    $UTCEKACI_DIR/usbdevices (written by stubs/key/make-key.sh):
//    PNPDeviceID|Name|Description|Service|Status|ClassGuid   ('#' starts a comment; no file = no device).
//  - Win32_LogicalDisk: the mounted file systems (DriveInfo).
//  - Win32_DiskDrive, Win32_BaseBoard, Win32_BIOS: block devices and DMI data under /sys, where present.
//  - Any other class (Win32_Processor: its ProcessorId is a CPUID value Linux does not show): no instances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    internal static class Wmi
    {
        private static readonly Regex SelectWql = new Regex(
            @"^\s*select\s+(?<props>\*|\w+(\s*,\s*\w+)*)\s+from\s+(?<class>\w+)(\s+where\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex Condition = new Regex(
            @"^\s*(?<prop>\w+)\s*(?<op>=|<>|!=|like)\s*'(?<value>[^']*)'\s*$", RegexOptions.IgnoreCase);

        /// <summary>Runs "SELECT * | p1, p2 FROM class [WHERE p op 'v' [AND ...]]", op one of = &lt;&gt; != LIKE.</summary>
        internal static List<ManagementObject> Select(string wql)
        {
            Match m = SelectWql.Match(wql);
            if (!m.Success)
                throw new NotSupportedException("Query not answered by the WMI stand-in: " + wql);

            var conditions = new List<Match>();
            if (m.Groups["where"].Success)
            {
                foreach (string part in Regex.Split(m.Groups["where"].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    Match c = Condition.Match(part);
                    if (!c.Success)
                        throw new NotSupportedException("Condition not answered by the WMI stand-in: " + part);
                    conditions.Add(c);
                }
            }

            string[] props = m.Groups["props"].Value == "*" ? null
                : m.Groups["props"].Value.Split(',').Select(p => p.Trim()).ToArray();
            var result = new List<ManagementObject>();
            foreach (ManagementObject instance in Instances(m.Groups["class"].Value))
            {
                if (!conditions.All(c => Matches(instance, c)))
                    continue;
                if (props == null)
                {
                    result.Add(instance);
                    continue;
                }
                var selected = new Dictionary<string, object>();
                foreach (string p in props)
                    selected[p] = instance[p];
                result.Add(new ManagementObject(instance.ClassPath.ClassName, selected));
            }
            return result;
        }

        // WQL compares strings without regard to case; LIKE takes % (any run) and _ (any one character).
        private static bool Matches(ManagementObject instance, Match c)
        {
            object value = instance[c.Groups["prop"].Value];
            if (value == null)
                return false;
            string s = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            string v = c.Groups["value"].Value.Replace(@"\\", @"\");  // WQL writes a backslash as \\
            switch (c.Groups["op"].Value.ToLowerInvariant())
            {
                case "=": return string.Equals(s, v, StringComparison.OrdinalIgnoreCase);
                case "like":
                    string pattern = "^" + Regex.Escape(v).Replace("%", ".*").Replace("_", ".") + "$";
                    return Regex.IsMatch(s, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                default: return !string.Equals(s, v, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>All instances of a class (name in any case); none for a class not answered here.</summary>
        internal static List<ManagementObject> Instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_pnpentity": return UsbDevices().Select(d => new ManagementObject("Win32_PnPEntity", d)).ToList();
                case "win32_usbcontrollerdevice": return UsbDevices().Select(UsbControllerDevice).ToList();
                case "win32_logicaldisk": return LogicalDisks();
                case "win32_diskdrive": return DiskDrives();
                case "win32_baseboard": return Dmi("Win32_BaseBoard", "board_serial");
                case "win32_bios": return Dmi("Win32_BIOS", "product_serial");
                default: return new List<ManagementObject>();
            }
        }

        // The Win32_PnPEntity properties of each line of $UTCEKACI_DIR/usbdevices; an empty field is null.
        private static List<Dictionary<string, object>> UsbDevices()
        {
            var devices = new List<Dictionary<string, object>>();
            string dir = Environment.GetEnvironmentVariable("UTCEKACI_DIR");
            string file = string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "usbdevices");
            if (file == null || !File.Exists(file))
                return devices;
            foreach (string line in ReadSettled(file).Split('\n'))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                string[] f = line.Split('|').Select(x => x.Trim()).ToArray();
                Func<int, string> field = i => i < f.Length && f[i].Length > 0 ? f[i] : null;
                devices.Add(new Dictionary<string, object>
                {
                    { "PNPDeviceID", field(0) },
                    { "DeviceID", field(0) },
                    { "Name", field(1) },
                    { "Description", field(2) },
                    { "Service", field(3) },
                    { "Status", field(4) },
                    { "ClassGuid", field(5) },
                });
            }
            return devices;
        }

        // The file as read when no write was under way: a read is kept when the file's write time has not
        // moved by 50 ms after it (a writer that had emptied the file to rewrite it is done by then, and its
        // write moves the time). A file caught while being rewritten would otherwise unplug every device.
        // Gives up after 2 s of writes.
        private static string ReadSettled(string file)
        {
            DateTime giveUp = DateTime.UtcNow.AddSeconds(2);
            while (DateTime.UtcNow < giveUp)
            {
                DateTime written = File.GetLastWriteTimeUtc(file);
                string text;
                try
                {
                    // Shared for writing and deleting: whoever plugs the key by rewriting the file may be this
                    // same process, and Mono enforces sharing within a process.
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var reader = new StreamReader(stream))
                        text = reader.ReadToEnd();
                }
                catch (FileNotFoundException)
                {
                    return "";  // deleted since: no device
                }
                Thread.Sleep(50);
                if (File.GetLastWriteTimeUtc(file) == written)
                    return text;
            }
            throw new IOException("The USB device list keeps changing: " + file);
        }

        // The association of a USB device with its controller. Only Dependent (the device's WMI path) is
        // known; the list does not say which controller (Antecedent) a device hangs on.
        private static ManagementObject UsbControllerDevice(Dictionary<string, object> device)
        {
            string id = ((string)device["DeviceID"] ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
            string dependent = "\\\\" + Environment.MachineName + "\\root\\cimv2:Win32_PnPEntity.DeviceID=\"" + id + "\"";
            return new ManagementObject("Win32_USBControllerDevice", new Dictionary<string, object> { { "Dependent", dependent } });
        }

        // DriveType has WMI's numbering, which System.IO.DriveType shares (3 = local disk).
        private static List<ManagementObject> LogicalDisks()
        {
            var disks = new List<ManagementObject>();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                object free = null, size = null;
                try { free = (ulong)d.TotalFreeSpace; size = (ulong)d.TotalSize; }
                catch (Exception) { }  // not ready or not readable: sizes unknown, as WMI gives for an empty drive
                disks.Add(new ManagementObject("Win32_LogicalDisk", new Dictionary<string, object>
                {
                    { "DeviceID", d.Name },
                    { "DriveType", (uint)d.DriveType },
                    { "FreeSpace", free },
                    { "Size", size },
                }));
            }
            return disks;
        }

        // Block devices backed by hardware (those with a "device" link; not loop or zram), with the serial
        // the kernel shows, if any.
        private static List<ManagementObject> DiskDrives()
        {
            var drives = new List<ManagementObject>();
            if (!Directory.Exists("/sys/block"))
                return drives;
            foreach (string dev in Directory.GetDirectories("/sys/block").OrderBy(x => x))
            {
                if (!Directory.Exists(Path.Combine(dev, "device")))
                    continue;
                string serial = ReadSys(Path.Combine(dev, "device", "serial")) ?? ReadSys(Path.Combine(dev, "serial"));
                drives.Add(new ManagementObject("Win32_DiskDrive", new Dictionary<string, object>
                {
                    { "DeviceID", "/dev/" + Path.GetFileName(dev) },
                    { "SerialNumber", serial },
                }));
            }
            return drives;
        }

        // One instance when the machine shows DMI data; the serial stays null when it is not readable.
        private static List<ManagementObject> Dmi(string className, string serialFile)
        {
            var list = new List<ManagementObject>();
            if (Directory.Exists("/sys/class/dmi/id"))
                list.Add(new ManagementObject(className, new Dictionary<string, object>
                {
                    { "SerialNumber", ReadSys(Path.Combine("/sys/class/dmi/id", serialFile)) },
                }));
            return list;
        }

        private static string ReadSys(string path)
        {
            try
            {
                string s = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                return s.Length > 0 ? s : null;
            }
            catch (Exception)
            {
                return null;  // e.g. root-only DMI serials
            }
        }
    }
}
