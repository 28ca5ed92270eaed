/*
 * Null-tolerant readers for LINQ to XML. Each helper checks for a null element or attribute before
 * reading, so calls can be chained through missing parts and fall back to null, an empty sequence
 * or the given default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Reading XML elements and attributes that may be missing or malformed.
    /// </summary>
    public static class XmlExtensions
    {
        public static XElement GetElementOrNull(this XElement element, string name)
        {
            return element == null ? null : element.Element(name);
        }

        public static IEnumerable<XElement> GetElementsOrEmpty(this XElement element, string name)
        {
            return element == null ? Enumerable.Empty<XElement>() : element.Elements(name);
        }

        public static int GetElementIntVal(this XElement element, string name, int defaultValue)
        {
            var child = element.GetElementOrNull(name);
            int value;
            // Falls back when the child is missing or its text is not a whole number; for example,
            // "4.5" gives defaultValue.
            return child != null && int.TryParse(child.Value, out value) ? value : defaultValue;
        }

        public static string GetAttributeValueOrNull(this XElement element, string name)
        {
            var attribute = element == null ? null : element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        public static int GetAttributeIntVal(this XElement element, string name, int defaultValue)
        {
            int value;
            return int.TryParse(element.GetAttributeValueOrNull(name), out value) ? value : defaultValue;
        }

        /// <summary>
        /// The attribute as a member of the enum (by name or number), or the enum's default.
        /// </summary>
        public static TEnum GetAttributeEnumVal<TEnum>(this XElement element, string name) where TEnum : struct
        {
            TEnum value;
            // The match is case-insensitive. A numeric string parses even when no member has that
            // value, and a missing attribute gives default(TEnum).
            return Enum.TryParse(element.GetAttributeValueOrNull(name), true, out value) ? value : default(TEnum);
        }
    }
}
