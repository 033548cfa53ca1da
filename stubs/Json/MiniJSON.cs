// Stand-in for the MiniJSON plug-in: JSON text to Dictionary<string, object>, List<object>, long, double,
// string, bool and null, over Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Returns null for invalid JSON.</summary>
        public static object Deserialize(string json)
        {
            try
            {
                // A null json makes Newtonsoft throw ArgumentNullException, which this catch does
                // not take, unlike MiniJSON, which returns null.
                return ToObject(JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JTokenType.Array: return token.Select(ToObject).ToList();
                case JTokenType.Integer: return (long)token;
                case JTokenType.Float: return (double)token;
                case JTokenType.String: return (string)token;
                case JTokenType.Boolean: return (bool)token;
                default: return null;
            }
        }
    }
}
