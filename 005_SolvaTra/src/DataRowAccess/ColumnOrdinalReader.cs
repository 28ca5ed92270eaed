/*
 * Builds a case-insensitive map from column name to column position once, then reads typed cell
 * values by name and returns default(T) when the name is unknown or the cell isn't a T.
 */
namespace DataRowAccess
{
	using System.Data;
	using System.Collections.Generic;
	
	using System;

	internal sealed class ColumnOrdinalReader
	{
		public ColumnOrdinalReader(DataTable table)
		{
			columnOrdinals = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < table.Columns.Count; i++)
			{
				// Dictionary.Add throws if two column names are equal when case is ignored.
				columnOrdinals.Add(table.Columns[i].ColumnName, i);
			}
		}

		public T GetColumnValue<T>(DataRow row, string columnName)
		{
			int ordinal;
			if (columnOrdinals.TryGetValue(columnName, out ordinal))
			{
				Object value = row[ordinal];
				// A DBNull cell fails the type test, so it yields default(T).
				if (value != null && value is T)
				{
					return (T)value;
				}
			}
			return default(T);
		}

		private readonly Dictionary<String, int> columnOrdinals;
	}

}
