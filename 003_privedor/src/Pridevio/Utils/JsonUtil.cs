using System.Collections.Generic;
using Newtonsoft.Json;
using Pridevio.Entities;

namespace Pridevio.Utils
{
    /// <summary>
    /// JSON helpers over Newtonsoft.Json with its default settings.
    /// </summary>
    static class JsonUtil
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Members whose value is null are left out of the text.
        /// </summary>
        public static string SerializeIgnoreNull(object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static Dictionary<string, TV> DeserializeDict<TV>(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, TV>>(json);
        }

        /// <summary>
        /// Reads a server answer of the form {"Code":..,"Message":..,"Result":..}, with Result of
        /// type T.
        /// </summary>
        public static UtcResult<T> DeserializeJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<UtcResult<T>>(json);
        }
    }
}
