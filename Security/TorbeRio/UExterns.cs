/*
 * Declares native entry points. GetPrivateProfileString reads an INI value into a caller-sized
 * StringBuilder, and SHGetSpecialFolderPath resolves a shell folder from its CSIDL number.
 * GetKeySN from GetUkeyTokeyInfor.dll writes a key serial number, and UuidCreateSequential makes a
 * GUID.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TorbeRio
{
	internal class UExterns
	{
		/// <summary>
		/// nSize should not exceed the StringBuilder's capacity; the return value is the number of
		/// characters copied, not counting the terminating null.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

		[DllImport("shell32.dll")]
		internal static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

		[DllImport("GetUkeyTokeyInfor.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetKeySN(StringBuilder pszKeySN, ref int pulKeySNLen);

		[DllImport("rpcrt4.dll", SetLastError = true)]
		internal static extern int UuidCreateSequential(out Guid guid);
	}
}
