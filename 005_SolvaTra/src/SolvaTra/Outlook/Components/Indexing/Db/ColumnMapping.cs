/*
 * Maps a DataTable's column names, ignoring case, to their ordinals and reads typed cells by name;
 * rows passed to GetValue must share the constructor table's column layout.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SolvaTra.Outlook.Components.Indexing.Db
{
internal sealed class ColumnMapping
{
    private readonly Dictionary<String, Int32> m_columnMapping;

    // Constructor
    public ColumnMapping(DataTable table)
    {
        m_columnMapping = new Dictionary<String, Int32>(StringComparer.InvariantCultureIgnoreCase);

        for (int i = 0; i < table.Columns.Count; i++)
        {
            m_columnMapping.Add(table.Columns[i].ColumnName, i);
        }
    }

    // Methods
    public T GetValue<T>(DataRow row, String columnName)
    {
        Int32 index;

        if (m_columnMapping.TryGetValue(columnName, out index))
        {
            var obj = row[index];

            // DBNull or a mismatched type, such as a boxed Int32 read as Int64, yields default(T).
            if (obj != null && obj is T)
            {
                return (T) row[index];
            }
        }

        return default(T);
    }
}
}
