// Stand-in for Mono.Android's Org.Json (JSONArray, JSONObject), on System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Org.Json
{
    public partial class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }

    public partial class JSONArray : Java.Lang.Object
    {
        readonly JsonArray array;

        public JSONArray() { array = new JsonArray(); }
        /// <summary>
        /// Elements are stored as their ToString() text, so numbers and booleans read back as
        /// strings, unlike Android's JSONArray, which keeps their types.
        /// </summary>
        public JSONArray(System.Collections.ICollection copyFrom)
        {
            array = new JsonArray();
            foreach (var o in copyFrom) array.Add(JsonValue.Create(o?.ToString()));
        }
        public JSONArray(string json)
        {
            try { array = JsonNode.Parse(json) as JsonArray ?? throw new JSONException("Value " + json + " cannot be converted to JSONArray"); }
            catch (JsonException e) { throw new JSONException(e.Message); }
        }

        public int Length() => array.Count;
        /// <summary>
        /// An index outside the array throws ArgumentOutOfRangeException, not Android's
        /// JSONException.
        /// </summary>
        public string GetString(int index)
        {
            var n = array[index];
            return n is JsonValue v && v.TryGetValue<string>(out var s) ? s : n?.ToJsonString();
        }
        public JSONArray Put(string value) { array.Add(JsonValue.Create(value)); return this; }
        public override string ToString() => array.ToJsonString();
    }

    public partial class JSONObject : Java.Lang.Object
    {
        readonly JsonObject obj;
        public JSONObject() { obj = new JsonObject(); }
        public JSONObject(string json)
        {
            try { obj = JsonNode.Parse(json) as JsonObject ?? throw new JSONException("Value " + json + " cannot be converted to JSONObject"); }
            catch (JsonException e) { throw new JSONException(e.Message); }
        }
        public string GetString(string name) => obj[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : obj[name]?.ToJsonString() ?? throw new JSONException("No value for " + name);
        public JSONObject Put(string name, string value) { obj[name] = value; return this; }
        public bool Has(string name) => obj.ContainsKey(name);
        public override string ToString() => obj.ToJsonString();
    }
}
