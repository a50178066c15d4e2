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

        /// <summary>
        /// A JSON object's members; with TV string, a member that is an object or array comes as its
        /// JSON text (callers parse Result again).
        /// </summary>
        public static Dictionary<string, TV> DeserializeDict<TV>(string json)
        {
            if (typeof(TV) != typeof(string))
                return JsonConvert.DeserializeObject<Dictionary<string, TV>>(json);
            Dictionary<string, TV> dict = new Dictionary<string, TV>();
            foreach (var member in Newtonsoft.Json.Linq.JObject.Parse(json))
                dict[member.Key] = (TV)(object)(member.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null ? null
                    : member.Value is Newtonsoft.Json.Linq.JValue value ? value.ToString() : member.Value.ToString(Formatting.None));
            return dict;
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
