/*
 * Wraps a single SQLite database file behind Select, Scalar and NonQuery, and all three run
 * through Execute. Execute holds one lock per handler, so commands on one instance run one at a
 * time and never overlap Dispose. The first call prepares the file through InitializeDbFile. That
 * step builds the schema when the file has no tables, or runs a migration when its user_version is
 * below CurrentDbVersion. A lazy handler skips this step for reads of a missing file. A
 * corrupt-file error clears the prepared state, so the next call prepares the file again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using Mono.Data.Sqlite;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.DbHandler
{
    /// <summary>
    /// One SQLite database file: creates the file and its schema on first use, migrates it to
    /// CurrentDbVersion (PRAGMA user_version) and runs parameterized commands on it.
    /// </summary>
    public abstract class SqliteDbHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Guards every field below. Execute and Dispose both take it, so a Dispose waits for a
        /// running command to finish.
        /// </summary>
        private readonly object _syncBlock = new object();
        /// <summary>
        /// Opened lazily by Execute, and only when UseGlobalConnection is set. Dispose drops it,
        /// and so does a corrupt-file error, so the next call opens a fresh one.
        /// </summary>
        private SqliteConnection _globalConnection;
        /// <summary>
        /// True once InitializeDbFile has finished. It is cleared again on a corrupt-file error so
        /// the schema check runs once more.
        /// </summary>
        private bool _initialized;
        private bool _disposed;

        protected SqliteDbHandler()
        {
            // Set to 30000 ms. CreateCommand turns this into whole seconds, here 30.
            CommandTimeOut = 30 * 1000;
        }

        /// <summary>
        /// Milliseconds a command may wait for a locked database.
        /// </summary>
        public int CommandTimeOut { get; set; }

        /// <summary>
        /// Keeps one connection open for the life of this handler instead of one per command.
        /// </summary>
        public bool UseGlobalConnection { get; set; }

        /// <summary>
        /// Runs each command on its own, without wrapping it in a transaction.
        /// </summary>
        public bool NoTransactionConnection { get; set; }

        /// <summary>
        /// A lazy database file is created by the first write; reads of a missing file return
        /// nothing and leave no file behind.
        /// </summary>
        protected virtual bool LazyInitializeDbFile
        {
            get { return false; }
        }

        protected abstract string DbPath { get; }

        public abstract string ConnectionString { get; }

        /// <summary>
        /// Written to user_version after creation or migration. A file reporting a lower
        /// user_version is migrated, and a file reporting a higher one is left as it is.
        /// </summary>
        protected abstract int CurrentDbVersion { get; }

        /// <summary>
        /// Runs only on a file with no tables, in one transaction together with the user_version
        /// update.
        /// </summary>
        protected abstract string GetSchemaCreationScript();

        /// <summary>
        /// The script that brings a database of the given user_version to CurrentDbVersion.
        /// </summary>
        protected virtual string MigrateSchemaVersion(long sourceVersion)
        {
            // When this returns null, the migration script holds only the user_version update, so
            // the file is marked current with no schema change.
            return null;
        }

        /// <summary>
        /// Returns every row of the query as a DataTable. For a lazy handler whose file does not
        /// exist yet, it returns an empty table and does not create the file.
        /// </summary>
        public DataTable Select(string query, Dictionary<string, object> parameters)
        {
            return Execute(false, connection =>
            {
                using (var command = CreateCommand(connection, query, parameters))
                using (var reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    // Load makes constraints of the reader's key columns, and Mono.Data.Sqlite reports the
                    // first column of a two-column key as unique.
                    new DataSet { EnforceConstraints = false }.Tables.Add(table);
                    table.Load(reader);
                    return table;
                }
            }, () => new DataTable());
        }

        /// <summary>
        /// Returns the first column of the first row, with a database NULL turned into null. A
        /// missing lazy file also gives null.
        /// </summary>
        public object Scalar(string query, Dictionary<string, object> parameters)
        {
            return Execute(false, connection =>
            {
                using (var command = CreateCommand(connection, query, parameters))
                {
                    var result = command.ExecuteScalar();
                    return result is DBNull ? null : result;
                }
            }, () => null);
        }

        /// <summary>
        /// Counts as a write, so it always prepares the file first. Returns the affected row count
        /// reported by ExecuteNonQuery.
        /// </summary>
        public int NonQuery(string query, Dictionary<string, object> parameters)
        {
            return Execute(true, connection =>
            {
                if (NoTransactionConnection)
                {
                    using (var command = CreateCommand(connection, query, parameters))
                    {
                        return command.ExecuteNonQuery();
                    }
                }

                // The command runs in its own transaction, which is committed only after
                // ExecuteNonQuery returns. If ExecuteNonQuery throws, the transaction is disposed
                // without Commit and its changes are not kept.
                using (var transaction = connection.BeginTransaction())
                using (var command = CreateCommand(connection, query, parameters))
                {
                    command.Transaction = transaction;
                    var rows = command.ExecuteNonQuery();
                    transaction.Commit();
                    return rows;
                }
            }, () => 0);
        }

        /// <summary>
        /// A second call returns at once, and every later Execute throws ObjectDisposedException.
        /// Because it takes the lock, it waits for a command in progress.
        /// </summary>
        public void Dispose()
        {
            lock (_syncBlock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (_globalConnection != null)
                {
                    _globalConnection.Dispose();
                    _globalConnection = null;
                }
            }
        }

        /// <summary>
        /// Shared path of every query. It checks disposal, prepares the file once, then runs action
        /// either on the shared connection or on a connection opened and closed for this call.
        /// isWrite and missingFileResult matter only before the first preparation: a read on a lazy
        /// handler with no file returns missingFileResult() instead.
        /// </summary>
        private T Execute<T>(bool isWrite, Func<SqliteConnection, T> action, Func<T> missingFileResult)
        {
            lock (_syncBlock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                try
                {
                    if (!_initialized)
                    {
                        // _initialized stays false here, so a later call checks for the file
                        // again.
                        if (!isWrite && LazyInitializeDbFile && !File.Exists(DbPath))
                        {
                            return missingFileResult();
                        }

                        // If this throws, _initialized stays false and the next call tries again.
                        InitializeDbFile();
                    }

                    if (UseGlobalConnection)
                    {
                        if (_globalConnection == null)
                        {
                            _globalConnection = OpenConnection();
                        }

                        // The shared connection stays open between calls until Dispose or a
                        // corrupt-file error.
                        return action(_globalConnection);
                    }

                    using (var connection = OpenConnection())
                    {
                        return action(connection);
                    }
                }
                catch (SqliteException ex)
                {
                    // Only these two error codes reset state. Every SqliteException is rethrown
                    // either way, so callers still see the failure.
                    if (ex.ErrorCode == SQLiteErrorCode.Corrupt || ex.ErrorCode == SQLiteErrorCode.NotADatabase)
                    {
                        _log.ErrorFormatEx("Database malformed [{0}]", ex, DbPath);
                        // Makes InitializeDbFile run again on the next call.
                        _initialized = false;
                        if (_globalConnection != null)
                        {
                            _globalConnection.Dispose();
                            _globalConnection = null;
                        }

                        if (SolvaTraContext.Context != null)
                        {
                            // Listeners receive a DbMalformedEventArgs through the context's
                            // InvokeAsync. When there is no context, no event is raised.
                            SolvaTraContext.Context.InvokeAsync(this, new DbMalformedEventArgs());
                        }
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Runs under _syncBlock, called from Execute. It reads user_version and the number of
        /// tables, then picks one script: creation when there are no tables, migration when the
        /// version is below CurrentDbVersion, and none otherwise.
        /// </summary>
        private void InitializeDbFile()
        {
            var directory = Path.GetDirectoryName(DbPath);
            // GetDirectoryName returns an empty string for a bare file name, and such a path needs
            // no folder.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (var connection = OpenConnection())
            {
                long version;
                int tablesCount;
                using (var command = CreateCommand(connection, "PRAGMA user_version;", null))
                {
                    version = Convert.ToInt64(command.ExecuteScalar());
                }

                using (var command = CreateCommand(connection, "SELECT count(*) FROM sqlite_master WHERE type = 'table';", null))
                {
                    tablesCount = Convert.ToInt32(command.ExecuteScalar());
                }

                string script = null;
                // A file with no tables is built from scratch whatever its user_version. A new,
                // empty SQLite file reports version 0 and 0 tables, so it takes this branch.
                if (tablesCount == 0)
                {
                    _log.InfoFormat("Create database schema... [{0}] [Version: {1}]", DbPath, CurrentDbVersion);
                    script = GetSchemaCreationScript() + Environment.NewLine + "PRAGMA user_version = " + CurrentDbVersion + ";";
                }
                else if (version < CurrentDbVersion)
                {
                    _log.InfoFormat("Migrate database schema... [{0}] [From: {1}] [To: {2}]", DbPath, version, CurrentDbVersion);
                    script = MigrateSchemaVersion(version) + Environment.NewLine + "PRAGMA user_version = " + CurrentDbVersion + ";";
                }

                if (!string.IsNullOrEmpty(script))
                {
                    // The script and the user_version update commit together. If the transaction
                    // fails, neither is kept, and the file is checked again on the next call.
                    using (var transaction = connection.BeginTransaction())
                    using (var command = CreateCommand(connection, script, null))
                    {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }

            // Set only after a successful check, so a failure above leaves the file to be checked
            // again.
            _initialized = true;
        }

        /// <summary>
        /// The caller owns the opened connection and must dispose it.
        /// </summary>
        private SqliteConnection OpenConnection()
        {
            var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        private SqliteCommand CreateCommand(SqliteConnection connection, string query, Dictionary<string, object> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = query;
            // CommandTimeOut is in milliseconds and CommandTimeout is in whole seconds. 30000
            // gives 30 and 2500 gives 2. Anything under 2000 gives 1, because of the integer
            // division and the minimum of 1.
            command.CommandTimeout = Math.Max(1, CommandTimeOut / 1000);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // Null values are bound as DBNull. Keys are used as the parameter names, so
                    // they must match the placeholders in the query.
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
            }

            return command;
        }
    }
}
