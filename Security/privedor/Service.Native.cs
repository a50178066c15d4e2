/*
 * Declares the Win32 structures and flags that the setupapi.dll and hid.dll calls need, laid out
 * so their bytes match the native headers. SetupDiGetClassDevs takes the flags, and the interface
 * and detail structures carry each HID device path. HidD_GetAttributes and HidP_GetCaps fill the
 * last two structures. Field order and sizes are part of the native contract.
 */
using System;
using System.Runtime.InteropServices;

namespace privedor
{
    /// <summary>
    /// Win32 types of the setupapi.dll and hid.dll declarations at the top of Service.cs, in the
    /// layouts of setupapi.h and hidsdi.h/hidpi.h.
    /// </summary>
    partial class Service
    {
        /// <summary>
        /// ORed together, these ask setupapi for devices that are present now, with the GUID read
        /// as a device interface class.
        /// </summary>
        [Flags]
        private enum DIGCF : uint
        {
            DIGCF_PRESENT = 0x02,
            DIGCF_DEVICEINTERFACE = 0x10
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVICE_INTERFACE_DATA
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before the call: 4 + 16 + 4 + pointer,
            /// so 28 bytes in a 32-bit process and 32 in a 64-bit one.
            /// </summary>
            public int cbSize;

            public Guid InterfaceClassGuid;

            public int Flags;

            /// <summary>
            /// IntPtr keeps the pointer-sized field, and so the total size, matching the process
            /// bitness.
            /// </summary>
            public IntPtr Reserved;
        }

        /// <summary>
        /// A class, so that SetupDiGetDeviceInterfaceDetail can be passed null for it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SP_DEVINFO_DATA
        {
            /// <summary>
            /// Filled in at construction from the same layout, so callers need not set it.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));

            public Guid ClassGuid = Guid.Empty;

            public int DevInst = 0;

            public IntPtr Reserved = IntPtr.Zero;
        }

        /// <summary>
        /// The device path follows cbSize directly; GetHidDeviceList reads it from offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            /// <summary>
            /// setupapi checks this against the size of its fixed header, not of this whole struct.
            /// </summary>
            public int cbSize;

            /// <summary>
            /// The path is limited to 255 characters plus the terminator, in the width CharSet.Auto
            /// picks.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HIDD_ATTRIBUTES
        {
            /// <summary>
            /// HidD_GetAttributes expects this set to the struct's marshalled size, 12 bytes with
            /// padding.
            /// </summary>
            public int Size;

            public ushort VendorID;

            public ushort ProductID;

            public ushort VersionNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HIDP_CAPS
        {
            public ushort Usage;

            public ushort UsagePage;

            public ushort InputReportByteLength;

            public ushort OutputReportByteLength;

            public ushort FeatureReportByteLength;

            /// <summary>
            /// 10 bytes of leading fields plus 34 reserved bytes put NumberLinkCollectionNodes at
            /// offset 44, as in hidpi.h.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public ushort[] Reserved;

            public ushort NumberLinkCollectionNodes;

            public ushort NumberInputButtonCaps;

            public ushort NumberInputValueCaps;

            public ushort NumberInputDataIndices;

            public ushort NumberOutputButtonCaps;

            public ushort NumberOutputValueCaps;

            public ushort NumberOutputDataIndices;

            public ushort NumberFeatureButtonCaps;

            public ushort NumberFeatureValueCaps;

            public ushort NumberFeatureDataIndices;
        }
    }
}
