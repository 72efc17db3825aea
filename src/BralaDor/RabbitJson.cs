using Newtonsoft.Json;

namespace BralaDor
{
    /// <summary>
    /// JSON text to objects and back, with Newtonsoft.Json.
    /// </summary>
    public static class RabbitJson
    {
        /// <summary>
        /// The T the JSON text describes; default for null or empty text.
        /// </summary>
        public static T ConvertJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
