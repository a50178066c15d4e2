using System.Runtime.InteropServices;
using System.Text;

namespace PriveDor.Skf.API
{
    /// <summary>
    /// GM/T 0016 (SKF) calls of the key's vendor library, as CoreApi uses them. Every call
    /// returns the SKF status (MagicName.SAR_OK = 0 on success). Device, application and
    /// container handles are kept as uint, as CoreApi and SEntity.SKF_APP hold them. Names are
    /// ANSI strings; name lists (EnumApplication, EnumContainer, EnumFiles) come back as
    /// '\0'-separated bytes that Skf.Utils.GetStringName splits.
    /// </summary>
    class Lm_SApi
    {
        /// <summary>
        /// The vendor's SKF library, loaded by this plain name (a dllmap entry can point it at
        /// another library).
        /// </summary>
        internal const string DllName = "SKFAPI";

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_EnumDev(bool bPresent, StringBuilder szNameList, ref uint pulSize);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_ConnectDev(string szName, ref uint phDev);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_DisConnectDev(uint hDev);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_GetDevInfo(uint hDev, ref DEVINFO pDevInfo);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_EnumApplication(uint hDev, byte[] szAppName, ref uint pulSize);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_OpenApplication(uint hDev, string szAppName, ref uint phApplication);

        /// <summary>
        /// pulRetryCount receives the tries left when the PIN is wrong.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_VerifyPIN(uint hApplication, uint ulPINType, StringBuilder szPIN, ref uint pulRetryCount);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_GenRandom(uint hDev, byte[] pbRandom, uint ulRandomLen);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_CreateContainer(uint hApplication, StringBuilder szContainerName, ref uint phContainer);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_DeleteContainer(uint hApplication, StringBuilder szContainerName);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_EnumContainer(uint hApplication, byte[] szContainerName, ref uint pulSize);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_OpenContainer(uint hApplication, StringBuilder szContainerName, ref uint phContainer);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_CloseContainer(uint hContainer);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_ImportExtRSAKeyPair(uint hContainer, bool bSign, ref Struct_RSAPRIVATEKEYBLOB pPriKeyBlob);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_ImportExtECCKeyPair(uint hContainer, bool bSign, ref Struct_ECCPRIVATEKEYBLOB pPriKeyBlob);

        /// <summary>
        /// bSignFlag 1 imports a signing certificate, 0 an encryption certificate.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_ImportCertificate(uint hContainer, uint bSignFlag, byte[] pbCert, uint ulCertLen);

        /// <summary>
        /// pulCertLen is the buffer size going in and the certificate's length coming back.
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_ExportCertificate(uint hContainer, bool bSignFlag, byte[] pbCert, ref uint pulCertLen);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_GetFileInfo(uint hApplication, StringBuilder szFileName, ref SEntity.SKF_FileInfo pFileInfo);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_ReadFile(uint hApplication, StringBuilder szFileName, uint ulOffset, uint ulSize, byte[] pbOutData, ref uint pulOutLen);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_WriteFile(uint hApplication, StringBuilder szFileName, uint ulOffset, byte[] pbData, uint ulSize);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_CreateFile(uint hApplication, StringBuilder szFileName, uint ulFileSize, uint ulReadRights, uint ulWriteRights);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_DeleteFile(uint hApplication, StringBuilder szFileName);

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        internal static extern uint SKF_EnumFiles(uint hApplication, byte[] szFileList, ref uint pulSize);

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VERSION
        {
            public byte major;

            public byte minor;
        }

        /// <summary>
        /// DEVINFO of GM/T 0016. The fixed-length text fields are inline buffers, so their sizes
        /// set where every later field starts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct DEVINFO
        {
            public VERSION Version;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Manufacturer;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Issuer;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Label;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string SerialNumber;

            public VERSION HWVersion;

            public VERSION FirmwareVersion;

            public uint AlgSymCap;

            public uint AlgAsymCap;

            public uint AlgHashCap;

            public uint DevAuthAlgId;

            public uint TotalSpace;

            public uint FreeSpace;

            public uint MaxECCBufferSize;

            public uint MaxBufferSize;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Reserved;
        }

        /// <summary>
        /// RSAPRIVATEKEYBLOB of GM/T 0016, sized for keys up to 2048 bits. The arrays are inline
        /// buffers of the sizes below, so each must be given at exactly that length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Struct_RSAPRIVATEKEYBLOB
        {
            public uint AlgID;

            public uint BitLen;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] Modulus;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] PublicExponent;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] PrivateExponent;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] Prime1;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] Prime2;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] Prime1Exponent;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] Prime2Exponent;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] Coefficient;
        }

        /// <summary>
        /// ECCPRIVATEKEYBLOB of GM/T 0016: the private key in a 64-byte buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Struct_ECCPRIVATEKEYBLOB
        {
            public uint BitLen;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] PrivateKey;
        }
    }
}
