// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SolvatraRedLib
{
    /// <summary>
    /// A table over the rows of a collection (messages of a folder, attachments of a message).
    /// Columns takes the property tags or schema names (an array or a comma-separated string);
    /// GetRows(n) returns up to n rows as object[] of object[] from the cursor on and null once
    /// the rows are used up. Filter narrows the rows once Restrict() is called.
    /// </summary>
    public sealed class MAPITable
    {
        private readonly Func<IEnumerable<IPropertySource>> _rowSource;
        private object _columns;
        private PropertyKey[] _columnKeys;
        private Func<IPropertySource, bool> _restriction;
        private List<IPropertySource> _rows;
        private int _position;
        private TableFilter _filter;

        internal MAPITable(Func<IEnumerable<IPropertySource>> rowSource, int defaultColumn)
        {
            _rowSource = rowSource;
            _columnKeys = new[] { PropertyKey.Parse(defaultColumn) };
        }

        public object Columns
        {
            get { return _columns; }
            set
            {
                IEnumerable<object> names;
                var text = value as string;
                if (text != null)
                {
                    names = text.Split(',').Select(n => (object)n.Trim());
                }
                else if (value is IEnumerable)
                {
                    names = ((IEnumerable)value).Cast<object>();
                }
                else
                {
                    names = new[] { value };
                }
                _columnKeys = names.Select(PropertyKey.Parse).ToArray();
                _columns = value;
                _position = 0;
            }
        }

        public TableFilter Filter
        {
            get { return _filter ?? (_filter = new TableFilter(this)); }
        }

        public object GetRows(int count)
        {
            var rows = Rows;
            if (_position >= rows.Count || count <= 0)
            {
                return null;
            }
            var page = rows.Skip(_position).Take(count).Select(row => (object)_columnKeys.Select(key => ReadCell(row, key)).ToArray()).ToArray();
            _position += page.Length;
            return page;
        }

        internal void Restrict(Func<IPropertySource, bool> restriction)
        {
            _restriction = restriction;
            _rows = null;
            _position = 0;
        }

        private List<IPropertySource> Rows
        {
            get
            {
                if (_rows == null)
                {
                    var rows = _rowSource();
                    _rows = (_restriction == null ? rows : rows.Where(_restriction)).ToList();
                }
                return _rows;
            }
        }

        private static object ReadCell(IPropertySource row, PropertyKey key)
        {
            try
            {
                return row.GetProperty(key);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }
    }
}
