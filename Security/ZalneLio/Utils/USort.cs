using System;
using System.Collections.Generic;

namespace ZalneLio.Utils
{
    /// <summary>
    /// Orders strings by the number in their trailing digits, for example "page2" before "page10".
    /// </summary>
    class USort : Comparer<string>
    {
        public override int Compare(string x, string y)
        {
            // Subtraction can overflow when the two numbers are far apart, such as large positive
            // against large negative.
            return Getnum(x) - Getnum(y);
        }

        /// <summary>
        /// Collects the digits from the end of the string backwards. A string with no trailing
        /// digits counts as 0, and a number too large for int counts as int.MaxValue.
        /// </summary>
        private int Getnum(string s)
        {
            string str = string.Empty;

            for (int i = s.Length - 1; i >= 0; i--)
            {
                if (s[i] >= '0' && s[i] <= '9')
                {
                    str = s[i].ToString() + str;
                }
                else
                {
                    break;
                }
            }
            int num;
            if (!int.TryParse(str, out num))
            {
                num = str.Length == 0 ? 0 : int.MaxValue;
            }
            return num;
        }
    }
}
