using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class JsonHelper
{
    /// <summary>
    /// The JSON text of each element of the array under key; none when the key holds no array.
    /// </summary>
    public static string[] GetJsonObjectArray(string json, string key)
    {
        JArray array = JObject.Parse(json)[key] as JArray;
        if (array == null) return new string[0];
        return array.Select(element => element.ToString(Formatting.None)).ToArray();
    }
}
