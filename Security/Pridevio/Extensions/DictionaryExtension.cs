/*
 * Extension methods read request parameters from any string-keyed dictionary. GetBoolean builds on
 * GetString, so both treat a null map, null key, missing key or null value alike.
 */
using System.Collections.Generic;

namespace Pridevio.Extensions
{
    /// <summary>
    /// 请求参数字典的取值扩展
    /// </summary>
    static class DictionaryExtension
    {
        /// <summary>
        /// 取参数的字符串值，没有该参数时返回null
        /// </summary>
        public static string GetString<TValue>(this IDictionary<string, TValue> map, string key)
        {
            TValue value;
            if (map == null || key == null || !map.TryGetValue(key, out value) || value == null)
            {
                return null;
            }
            return value.ToString();
        }

        /// <summary>
        /// 取参数的布尔值（true/false 或其文本），没有该参数或不是布尔值时返回false
        /// </summary>
        public static bool GetBoolean<TValue>(this IDictionary<string, TValue> map, string key)
        {
            bool result;
            // Only "true" or "false", in any case, parse; "1", "yes" or a null string fail
            // TryParse and give false.
            return bool.TryParse(map.GetString(key), out result) && result;
        }
    }
}
