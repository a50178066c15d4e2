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
    }
}
