// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// Token info as the token gives it (trailing NULs of the serial number are kept).
    /// </summary>
    public class Pkcs11TokenInfo
    {
        internal Pkcs11TokenInfo(ITokenInfo tokenInfo)
        {
            SerialNumber = tokenInfo.SerialNumber;
            ManufacturerId = tokenInfo.ManufacturerId;
            Model = tokenInfo.Model;
            FirmwareVersion = tokenInfo.FirmwareVersion;
            HardwareVersion = tokenInfo.HardwareVersion;
            FreePrivateMemory = Memory(tokenInfo.FreePrivateMemory);
            FreePublicMemory = Memory(tokenInfo.FreePublicMemory);
        }

        // CK_UNAVAILABLE_INFORMATION is all ones in a CK_ULONG; the callers were written for the
        // 4-byte CK_ULONG of Windows, so an unavailable size comes back as that value.
        private static ulong Memory(ulong size)
        {
            return size == ulong.MaxValue ? uint.MaxValue : size;
        }

        public string SerialNumber { get; private set; }

        public string ManufacturerId { get; private set; }

        public string Model { get; private set; }

        public string FirmwareVersion { get; private set; }

        public string HardwareVersion { get; private set; }

        public ulong FreePrivateMemory { get; private set; }

        public ulong FreePublicMemory { get; private set; }
    }
}
