// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MimeKit;

namespace SolvatraRedLib
{
    /// <summary>
    /// Properties that have no place in a plain MIME message (named properties, flags, user
    /// properties) are kept in "X-Mapi-Property: key type base64(value)" headers of the .eml file.
    /// </summary>
    internal static class MessageProperties
    {
        public const string HeaderName = "X-Mapi-Property";

        public static object Get(HeaderList headers, string key)
        {
            return Get(headers.Where(h => h.Field.Equals(HeaderName, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value), key);
        }

        /// <summary>The value of key among "key type base64" lines, null when absent.</summary>
        public static object Get(IEnumerable<string> lines, string key)
        {
            foreach (var line in lines)
            {
                // An empty value has an empty base64 part.
                var parts = line.Trim().Split(' ');
                if (parts.Length >= 2 && parts[0] == key)
                {
                    return Decode(parts[1], parts.Length == 3 ? Encoding.UTF8.GetString(Convert.FromBase64String(parts[2])) : string.Empty);
                }
            }
            return null;
        }

        /// <summary>The "key type base64" line for a value.</summary>
        public static string ToLine(string key, object value)
        {
            string type;
            string text;
            Encode(value, out type, out text);
            return key + " " + type + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static void Set(HeaderList headers, string key, object value)
        {
            var existing = headers.Where(h => h.Field.Equals(HeaderName, StringComparison.OrdinalIgnoreCase) &&
                                              h.Value.Trim().Split(' ')[0] == key).ToList();
            foreach (var header in existing)
            {
                headers.Remove(header);
            }
            if (value == null)
            {
                return;
            }
            headers.Add(HeaderName, ToLine(key, value));
        }

        private static void Encode(object value, out string type, out string text)
        {
            if (value is bool)
            {
                type = "b";
                text = (bool)value ? "1" : "0";
            }
            else if (value is int || value is short || value is Enum)
            {
                type = "i";
                text = Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            else if (value is long)
            {
                type = "l";
                text = ((long)value).ToString(CultureInfo.InvariantCulture);
            }
            else if (value is double || value is float || value is decimal)
            {
                type = "f";
                text = Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
            }
            else if (value is DateTime)
            {
                type = "d";
                text = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            else if (value is byte[])
            {
                type = "x";
                text = Convert.ToBase64String((byte[])value);
            }
            else
            {
                type = "s";
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object Decode(string type, string text)
        {
            switch (type)
            {
                case "b":
                    return text == "1";
                case "i":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "l":
                    return long.Parse(text, CultureInfo.InvariantCulture);
                case "f":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "d":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "x":
                    return Convert.FromBase64String(text);
                default:
                    return text;
            }
        }
    }
}
