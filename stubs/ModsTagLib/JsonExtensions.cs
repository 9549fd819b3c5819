// Stand-in for ModsTagLib's JSON helpers: extension methods that hand on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace ModsTagLib.NewtonsoftJson.Linq
{
    public static class JsonExtensions
    {
        /// <summary>The value under key as T; default of T when the key is missing.</summary>
        public static T GetValue<T>(this JObject obj, string key) => obj.Value<T>(key);

        /// <summary>The array under key; null when the key is missing.</summary>
        public static JArray GetArray(this JObject obj, string key) => obj[key] as JArray;

        public static T ToValue<T>(this JToken token) => token.Value<T>();

        public static JObject ToObject(this JToken token) => (JObject)token;
    }
}
