// Stand-in for the PerfectJSON plug-in: fills an existing object's public fields and settable properties
// from JSON text, over Newtonsoft.Json.
using Newtonsoft.Json;

public enum JsonOptions { DEFAULT }

public static class PerfectJSON
{
    public static void DeserializeOverwrite(string json, object target, JsonOptions options)
    {
        JsonConvert.PopulateObject(json, target, new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });
    }
}
