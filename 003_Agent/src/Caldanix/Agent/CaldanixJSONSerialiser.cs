using System.Collections.Generic;
using System.Text.Json;

namespace Caldanix.Agent
{
    /// <summary>
    /// Writes a dictionary as one JSON object, keys as text, in insertion order.
    /// </summary>
    class CaldanixJSONSerialiser
    {
        public static readonly CaldanixJSONSerialiser Instance = new CaldanixJSONSerialiser();

        public string Jsonize(Dictionary<object, object> dic)
        {
            Dictionary<string, object> named = new Dictionary<string, object>();
            foreach (KeyValuePair<object, object> pair in dic)
            {
                named[pair.Key.ToString()] = pair.Value;
            }
            return JsonSerializer.Serialize(named);
        }
    }
}
