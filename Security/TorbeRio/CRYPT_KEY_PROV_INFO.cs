using System;
using System.Runtime.InteropServices;

namespace TorbeRio
{
	/// <summary>
	/// Win32 CRYPT_KEY_PROV_INFO (wincrypt.h), read with Marshal.PtrToStructure from the buffer
	/// CertGetCertificateContextProperty fills for CERT_KEY_PROV_INFO_PROP_ID. The two names are
	/// wide-character strings, so they marshal as LPWStr whatever the platform's default is.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct CRYPT_KEY_PROV_INFO
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszContainerName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwszProvName;

		public uint dwProvType;

		public uint dwFlags;

		public uint cProvParam;

		public IntPtr rgProvParam;

		public uint dwKeySpec;
	}
}
