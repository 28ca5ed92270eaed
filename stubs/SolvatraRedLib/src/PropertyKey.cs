// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SolvatraRedLib
{
    /// <summary>
    /// A property as the callers name it: a property tag (int, uint, enum or a
    /// ".../mapi/proptag/0xNNNNNNNN" schema name) or a named property (".../mapi/id/{guid}/0xNNNN",
    /// ".../mapi/string/{guid}/name", or a tag handed out by GetIDsFromNames).
    /// </summary>
    internal sealed class PropertyKey
    {
        private const string ProptagPrefix = "http://schemas.microsoft.com/mapi/proptag/";
        private const string IdPrefix = "http://schemas.microsoft.com/mapi/id/";
        private const string StringPrefix = "http://schemas.microsoft.com/mapi/string/";

        private static readonly object _namesLock = new object();
        private static readonly List<string> _namedIds = new List<string>();

        private PropertyKey(int tag, string name)
        {
            Tag = tag;
            Name = name;
        }

        /// <summary>The full tag, 0 for a named property.</summary>
        public int Tag { get; private set; }

        /// <summary>The property id (upper 16 bits of the tag).</summary>
        public int Id
        {
            get { return (Tag >> 16) & 0xFFFF; }
        }

        /// <summary>The property type (lower 16 bits of the tag).</summary>
        public int PropType
        {
            get { return Tag & 0xFFFF; }
        }

        /// <summary>The canonical name of a named property ("{guid}/id" or "{guid}/name"), else null.</summary>
        public string Name { get; private set; }

        /// <summary>The key under which a property without a mapping is kept in the message file.</summary>
        public string StorageKey
        {
            get { return Name ?? "0x" + Id.ToString("X4"); }
        }

        public static PropertyKey Parse(object key)
        {
            if (key == null || key == System.Type.Missing)
            {
                throw MapiErrors.InvalidParameter("property");
            }
            var text = key as string;
            if (text == null)
            {
                return FromTag(unchecked((int)Convert.ToInt64(key, CultureInfo.InvariantCulture)));
            }
            if (text.StartsWith(ProptagPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return FromTag(unchecked((int)ParseHex(text.Substring(ProptagPrefix.Length))));
            }
            if (text.StartsWith(IdPrefix, StringComparison.OrdinalIgnoreCase))
            {
                var parts = text.Substring(IdPrefix.Length).Split('/');
                if (parts.Length == 2)
                {
                    // The id part may carry a type suffix (0x8105001F); the id is its upper half
                    // when it is longer than four hex digits.
                    var id = ParseHex(parts[1]);
                    if (id > 0xFFFF)
                    {
                        id >>= 16;
                    }
                    return new PropertyKey(0, NamedId(parts[0], (int)id));
                }
            }
            if (text.StartsWith(StringPrefix, StringComparison.OrdinalIgnoreCase))
            {
                var rest = text.Substring(StringPrefix.Length);
                int slash = rest.IndexOf('/');
                if (slash > 0)
                {
                    return new PropertyKey(0, rest.Substring(0, slash).ToLowerInvariant() + "/" + rest.Substring(slash + 1));
                }
            }
            int tag;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tag))
            {
                return FromTag(tag);
            }
            throw MapiErrors.InvalidParameter(text);
        }

        public static string NamedId(string guid, int id)
        {
            return guid.ToLowerInvariant() + "/0x" + id.ToString("X4");
        }

        /// <summary>
        /// Hands out a tag (PT_UNSPECIFIED) in the named range for a named property, the same tag
        /// for the same name for the life of the process.
        /// </summary>
        public static int GetIdFromName(string guid, object name)
        {
            var named = name is string ? guid.ToLowerInvariant() + "/" + name : NamedId(guid, Convert.ToInt32(name, CultureInfo.InvariantCulture));
            lock (_namesLock)
            {
                int index = _namedIds.IndexOf(named);
                if (index < 0)
                {
                    _namedIds.Add(named);
                    index = _namedIds.Count - 1;
                }
                return (0x8000 + index) << 16;
            }
        }

        private static PropertyKey FromTag(int tag)
        {
            int id = (tag >> 16) & 0xFFFF;
            if (id >= 0x8000)
            {
                lock (_namesLock)
                {
                    if (id - 0x8000 < _namedIds.Count)
                    {
                        return new PropertyKey(0, _namedIds[id - 0x8000]);
                    }
                }
                throw MapiErrors.NotFound("named property 0x" + tag.ToString("X8"));
            }
            return new PropertyKey(tag, null);
        }

        private static long ParseHex(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            long value;
            if (!long.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                throw MapiErrors.InvalidParameter(text);
            }
            return value;
        }
    }
}
