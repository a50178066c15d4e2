using System.Text.RegularExpressions;

namespace Pridevio.Utils
{
    static class ValidateUtil
    {
        /// <summary>
        /// A result code of "0" means success.
        /// </summary>
        public static bool IsResultOk(string code)
        {
            return "0".Equals(code);
        }

        public static bool IsResultFail(string code)
        {
            return !IsResultOk(code);
        }

        /// <summary>
        /// True for a non-empty text of ASCII letters and digits only.
        /// </summary>
        public static bool IsNumberAndLitter(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, "^[A-Za-z0-9]+$");
        }
    }
}
