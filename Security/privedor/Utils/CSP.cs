using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace PriveDor.Utils
{
    /// <summary>
    /// advapi32 CryptoAPI calls used to log in to a key through its CSP.
    /// </summary>
    class CSP
    {
        /// <summary>
        /// phProv receives the provider handle. With CRYPT_VERIFYCONTEXT (0xF0000000) the
        /// container name must be null.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        /// <summary>
        /// pbData is passed as an ANSI string, which is what PP_KEYEXCHANGE_PIN expects.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool CryptSetProvParam(IntPtr hProv, uint dwParam, StringBuilder pbData, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        /// <summary>
        /// Text of the last Win32 error set by one of the calls above.
        /// </summary>
        internal static string GetSysErrMsg()
        {
            return new Win32Exception(Marshal.GetLastWin32Error()).Message;
        }
    }
}
