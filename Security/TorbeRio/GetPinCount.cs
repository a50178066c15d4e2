/*
 * Declares calls into the native PKCS#11 module ngp11v211.dll and the structures they fill, so a
 * caller can read a token's PIN retry counters. As PKCS#11 requires, C_Initialize comes first and
 * C_Finalize last. Between them, C_GetSlotList finds slots, and C_GetSlotInfo or C_GetTokenInfo
 * describe them. E_GetAuxFunctionList is a vendor call outside the standard; it hands back a table
 * of native function pointers, and GETPININFO is the managed signature one of them can be wrapped
 * in to fill AUX_PIN_INFO.
 */
using System;
using System.Runtime.InteropServices;

namespace TorbeRio
{
	internal class GetPinCount
	{
		/// <summary>
		/// Pointer arguments here are declared uint, so the usual call passes 0 as a null pointer,
		/// which PKCS#11 takes as default initialization; a real address would only fit in a 32-bit
		/// process.
		/// </summary>
		[DllImport("ngp11v211.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		[STAThread]
		public static extern uint C_Initialize(uint pInitArgs);

		[DllImport("ngp11v211.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint C_Finalize(uint pReserved);

		/// <summary>
		/// Passing 0 as pSlotList asks only for the count, which comes back in pulCount; a nonzero
		/// tokenPresent limits the result to slots that hold a token.
		/// </summary>
		[DllImport("ngp11v211.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint C_GetSlotList(byte tokenPresent, uint pSlotList, ref uint pulCount);

		/// <summary>
		/// Same native entry, but the list buffer is a single uint, so pulCount should be 1 on
		/// input; PKCS#11 answers CKR_BUFFER_TOO_SMALL when more slots exist than pulCount allows.
		/// </summary>
		[DllImport("ngp11v211.dll", EntryPoint = "C_GetSlotList", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint C_GetSlotList2(byte tokenPresent, ref uint pSlotList, ref uint pulCount);

		[DllImport("ngp11v211.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint C_GetSlotInfo(uint slotID, ref CK_SLOT_INFO si);

		[DllImport("ngp11v211.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint C_GetTokenInfo(uint slotID, ref CK_TOKEN_INFO si);

		[DllImport("ngp11v211.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe uint E_GetAuxFunctionList(ref AUX_FUNC_LIST *auxfunlist);

		/// <summary>
		/// Marshals the structure into a fresh HGlobal block of Marshal.SizeOf bytes and copies the
		/// block out; the finally frees it even when marshaling throws. For AUX_PIN_INFO the result
		/// is 8 bytes: four single bytes, then the uint, with no padding under Pack = 1.
		/// </summary>
		public static byte[] StructToBytes(object structure)
		{
			int num = Marshal.SizeOf(structure);
			IntPtr intPtr = Marshal.AllocHGlobal(num);
			byte[] result;
			try
			{
				Marshal.StructureToPtr(structure, intPtr, false);
				byte[] array = new byte[num];
				Marshal.Copy(intPtr, array, 0, num);
				result = array;
			}
			finally
			{
				Marshal.FreeHGlobal(intPtr);
			}
			return result;
		}

		public struct CK_TOKEN_INFO
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string label;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string manufacturerID;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string model;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string serialNumber;

			public uint flags;

			public uint ulMaxSessionCount;

			public uint ulSessionCount;

			public uint ulMaxRwSessionCount;

			public uint ulRwSessionCount;

			public uint ulMaxPinLen;

			public uint ulMinPinLen;

			public uint ulTotalPublicMemory;

			public uint ulFreePublicMemory;

			public uint ulTotalPrivateMemory;

			public uint ulFreePrivateMemory;

			public GetPinCount.CK_VERSION hardwareVersion;

			public GetPinCount.CK_VERSION firmwareVersion;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string utcTime;
		}

		public struct CK_SLOT_INFO
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string slotDescription;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string manufacturerID;

			public uint flags;

			public GetPinCount.CK_VERSION hardwareVersion;

			public GetPinCount.CK_VERSION firmwareVersion;
		}

		public struct CK_VERSION
		{
			public byte major;

			public byte minor;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct AUX_PIN_INFO
		{
			public byte bSOPinMaxRetries;

			public byte bSOPinCurCounter;

			public byte bUserPinMaxRetries;

			public byte bUserPinCurCounter;

			public uint pinflags;
		}

		/// <summary>
		/// Pack = 4 places ulFuncCount at offset 4 and pFunc0 at offset 8; the twenty pointers are
		/// read by position, so their order must match the library's table.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct AUX_FUNC_LIST
		{
			public GetPinCount.CK_VERSION version;

			public uint ulFuncCount;

			public IntPtr pFunc0;

			public IntPtr pFunc1;

			public IntPtr pFunc2;

			public IntPtr pFunc3;

			public IntPtr pFunc4;

			public IntPtr pFunc5;

			public IntPtr pFunc6;

			public IntPtr pFunc7;

			public IntPtr pFunc8;

			public IntPtr pFunc9;

			public IntPtr pFunc10;

			public IntPtr pFunc11;

			public IntPtr pFunc12;

			public IntPtr pFunc13;

			public IntPtr pFunc14;

			public IntPtr pFunc15;

			public IntPtr pFunc16;

			public IntPtr pFunc17;

			public IntPtr pFunc18;

			public IntPtr pFunc19;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate uint GETPININFO(uint slotID, ref AUX_PIN_INFO PinInfo);
	}
}
