/*
 * String helpers: extracting the text between two markers, and recognising and removing a
 * seven-character prefix from a digest.
 */
using System;
using System.Collections.Generic;
using Pridevio.Entities;
using Newtonsoft.Json;
namespace ZalneLio.Utils
{
    class UTConvert
    {
        /// <summary>
        /// 截取字符串
        /// :可用于从返回的<Response></Response>中截取中间值，或者比较两个字符串出现的位置截取中间内容
        /// </summary>
        /// <param name="sourse">字符串来源，可以是默认返回的字符串</param>
        /// <param name="startstr">开始字符串</param>
        /// <param name="endstr">结束字符串</param>
        /// <returns>返回截取的中间值，截取失败为空，原值不变</returns>
        public static string MidStrEx(string sourse, string startstr, string endstr)
        {
            // Finds the first startstr, then the first endstr after it. For
            // <Response>OK</Response> with those two tags, the result is OK. A missing marker or a
            // thrown error gives an empty string.
            string result = string.Empty;
            try
            {
                int startindex, endindex;
                startindex = sourse.IndexOf(startstr);
                if (startindex == -1)
                {
                    return result;
                }
                string tmpstr = sourse.Substring(startindex + startstr.Length);
                endindex = tmpstr.IndexOf(endstr);
                if (endindex == -1)
                {
                    return result;
                }
                result = tmpstr.Remove(endindex);
            }
            catch (Exception error)
            {
                Globals.logger.Error(error);
            }
            return result;
        }

        /// <summary>
        /// On a match the prefix is removed from abs through ref and true is returned; otherwise
        /// abs is left as it was.
        /// </summary>
        public static bool AreEnvelopeDigest(ref string abs)
        {
            if (!string.IsNullOrEmpty(abs) && abs.StartsWith("UESP7D="))
            {
                abs = abs.Substring(7);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like AreEnvelopeDigest but checks the other prefix.
        /// </summary>
        public static bool AreBase64Digest(ref string abs)
        {
            if (!string.IsNullOrEmpty(abs) && abs.StartsWith("UESB64="))
            {
                abs = abs.Substring(7);
                return true;
            }
            return false;
        }
    }
}
