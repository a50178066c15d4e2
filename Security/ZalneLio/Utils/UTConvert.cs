/*
 * Extracts the text between two markers in a string and returns an empty string on any failure.
 */
using System;
using System.Collections.Generic;

namespace ZalneLio.Utils
{
    class UTConvert
    {

        /// <summary>
        /// Example: ("a[b]c", "[", "]") returns "b". Only the first start marker and the first end
        /// marker after it are used. A missing marker returns "", and a null source throws inside
        /// the try, is logged, and also returns "".
        /// </summary>
        public static string MidStrEx(string sourse, string startstr, string endstr)
        {
            string result = string.Empty;
            try
            {
                int startindex, endindex;
                startindex = sourse.IndexOf(startstr);
                if (startindex == -1)
                    return result;
                string tmpstr = sourse.Substring(startindex + startstr.Length);
                endindex = tmpstr.IndexOf(endstr);
                if (endindex == -1)
                    return result;
                result = tmpstr.Remove(endindex);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            return result;
        }
    }
}
