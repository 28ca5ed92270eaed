/*
 * Manages a single shared SQLite database of PST indexing progress at a fixed file name under the
 * Outlook indexing folder. It gives the base handler a creation script, a schema version of 3 and
 * a migration script that brings an older schema up to that version.
 */
using System.Globalization;
using System.IO;
using SolvaTra.Common.DbHandler;
using System.Text;
using SolvaTra.Outlook.Common;

namespace SolvaTra.Outlook.Components.Indexing.Db
{
    public sealed class SolvatraPstsDb : SqliteDbHandler
    {
        public SolvatraPstsDb(bool useGlobalConnection=false, bool noTransactionConnection=false)
        {
            this.CommandTimeOut = 120*1000;
            this.UseGlobalConnection = useGlobalConnection;
            this.NoTransactionConnection = noTransactionConnection;
        }

        /// <summary>
        /// The path is cached statically and shared by every instance, so it is worked out once per
        /// process.
        /// </summary>
        private static string _dbPath;

        public string UniqueIndentifier { get { return "SolvatraPstsDb"; } }

        /// <summary>
        /// sourceVersion is ignored. The same script adds the TotalTime, SleepTime and WaitTime
        /// columns to Indexing_Progress, each an int defaulting to 0, whatever version the file
        /// had.
        /// </summary>
        protected override string MigrateSchemaVersion(long sourceVersion)
        {
            StringBuilder migrationScripts = new StringBuilder();
            migrationScripts.AppendLine("ALTER TABLE Indexing_Progress ADD TotalTime int NOT NULL DEFAULT 0;");
            migrationScripts.AppendLine("ALTER TABLE Indexing_Progress ADD SleepTime int NOT NULL DEFAULT 0;");
            migrationScripts.AppendLine("ALTER TABLE Indexing_Progress ADD WaitTime int NOT NULL DEFAULT 0;");

            // This sets the file's user_version to 3, the same value CurrentDbVersion returns.
            migrationScripts.AppendLine("PRAGMA user_version = 3;");
        
            return migrationScripts.ToString();
        }

        public static string GetDbPath()
        {
            // The path is read from OutlookContext.IndexingPath on the first call only, so later
            // changes to that folder are not picked up.
            if (string.IsNullOrEmpty(_dbPath))
            {
                _dbPath = Path.Combine(OutlookContext.IndexingPath, "SolvatraPstsDb.db");
            }

            return _dbPath;
        }
        protected override string DbPath
        {
            get
            {
                return GetDbPath();
            }
        }

        public override string ConnectionString
        {
            get
            {
                string dataSourceExpression = "Data Source={0}";
                // With a path of C:\idx\SolvatraPstsDb.db this gives "Data
                // Source=C:\idx\SolvatraPstsDb.db".
                return string.Format(CultureInfo.InvariantCulture.NumberFormat, dataSourceExpression, DbPath);
            }
        }

        protected override int CurrentDbVersion
        {
            get
            {
                // Keep this equal to the user_version set at the end of MigrateSchemaVersion.
                return 3;
            }
        }

        protected override string GetSchemaCreationScript()
        {
            return Properties.Resources.SolvaTraPstsDb;
        }
    }
}
