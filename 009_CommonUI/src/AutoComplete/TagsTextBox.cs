using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// Tags typed as text: Enter or a comma makes the typed word a tag (lower case, white space made
    /// dashes, a tag only once). While typing, the tags already picked in this box are offered again.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class TagsTextBox : ItemsTextBox<MinevioTag>
    {
        private readonly List<MinevioTag> _knownTags = new List<MinevioTag>();

        public IMinevioServiceProvider ServiceProvider { get; set; }

        public static string NormalizeTag(string text)
        {
            var parts = (text ?? string.Empty).Trim().Trim(',').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return string.Join("-", parts).ToLowerInvariant();
        }

        protected override MinevioTag CreateItemFromText(string text)
        {
            var name = NormalizeTag(text);
            return name.Length == 0 ? null : new MinevioTag(name);
        }

        protected override void InsertItem(List<MinevioTag> items, MinevioTag item)
        {
            if (!items.Any(t => string.Equals(t.Name, item.Name, StringComparison.OrdinalIgnoreCase)))
            {
                items.Add(item);
            }
            if (!_knownTags.Any(t => string.Equals(t.Name, item.Name, StringComparison.OrdinalIgnoreCase)))
            {
                _knownTags.Add(item);
            }
        }

        protected override void Search(SearchData data)
        {
            var query = NormalizeTag(data.Query);
            var picked = Items;
            SearchCompleted(data, _knownTags.Where(t => t.Name.StartsWith(query, StringComparison.OrdinalIgnoreCase) && !picked.Any(p => p.Name == t.Name)).ToArray());
        }
    }
}
