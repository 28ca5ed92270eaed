// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace SolvatraRedLib
{
    /// <summary>
    /// The messages of a folder (or its hidden items), 1-based, in the order they were added.
    /// The list is read from disk when first used and again on Count.
    /// </summary>
    public sealed class RDOItems : IRDOItems
    {
        private static readonly Regex ConditionRegex = new Regex(
            @"^\s*(""(?<schema>[^""]+)""|\[(?<name>[^\]]+)\])\s*(?<op>=|<>)\s*('(?<text>(?:[^']|'')*)'|(?<number>[-\d.]+))\s*$");

        private readonly RDOFolder _folder;
        private readonly string _directoryPath;
        private List<string> _files;
        private List<Func<RDOMail, bool>> _findConditions;
        private int _findPosition;

        internal RDOItems(RDOFolder folder, string directoryPath)
        {
            _folder = folder;
            _directoryPath = directoryPath;
        }

        public int Count
        {
            get
            {
                _files = null;
                return Files.Count;
            }
        }

        [IndexerName("Default")]
        public RDOMail this[int index]
        {
            get
            {
                var files = Files;
                if (index < 1 || index > files.Count)
                {
                    throw MapiErrors.NotFound("item " + index);
                }
                return _folder.OpenMessage(files[index - 1]);
            }
        }

        public RDOMail Item(object index)
        {
            return this[Convert.ToInt32(index, CultureInfo.InvariantCulture)];
        }

        /// <summary>A new, unsaved item of the folder: an rdoItemType/OlItemType number or a message class.</summary>
        public RDOMail Add(object type = null)
        {
            var messageClass = type as string;
            if (messageClass == null)
            {
                var itemType = type == null || type == System.Type.Missing ? rdoItemType.olMailItem : (rdoItemType)Convert.ToInt32(type, CultureInfo.InvariantCulture);
                messageClass = MessageClassOf(itemType);
            }
            _files = null;
            return _folder.CreateMessage(_directoryPath, messageClass);
        }

        /// <summary>
        /// The first item matching the filter: conditions joined by AND, each a quoted schema name
        /// ("http://schemas.microsoft.com/mapi/proptag/0x001A001F") or a bracketed property name
        /// ([Subject]) compared with = or &lt;&gt; to a quoted text or a number. Null when none.
        /// </summary>
        public RDOMail Find(string filter)
        {
            _findConditions = Regex.Split(filter ?? string.Empty, @"\s+AND\s+", RegexOptions.IgnoreCase)
                .Select(ParseCondition)
                .ToList();
            _findPosition = 0;
            _files = null;
            return FindNext();
        }

        public RDOMail FindNext()
        {
            if (_findConditions == null)
            {
                return null;
            }
            var files = Files;
            while (_findPosition < files.Count)
            {
                var file = files[_findPosition++];
                RDOMail mail;
                try
                {
                    mail = _folder.OpenMessage(file);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    continue;
                }
                if (_findConditions.All(condition => condition(mail)))
                {
                    return mail;
                }
            }
            return null;
        }

        public MAPITable MAPITable
        {
            get
            {
                return new MAPITable(
                    () => Files.Select(file => (IPropertySource)new RDOMail(_folder.Session, _folder.LocalStore, _directoryPath, file, null)).ToList(),
                    0x0FFF0102);
            }
        }

        private List<string> Files
        {
            get
            {
                if (_files == null)
                {
                    _files = Directory.Exists(_directoryPath)
                        ? Directory.GetFiles(_directoryPath, "*" + LocalStore.MessageExtension)
                            .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                            .ToList()
                        : new List<string>();
                }
                return _files;
            }
        }

        private static string MessageClassOf(rdoItemType itemType)
        {
            switch (itemType)
            {
                case rdoItemType.olAppointmentItem:
                    return "IPM.Appointment";
                case rdoItemType.olContactItem:
                    return "IPM.Contact";
                case rdoItemType.olTaskItem:
                    return "IPM.Task";
                case rdoItemType.olJournalItem:
                    return "IPM.Activity";
                case rdoItemType.olNoteItem:
                    return "IPM.StickyNote";
                case rdoItemType.olPostItem:
                    return "IPM.Post";
                default:
                    return "IPM.Note";
            }
        }

        private static Func<RDOMail, bool> ParseCondition(string condition)
        {
            var match = ConditionRegex.Match(condition);
            if (!match.Success)
            {
                throw MapiErrors.InvalidParameter(condition);
            }
            var wanted = match.Groups["text"].Success ? match.Groups["text"].Value.Replace("''", "'") : match.Groups["number"].Value;
            bool equal = match.Groups["op"].Value == "=";
            Func<RDOMail, object> read;
            if (match.Groups["schema"].Success)
            {
                var key = PropertyKey.Parse(match.Groups["schema"].Value);
                read = mail => mail.GetProperty(key);
            }
            else
            {
                var property = typeof(RDOMail).GetProperty(match.Groups["name"].Value.Trim());
                if (property == null)
                {
                    throw MapiErrors.InvalidParameter(condition);
                }
                read = mail => property.GetValue(mail, null);
            }
            return mail =>
            {
                var value = Convert.ToString(read(mail), CultureInfo.InvariantCulture);
                return string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase) == equal;
            };
        }
    }
}
