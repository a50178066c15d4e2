/*
 * Converts byte arrays to and from Base64 and hexadecimal text. The Base64 pair passes straight
 * through to Convert, whose decoder throws FormatException on malformed input. Hex2Bytes walks the
 * string two characters at a time and uses Char2Value for each digit.
 */
using System;

namespace ZalneLio
{
	/// <summary>
	/// Convert 的摘要说明。
	/// </summary>

	/**
	 * 提供编码转换功能
	 */
	public class UTCConvert
	{	
		/**
		 * 将字节数组编码为Base64字符串
		 * 
		 * @param data 待编码字节数组
		 * @return Base64字符串
		 */

		static public String Base2String(Byte[] data)
		{
			string base64 = Convert.ToBase64String(data);
			return base64;
		}

		/// <summary>
		/// 将Base64字符串解码为字节数组
		/// </summary>
		/// <param name="data">待解码字符串</param>
		/// <returns>解码完成后的字节数组</returns>
		static public byte[] String2Base(String data)
		{	
			byte[] base64=Convert.FromBase64String(data);
			return base64;
		}

		/// <summary>
		/// 将16进制字符串转换为字节数组
		/// </summary>
		/// <param name="strHex">待转换字符串</param>
		/// <returns>转换后的字节数组</returns>

		static public byte[] Hex2Bytes(String strHex)
		{
			// An odd-length string gets a leading zero, so "ABC" becomes "0ABC" and yields {0x0A,
			// 0xBC}; a null string throws here.
			if ((strHex.Length % 2) > 0)
				strHex = "0" + strHex;
			
			char[] ch =strHex.ToCharArray();
			int cnt = 2;
			byte bt=0;
			char c;
            int j, i;
			// The length is even by now, so this is half the length; an empty string gives an
			// empty array and the loop is skipped.
			int len = (strHex.Length + 1) / cnt;
			byte[] bytes = new byte[len];
			if (strHex.Length != 0)
			{
				for  ( i = 0; i < len; i++)
				{
					
					for  ( j = 0; j < cnt; j++)
					{
						c = ch[i * cnt + j];
						// bt is not reset for each byte, but two 4-bit shifts and the byte cast
						// drop the previous value's bits, so "3F" gives 0x03 and then 0x3F.
						bt = (byte)((bt << 4) | Char2Value(c));
					}
					bytes[i] = bt;
				}
			}
			return bytes;
		}

		/// <summary>
		/// 将字符转换为16进制数字
		/// </summary>
		/// <param name="c">待转字符</param>
		/// <returns>转换后的进制数字</returns>
		private static int Char2Value(char c)
		{
			switch (c)
			{
				case '0':
					return 0;
				case '1':
					return 1;
				case '2':
					return 2;
				case '3':
					return 3;
				case '4':
					return 4;
				case '5':
					return 5;
				case '6':
					return 6;
				case '7':
					return 7;
				case '8':
					return 8;
				case '9':
					return 9;
				case 'A':
				case 'a':
					return 10;
				case 'B':
				case 'b':
					return 11;
				case 'C':
				case 'c':
					return 12;
				case 'D':
				case 'd':
					return 13;
				case 'E':
				case 'e':
					return 14;
				case 'F':
				case 'f':
					return 15;
				// Any non-hex character counts as 0, so "G1" converts to 0x01 without an error.
				default:
					return 0;
			}
		}
	}
}
