using System.Collections.Generic;
using System.Text.Json;

namespace Caldanix.Agent
{
    /// <summary>
    /// Decodes JSON text into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, double,
    /// bool and null.
    /// </summary>
    class CaldanixJSONParser
    {
        private string mJson;

        public CaldanixJSONParser(string json)
        {
            mJson = json;
        }

        public object Decode()
        {
            using (JsonDocument document = JsonDocument.Parse(mJson))
            {
                return Decode(document.RootElement);
            }
        }

        private static object Decode(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dic[property.Name] = Decode(property.Value);
                    }
                    return dic;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(Decode(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
