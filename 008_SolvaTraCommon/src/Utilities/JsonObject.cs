using Newtonsoft.Json.Linq;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// A JSON object as received from a service.
    /// </summary>
    public class JsonObject
    {
        private readonly JObject _json;

        public JsonObject(JObject json)
        {
            _json = json;
        }

        public static JsonObject Parse(string json)
        {
            return new JsonObject(JObject.Parse(json));
        }

        /// <summary>
        /// The value of the named property as text, or null when the object has no such value.
        /// </summary>
        public string TryGetString(string name)
        {
            JToken token;
            if (_json == null || !_json.TryGetValue(name, out token) || token.Type == JTokenType.Null)
            {
                return null;
            }

            return token.ToString();
        }

        public override string ToString()
        {
            return _json == null ? string.Empty : _json.ToString();
        }
    }
}
