using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// A JSON value as received from a service: an object (Dictionary), an array (Array) or a single
    /// value. Objects and arrays hold their members as JsonObjects, so a change made through a member
    /// shows in the whole tree. Reading and writing text is done by Newtonsoft.Json.
    /// </summary>
    public class JsonObject
    {
        private static readonly JsonSerializerSettings ParseSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private readonly Dictionary<string, JsonObject> _dictionary;
        private readonly JsonObject[] _array;
        private readonly object _value;

        public JsonObject(JToken json)
        {
            switch (json == null ? JTokenType.Null : json.Type)
            {
                case JTokenType.Object:
                    _dictionary = ((JObject)json).Properties().ToDictionary(p => p.Name, p => new JsonObject(p.Value));
                    break;
                case JTokenType.Array:
                    _array = json.Select(t => new JsonObject(t)).ToArray();
                    break;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    break;
                default:
                    _value = ((JValue)json).Value;
                    break;
            }
        }

        private JsonObject(Dictionary<string, JsonObject> dictionary, JsonObject[] array, object value)
        {
            _dictionary = dictionary;
            _array = array;
            _value = value;
        }

        /// <summary>
        /// Wraps a value: null, a string, number, bool or DateTime, a JsonObject, a dictionary of
        /// JsonObjects (an object, sharing the given dictionary) or a sequence of JsonObjects (an array).
        /// </summary>
        public static JsonObject Create(object value)
        {
            var json = value as JsonObject;
            if (json != null)
            {
                return json;
            }

            var dictionary = value as Dictionary<string, JsonObject>;
            if (dictionary != null)
            {
                return new JsonObject(dictionary, null, null);
            }

            var items = value as IEnumerable<JsonObject>;
            if (items != null)
            {
                return new JsonObject(null, items.ToArray(), null);
            }

            if (value is Enum)
            {
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            return new JsonObject(null, null, value);
        }

        public static JsonObject Parse(string json)
        {
            return Deserialize(json);
        }

        public static JsonObject Deserialize(string json)
        {
            return new JsonObject(JsonConvert.DeserializeObject<JToken>(json, ParseSettings));
        }

        public static string Serialize(JsonObject json)
        {
            return json == null ? "null" : json.ToJToken().ToString(Formatting.None);
        }

        public static explicit operator string(JsonObject json)
        {
            return json == null ? null : json.IsValue ? json.String : Serialize(json);
        }

        public bool IsArray
        {
            get { return _array != null; }
        }

        public bool IsDictionary
        {
            get { return _dictionary != null; }
        }

        private bool IsValue
        {
            get { return _array == null && _dictionary == null; }
        }

        /// <summary>
        /// The members of an object (null for an array or a value). Changes are changes of this object.
        /// </summary>
        public Dictionary<string, JsonObject> Dictionary
        {
            get { return _dictionary; }
        }

        /// <summary>
        /// The items of an array (null for an object or a value).
        /// </summary>
        public JsonObject[] Array
        {
            get { return _array; }
        }

        /// <summary>
        /// The value as text: null for JSON null, an object or an array.
        /// </summary>
        public string String
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }

                if (_value is DateTime)
                {
                    return ((DateTime)_value).ToString("o", CultureInfo.InvariantCulture);
                }

                if (_value is bool)
                {
                    return (bool)_value ? "true" : "false";
                }

                return Convert.ToString(_value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The value as a number (a number written as text too); 0 when it is none.
        /// </summary>
        public long Long
        {
            get
            {
                long result;
                return TryConvertLong(out result) ? result : 0;
            }
        }

        /// <summary>
        /// The number of members of an object or items of an array; 0 for a value.
        /// </summary>
        public int Count
        {
            get { return _dictionary != null ? _dictionary.Count : _array != null ? _array.Length : 0; }
        }

        public JsonObject this[int index]
        {
            get
            {
                if (_array == null)
                {
                    throw new InvalidOperationException("Not a JSON array");
                }

                return _array[index];
            }
        }

        public JsonObject this[string name]
        {
            get
            {
                JsonObject value = TryGetValue(name);
                if (value == null)
                {
                    throw new KeyNotFoundException("The JSON object has no [" + name + "]");
                }

                return value;
            }
            set
            {
                if (_dictionary == null)
                {
                    throw new InvalidOperationException("Not a JSON object, cannot set [" + name + "]");
                }

                _dictionary[name] = value ?? Create(null);
            }
        }

        /// <summary>
        /// The named member, or null when there is none (or this is not an object).
        /// </summary>
        public JsonObject TryGetValue(string name)
        {
            JsonObject value;
            return _dictionary != null && _dictionary.TryGetValue(name, out value) ? value : null;
        }

        public string GetString(string name)
        {
            return this[name].String;
        }

        public string TryGetString(string name)
        {
            return TryGetString(name, false);
        }

        /// <summary>
        /// The named value as text; when it is missing or null, an empty string if asked for, else null.
        /// </summary>
        public string TryGetString(string name, bool emptyIfMissing)
        {
            JsonObject value = TryGetValue(name);
            string text = value == null ? null : value.IsValue ? value.String : Serialize(value);
            return text ?? (emptyIfMissing ? string.Empty : null);
        }

        public int TryGetInteger(string name)
        {
            return TryGetInteger(name, 0);
        }

        public int TryGetInteger(string name, int defaultValue)
        {
            return (int)TryGetLong(name, defaultValue);
        }

        public long TryGetLong(string name)
        {
            return TryGetLong(name, 0);
        }

        public long TryGetLong(string name, long defaultValue)
        {
            JsonObject value = TryGetValue(name);
            long result;
            return value != null && value.TryConvertLong(out result) ? result : defaultValue;
        }

        /// <summary>
        /// The named number, or the default (null allowed) when there is none.
        /// </summary>
        public long? TryGetLong(string name, long? defaultValue)
        {
            JsonObject value = TryGetValue(name);
            long result;
            return value != null && value.TryConvertLong(out result) ? result : defaultValue;
        }

        public bool TryGetBoolean(string name)
        {
            return TryGetBoolean(name, false);
        }

        public bool TryGetBoolean(string name, bool defaultValue)
        {
            JsonObject value = TryGetValue(name);
            if (value == null || value._value == null)
            {
                return defaultValue;
            }

            if (value._value is bool)
            {
                return (bool)value._value;
            }

            bool result;
            if (bool.TryParse(value.String, out result))
            {
                return result;
            }

            long number;
            return value.TryConvertLong(out number) ? number != 0 : defaultValue;
        }

        public DateTime TryGetDateTime(string name)
        {
            return TryGetDateTime(name, null);
        }

        /// <summary>
        /// The named value as a time: a JSON date text (ISO 8601) or a DateTime put in by Create;
        /// when there is none, the default, or DateTime.MinValue without one.
        /// </summary>
        public DateTime TryGetDateTime(string name, DateTime? defaultValue)
        {
            JsonObject value = TryGetValue(name);
            if (value == null || value._value == null)
            {
                return defaultValue ?? DateTime.MinValue;
            }

            if (value._value is DateTime)
            {
                return (DateTime)value._value;
            }

            DateTimeOffset result;
            if (DateTimeOffset.TryParse(value.String, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                || DateTimeOffset.TryParseExact(value.String.Length > 5 ? value.String.Insert(value.String.Length - 2, ":") : value.String, "yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result.LocalDateTime;
            }

            return defaultValue ?? DateTime.MinValue;
        }

        public JsonObject[] TryGetArray(string name)
        {
            return TryGetArray(name, false);
        }

        /// <summary>
        /// The named array; when it is missing or not an array, an empty array if asked for, else null.
        /// </summary>
        public JsonObject[] TryGetArray(string name, bool emptyIfMissing)
        {
            JsonObject value = TryGetValue(name);
            if (value != null && value.IsArray)
            {
                return value._array;
            }

            return emptyIfMissing ? new JsonObject[0] : null;
        }

        /// <summary>
        /// True when both hold the same JSON (same members, items and values), compared member by member.
        /// </summary>
        public bool EqualsFast(JsonObject other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (_dictionary != null || other._dictionary != null)
            {
                if (_dictionary == null || other._dictionary == null || _dictionary.Count != other._dictionary.Count)
                {
                    return false;
                }

                foreach (var pair in _dictionary)
                {
                    JsonObject otherValue;
                    if (!other._dictionary.TryGetValue(pair.Key, out otherValue) || !(pair.Value == null ? otherValue == null : pair.Value.EqualsFast(otherValue)))
                    {
                        return false;
                    }
                }

                return true;
            }

            if (_array != null || other._array != null)
            {
                if (_array == null || other._array == null || _array.Length != other._array.Length)
                {
                    return false;
                }

                for (int i = 0; i < _array.Length; i++)
                {
                    if (!(_array[i] == null ? other._array[i] == null : _array[i].EqualsFast(other._array[i])))
                    {
                        return false;
                    }
                }

                return true;
            }

            return string.Equals(String, other.String, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return Serialize(this);
        }

        private bool TryConvertLong(out long result)
        {
            result = 0;
            if (_value == null || _value is bool || _value is DateTime)
            {
                return false;
            }

            if (_value is double || _value is float || _value is decimal)
            {
                result = Convert.ToInt64(_value, CultureInfo.InvariantCulture);
                return true;
            }

            return long.TryParse(String, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        private JToken ToJToken()
        {
            if (_dictionary != null)
            {
                var json = new JObject();
                foreach (var pair in _dictionary)
                {
                    json[pair.Key] = pair.Value == null ? JValue.CreateNull() : pair.Value.ToJToken();
                }

                return json;
            }

            if (_array != null)
            {
                return new JArray(_array.Select(item => item == null ? JValue.CreateNull() : item.ToJToken()));
            }

            return _value == null ? JValue.CreateNull() : new JValue(_value);
        }
    }
}
