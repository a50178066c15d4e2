using System;
using System.Collections.Generic;

namespace Pridevio.Utils
{
    /// <summary>
    /// Process-wide in-memory cache whose entries expire a number of hours after they are set.
    /// </summary>
    static class CacheUtil
    {
        private static readonly Dictionary<string, KeyValuePair<DateTime, object>> items = new Dictionary<string, KeyValuePair<DateTime, object>>();

        /// <summary>
        /// Returns null for a missing or expired key.
        /// </summary>
        public static object Get(string key)
        {
            if (key == null) return null;
            lock (items)
            {
                KeyValuePair<DateTime, object> item;
                if (!items.TryGetValue(key, out item))
                {
                    return null;
                }
                if (item.Key <= DateTime.Now)
                {
                    items.Remove(key);
                    return null;
                }
                return item.Value;
            }
        }

        /// <summary>
        /// Stores the value for the given number of hours, replacing any earlier value.
        /// </summary>
        public static void Set(string key, object value, int hours)
        {
            if (key == null) return;
            lock (items)
            {
                items[key] = new KeyValuePair<DateTime, object>(DateTime.Now.AddHours(hours), value);
            }
        }

        public static void Remove(string key)
        {
            if (key == null) return;
            lock (items)
            {
                items.Remove(key);
            }
        }

        public static void RemoveAll()
        {
            lock (items)
            {
                items.Clear();
            }
        }
    }
}
