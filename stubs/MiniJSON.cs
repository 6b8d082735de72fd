// Stand-in for MiniJSON: encodes and decodes JSON to Hashtable / ArrayList / string / double / bool /
// null, handing the parsing to Newtonsoft.Json. Text that is not JSON decodes to null.
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MiniJSON
{
    public static string jsonEncode(object json) => JsonConvert.SerializeObject(json);

    public static object jsonDecode(string json)
    {
        try
        {
            return Convert(JToken.Parse(json));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static object Convert(JToken token)
    {
        switch (token)
        {
            case JObject obj:
                var table = new Hashtable();
                foreach (var property in obj.Properties()) table[property.Name] = Convert(property.Value);
                return table;
            case JArray array:
                return new ArrayList(array.Select(Convert).ToList());
            case JValue value when value.Type == JTokenType.Integer || value.Type == JTokenType.Float:
                return value.Value<double>();
            default:
                return ((JValue)token).Value;
        }
    }
}
