/*
 * Small stateless helpers for the SKF key layer. They convert between byte buffers and hex or
 * UTF-8 strings, split NUL-separated names, check key id strings, and look up the text for the
 * last Win32 error through FormatMessage. Since nothing is stored, the methods can be called in
 * any order.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using PriveDor.Skf.API;
using Pridevio.Entities;

namespace PriveDor.Skf
{
    internal class Utils
    {
        #region  --DLL导入--

        /// <summary>
        /// DLL导入获取格式信息
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="source"></param>
        /// <param name="msgid"></param>
        /// <param name="langid"></param>
        /// <param name="buf"></param>
        /// <param name="size"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [DllImport("Kernel32.dll")]
        public static extern int FormatMessage(int flag, ref IntPtr source, int msgid, int langid, ref string buf, int size, ref IntPtr args);

        #endregion

        /// <summary>
        /// True only for a two-character id other than KEYLIC: "11" or "12" give true, while "10"
        /// and "0" give false; a null id throws.
        /// </summary>
        public static bool CheckIsSeal(string id)
        {
            if (id.Length == 2 && id != SConsts.KEYLIC) return true;
            return false;
        }
        /// <summary>
        /// 从skf的keypin截取keyid
        /// </summary>
        /// <param name="keyinfo"></param>
        /// <returns></returns>
        public static string GetKeyIdBySkf(string keyinfo)
        {
            // Only trims surrounding whitespace; a null keyinfo throws.
            return keyinfo.Trim();
        }

        internal static byte[] EnoughBytes(byte[] org, int length)
        {
            return org;
        }

        public static string ToHexString(byte[] bytes)
        {
            string hexString = string.Empty;
            // Each byte becomes two uppercase digits, so {0x0A, 0xFF} gives "0AFF"; an empty array
            // gives an empty string.
            for (int i = 0; i < bytes.Length; i++)
                hexString += byteHEX(bytes[i]);
            return hexString;
        }

        public static byte[] HexStringToByteArray(string s)
        {
            try
            {
                s = s.Replace(" ", "");
                // Spaces are stripped first, so "0A FF" works. An odd length such as "ABC" makes
                // Substring throw at the last pair, and a non-hex pair makes Convert.ToByte throw;
                // both surface as ArgumentOutOfRangeException.
                byte[] buffer = new byte[s.Length / 2];
                for (int i = 0; i < s.Length; i += 2)
                    buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
                return buffer;
            }
            catch (System.Exception)
            {

                throw new ArgumentOutOfRangeException("HexStringToByteArray 数据问题!");
            }

        }
        public static string byteHEX(byte ib)
        {
            string hexString = string.Empty;
            try
            {
                char[] Digit = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
                // High nibble first: 0xA5 maps to 'A' and then '5'.
                hexString = new string(new char[] { Digit[(ib >> 4) & 0xF], Digit[ib & 0xF] });
            }
            catch (System.Exception)
            {
                new Exception("非法数据，转换有误！");
            }
            return hexString;
        }




        /// <summary>
        /// 获取错误代码对应错误描述
        /// </summary>
        /// <returns></returns>
        public static string GetSysErrMsg()
        {
            // Reads the error code left by the most recent P/Invoke call that set it, so this must
            // run straight after that call.
            int errCode = Marshal.GetLastWin32Error();
            IntPtr source = IntPtr.Zero;
            string buf = null;
            Utils.FormatMessage(
                0x1300,
                ref source, errCode, 0, ref buf, 255, ref source);

            return buf;
        }

        internal static string[] GetStringName(byte[] name)
        {
            // Splits on each NUL, so "a\0b\0\0" yields "a", "b", "" and ""; the trailing empty
            // entries are kept.
            return System.Text.RegularExpressions.Regex.Split(System.Text.Encoding.UTF8.GetString(name), "\0", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        internal static string GetString(byte[] data)
        {
            return System.Text.Encoding.UTF8.GetString(data);
        }

        internal static byte[] GetBytes(string data)
        {
            return System.Text.Encoding.UTF8.GetBytes(data);
        }


    }
}
