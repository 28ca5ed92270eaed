/*
 * Opens one SQLite indexing database for each pair of PST scope and item type. The file path comes
 * from that pair, and the schema comes from an embedded resource script. It passes timeout and
 * connection-mode settings to the SqliteDbHandler base class.
 */
using System;
using System.Globalization;
using SolvaTra.Common.DbHandler;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace SolvaTra.Outlook.Components.Indexing.Db
{
   public sealed class SolvatraIdxDb: SqliteDbHandler
    {

        public string PstScope { get; private set; }
        public IndexItemType ItemType { get; private set; }

        public SolvatraIdxDb(string pstScope, string itemType, bool useGlobalConnection = false, bool noTransactionConnection = false)
        {
            this.CommandTimeOut = 120*1000;
            this.PstScope = pstScope;
            // Enum.Parse matches the name case-sensitively and throws if itemType is not a member
            // name of IndexItemType.
            this.ItemType = (IndexItemType)Enum.Parse(typeof(IndexItemType), itemType);
            this.UseGlobalConnection = useGlobalConnection;
            this.NoTransactionConnection = noTransactionConnection;
        }

        /// <summary>
        /// Returning true asks the base handler to create the database file lazily.
        /// </summary>
        protected override bool LazyInitializeDbFile { get { return true; } }

        protected override string DbPath
        {
            get
            {
                return IndexingUtils.GetIndexingDbFilePath(this.PstScope, this.ItemType);
            }
        }

        public override string ConnectionString
        {
            get
            {
                string dataSourceExpression = "Data Source={0}";
                // The path is put into the connection string as it is, with no quoting.
                return string.Format(CultureInfo.InvariantCulture.NumberFormat, dataSourceExpression, DbPath);
            }
        }

        protected override int CurrentDbVersion
        {
            get
            {
                // Version 0 is reported, and this class gives no migration script of its own.
                return 0;
            }
        }

        protected override string GetSchemaCreationScript()
        {
            return Properties.Resources.SolvaTraIndexing;
        }
    }
}
