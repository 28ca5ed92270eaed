/*
 * SQLite database handler for the social store, located at SocialDb.db in the application data
 * folder unless FileNameForTesting overrides it. The schema script is read from an embedded
 * SocialDb.sql resource in the same namespace, and the schema version is 1.
 */
namespace SolvaTra.Outlook.Common.Social.Storage
{
    using System.IO;
    using System.Reflection;
    using SolvaTra.Common.DbHandler;
    using SolvaTra.Common.Utilities;

    internal sealed class SocialDb : SqliteDbHandler
    {
        /// <summary>
        /// When set, it replaces the default path for FilePath, and through it DbPath, DbFilePath
        /// and ConnectionString.
        /// </summary>
        internal static string FileNameForTesting;
        private string _schema;
        
        public SocialDb()
        {
            base.UseGlobalConnection = true;
            base.NoTransactionConnection = true;
            base.CommandTimeOut = 120000;
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        protected override string DbPath
        {
            get { return SocialDb.FilePath; }
        }

        /// <summary>
        /// Static, so the path can be known without creating a handler.
        /// </summary>
        public static string FilePath
        {
            get
            {
                return FileNameForTesting ?? Path.Combine(CommonUtils.AppDataPath, "SocialDb.db");
            }
        }

        public string DbFilePath
        {
            get
            {
                return this.DbPath;
            }
        }

        public override string ConnectionString
        {
            get
            {
                // Cache Size=0 is passed to SQLite in the connection string.
                return string.Format("Data Source={0};page size=4096;Cache Size=0;", DbPath);
            }
        }

        protected override int CurrentDbVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// If the resource is missing, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws ArgumentNullException.
        /// </summary>
        protected override string GetSchemaCreationScript()
        {
            using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".SocialDb.sql"))
            using (StreamReader reader = new StreamReader(resourceStream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
