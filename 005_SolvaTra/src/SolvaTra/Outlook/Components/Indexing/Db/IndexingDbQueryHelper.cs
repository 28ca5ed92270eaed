namespace SolvaTra.Outlook.Components.Indexing.Db
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    using DataRowAccess;
    using SolvaTra.Common.DbHandler;
    using SolvaTra.Common.Logging;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Outlook.Components.Indexing.Entities;

    /// <summary>
    /// Helper class which creates pooled sqlite db handlers
    /// of <see cref="SolvatraIdxDb"/> database.
    /// </summary>
    public static class IndexingDbQueryHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static Regex _removeHyphenExpression;

        private static readonly SqliteDbHandlersMultiPool<SolvatraIdxDb> DbPools =
            new SqliteDbHandlersMultiPool<SolvatraIdxDb>(
                (key1, key2) => { return new SolvatraIdxDb(key1, key2, true, true); }, 2);

        private const string _All = "*";

        private const string QueryCountSql =
            "select count(*) as count from Indexing_Data Where Indexing_Data MATCH @query";

        private const string SearchByMailSql =
            "SELECT {0} FROM Indexing_Data data inner join Indexing_Metadata im on im.id = data.DOCID where Indexing_Data match @address LIMIT 30";

        private const string CountOfMailMessagesByFromFieldSql =
            "select fromfield, count(*) from Indexing_Data where fromfield MATCH @address group by fromfield";

        private const string CountOfMailMessagesByFromNameSql =
            "select fromfield, count(*) from Indexing_Data where fromfield MATCH @name group by fromfield";

        private const string SelectIndexingData =
            "select subject, fromfield, tofield, substr(body,1,50000) as body, attachments from Indexing_Metadata md join Indexing_Data d on d.docid = md.id and md.itemid = @entryId";

        private const string SearchContentSql =
            "select {0} from Indexing_Data as data, Indexing_Metadata im Where im.id = data.DOCID {2} {1}";

        private const string FindByAddress =
            "SELECT body FROM Indexing_Data as data, Indexing_Metadata as im WHERE im.ConversationId = im.ConversationIndex AND data.DOCID = im.id AND Indexing_Data MATCH @query";

        private const string EntryIdsByMIdxQuery =
            "SELECT im.ItemId FROM Indexing_Metadata im LIMIT @skip,10000";

        /// <summary>
        /// Gets the indexing data by query
        /// sql query.
        /// </summary>
        /// <param name="query">The query to searc.</param>
        /// <param name="pstScope">The PST scope for searching the query.</param>
        /// <param name="objectType">Outlook OUTLOOK object</param>
        /// <param name="limit">The limit.</param>
        /// <param name="startIndex">The start index</param>
        /// <returns>List of IndexingMetaData relates to the given query.</returns>
        public static List<IndexingMetadata> Query(
            string query,
            string pstScope,
            IndexItemType objectType,
            int limit,
            int startIndex = 0)
        {
            ArgChecker.AssertArgNotNullOrEmpty(query, "query");
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");

            query = EnsureQueryValid(query);

            return ForEachQueriedRow(query, pstScope, objectType, limit, startIndex);
        }

        /// <summary>
        /// Gets the total count of records which match the query.
        /// </summary>
        /// <param name="query">The query to search.</param>
        /// <param name="pstScope">The PST scope for searching the query.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>Count of result query.</returns>
        public static int QueryCount(string query, string pstScope, IndexItemType objectType)
        {
            ArgChecker.AssertArgNotNullOrEmpty(query, "query");
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");

            using (var dbHandler = DbPools.GetHandler(pstScope, objectType.ToString()))
            {
                query = EnsureQueryValid(query);
                var sqlParams = new Dictionary<string, object> { 
                    { 
                        "@query", EnsureQueryValid(query) 
                    } 
                };

                return Convert.ToInt32(dbHandler.DbHandler.Scalar(QueryCountSql, sqlParams));
            }
        }

        /// <summary>
        /// Returns the array of conversation bodies [Conversation.Body]
        /// from all conversations the user with the given email takes part in.
        /// 
        /// The returned bodies are visible and from the default inbox only.
        /// </summary>
        /// <param name="emailAddress">The email of the user.</param>
        /// <param name="pstScope">The PST scope for searching the query.</param>
        /// <returns>The collection of bodies.</returns>
        public static string[] GetConversationTopBodiesByEmail(string emailAddress, string pstScope)
        {
            if (!String.IsNullOrEmpty(emailAddress) && !String.IsNullOrEmpty(pstScope))
            {
                return GetConversationBodyByFromAddressQuery(emailAddress, pstScope).ToArray();
            }

            return null;
        }

        /// <summary>
        /// Searcheds the by address.
        /// </summary>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="objectType">Type for fallback search</param>
        /// <param name="pstScope">PST Scope for fallback search</param>
        /// <returns>IndexingMetaData</returns>
        public static IndexingMetadata[] SearchByEmail(
            string emailAddress,
            int limit,
            IndexItemType objectType,
            string pstScope)
        {
            if (!String.IsNullOrEmpty(emailAddress) && !String.IsNullOrEmpty(pstScope))
            {
                Log.DebugFormat("Search by email... [{0}]", emailAddress);

                IndexingMetadata[] indexingMetaData;

                using (var dbHandler = DbPools.GetHandler(pstScope, objectType.ToString()))
                {
                    string query = string.Format(
                        SearchByMailSql,
                        FormCommonFieldsByType(objectType));

                    var sqlParams = new Dictionary<string, object>();
                    sqlParams.Add("@address", "\"" + emailAddress + "\"");

                    using (DataTable dt = dbHandler.DbHandler.Select(query, sqlParams))
                    {
                        indexingMetaData = CreateRecordsFromQueryResult(dt, objectType, pstScope).ToArray();
                    }
                }

                return indexingMetaData;
            }

            return new IndexingMetadata[0];
        }

        /// <summary>
        /// Gets the count of email messages by FROM address
        /// </summary>
        /// <param name="emailAddress">User email address to serach</param>
        /// <param name="objectType">object type, mail, contact, etc.</param>
        /// <param name="pstScope">Pst path scope </param>
        /// <returns>message count</returns>
        public static int CountByEmail(string emailAddress, IndexItemType objectType, string pstScope)
        {
            if (!String.IsNullOrEmpty(emailAddress) && !String.IsNullOrEmpty(pstScope))
            {
                using (var dbHandler = DbPools.GetHandler(pstScope, objectType.ToString()))
                {
                    emailAddress = emailAddress.Trim();
                    var sqlParams = new Dictionary<string, object>();
                    sqlParams.Add("@address", "\"" + emailAddress + "\"");
                    emailAddress = "(" + emailAddress + ")";
                    int count = 0;

                    using (DataTable dt = dbHandler.DbHandler.Select(CountOfMailMessagesByFromFieldSql, sqlParams))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            string from = (string)row[0];
                            long msgcount = (long)row[1];
                            if (from.IndexOf(emailAddress, StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                count += (int)msgcount;
                            }
                        }
                    }

                    return count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the count of email messages by FROM display name
        /// </summary>
        /// <param name="displayName">User display name to search.</param>
        /// <param name="objectType">object type, mail, contact, etc.</param>
        /// <param name="pstScope">Pst path scope</param>
        /// <returns>message count</returns>
        public static int CountByDisplayName(string displayName, IndexItemType objectType, string pstScope)
        {
            if (!String.IsNullOrEmpty(displayName) && !String.IsNullOrEmpty(pstScope))
            {
                using (var dbHandler = DbPools.GetHandler(pstScope, objectType.ToString()))
                {
                    displayName = displayName.Trim();
                    var sqlParams = new Dictionary<string, object>();
                    sqlParams.Add("@name", "\"" + displayName + "\"");
                    displayName = displayName + " (";
                    int count = 0;

                    using (DataTable dt = dbHandler.DbHandler.Select(CountOfMailMessagesByFromNameSql, sqlParams))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            string fromField = (string)row[0];
                            long msgcount = (long)row[1];
                            if (fromField.StartsWith(displayName, StringComparison.OrdinalIgnoreCase))
                            {
                                count += (int)msgcount;
                            }
                        }
                    }

                    return count;
                }
            }

            return 0;
        }

        internal static HashSet<string> GetIndexedEntryIdsForStore(string pstScope)
        {
            HashSet<string> entryIds = new HashSet<string>();
            GetEntryIds(pstScope, IndexItemType.Mail, entryIds);
            GetEntryIds(pstScope, IndexItemType.Attachment, entryIds);
            GetEntryIds(pstScope, IndexItemType.Appointment, entryIds);

            return entryIds;
        }

        public static IndexingData GetEmailIndexedData(string pstScope, string entryId)
        {
            var dbHandler = DbPools.GetHandler(pstScope, IndexItemType.Mail.ToString());

            using (dbHandler)
            {
                var sqlParams = new Dictionary<string, object>() { { "@entryId", entryId } };
                using (DataTable dt = dbHandler.DbHandler.Select(SelectIndexingData, sqlParams))
                {
                    if (dt.Rows.Count > 0)
                    {
                        ColumnOrdinalReader wrapper = new ColumnOrdinalReader(dt);
                        DataRow row = dt.Rows[0];
                        return new IndexingData()
                        {
                            Subject = wrapper.GetColumnValue<string>(row, "subject"),
                            From = wrapper.GetColumnValue<string>(row, "fromfield"),
                            To = wrapper.GetColumnValue<string>(row, "tofield"),
                            Body = wrapper.GetColumnValue<string>(row, "body"),
                            Attachments = wrapper.GetColumnValue<string>(row, "attachments")
                        };
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Sets the pooling state.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> pooling is enabled.</param>
        public static void SetPoolingState(bool enable)
        {
            DbPools.SetPoolingState(enable);
        }

        private static string EnsureQueryValid(string query)
        {
            query = query.EndsWith("*") || query.Length > 4 ? query : query + "*";
            query = query.Replace("from:", "fromField:");
            query = query.Replace("to:", "toField:");

            // we do not support hyphens
            if (query.IndexOf('-') > -1)
            {
                _removeHyphenExpression = _removeHyphenExpression ??
                    new Regex("(?=\\S)-(?=\\S)");

                query = _removeHyphenExpression.Replace(query, " ");
            }

            return query;
        }

        private static List<IndexingMetadata> ForEachQueriedRow(
            string query, string pstScope, IndexItemType objectType, int limit, int startIndex)
        {
            using (var dbHandler = DbPools.GetHandler(pstScope, objectType.ToString()))
            {
                var sqlParams = new Dictionary<string, object>();
                string match = string.Empty;

                if (query != _All)
                {
                    match = @"and Indexing_Data MATCH @query";
                    sqlParams.Add("@query", query);
                }

                string limitStr = string.Empty;
                if (limit > 0)
                {
                    limitStr = "LIMIT @startIndex,@limit";
                    sqlParams.Add("@limit", limit);
                    sqlParams.Add("@startIndex", startIndex);
                }

                string indexSql = string.Format(
                    SearchContentSql, FormCommonFieldsByType(objectType), limitStr, match);

                using (DataTable dt = dbHandler.DbHandler.Select(indexSql, sqlParams))
                {
                    return CreateRecordsFromQueryResult(dt, objectType, pstScope);
                }
            }
        }

        private static IEnumerable<string> GetConversationBodyByFromAddressQuery(string address, string emailAddress)
        {
            using (var dbHandler = DbPools.GetHandler(emailAddress, IndexItemType.Mail.ToString()))
            {
                Dictionary<string, object> sqlParams = new Dictionary<string, object>()
                {
                    { "@query", string.Format("fromField:{0}", address) }
                };

                var bodies = new List<string>();

                DataTable dt;

                // find only master items which should be visible and well indexed
                using (dt = dbHandler.DbHandler.Select(FindByAddress, sqlParams))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            bodies.Add(row["body"].ToString());
                        }

                        return bodies.ToArray();
                    }
                }

                return bodies.ToArray();
            }
        }

        private static string FormCommonFieldsByType(IndexItemType type)
        {
            switch (type)
            {
                case IndexItemType.Contact:
                    {
                        return "im.ItemId, im.SeconderyItemId";
                    }

                case IndexItemType.Appointment:
                    {
                        return @"im.CustomData, im.ItemId, im.SeconderyItemId, im.LastModifiedTime, " +
                            @"data.subject, im.ConversationId, im.ConversationIndex, im.DisplayTime";
                    }
                case IndexItemType.Mail:
                    {
                        return @"data.fromField, " +
                            @"(case when data.attachments is null then 0 " +
                                @"else 1 end) as HasAttachments, " +
                            @"im.ItemId, im.SeconderyItemId, im.LastModifiedTime, data.subject, " +
                            @"im.ConversationId, im.ConversationIndex, im.DisplayTime";
                    }

                case IndexItemType.Attachment:
                    {
                        return @"data.fromField, im.ItemId, im.SeconderyItemId, im.LastModifiedTime, data.subject, " +
                            @"im.ConversationId, im.ConversationIndex, im.DisplayTime";
                    }

                default:
                    {
                        return @"im.ItemId, im.SeconderyItemId, im.LastModifiedTime, data.subject, " +
                            @"im.ConversationId, im.ConversationIndex, im.DisplayTime";
                    }
            }
        }

        private static List<IndexingMetadata> CreateRecordsFromQueryResult(
            DataTable dt,
            IndexItemType type,
            string pstScope)
        {
            var wrapper = new ColumnOrdinalReader(dt);
            var indexingMetaData = new List<IndexingMetadata>(dt.Rows.Count);

            foreach (DataRow row in dt.Rows)
            {
                indexingMetaData.Add(new IndexingMetadata()
                {
                    Type = type,
                    PstScope = pstScope,
                    ItemId = wrapper.GetColumnValue<string>(row, "ItemId"),
                    SeconderyItemId = wrapper.GetColumnValue<string>(row, "SeconderyItemId"),
                    LastModified = wrapper.GetColumnValue<DateTime>(row, "LastModifiedTime"),
                    Title = wrapper.GetColumnValue<string>(row, "subject"),
                    ConversationId = wrapper.GetColumnValue<string>(row, "ConversationId"),
                    ConversationIndex = wrapper.GetColumnValue<string>(row, "ConversationIndex"),
                    Snippet = wrapper.GetColumnValue<string>(row, "snippet"),
                    DisplayTime = wrapper.GetColumnValue<DateTime>(row, "DisplayTime").ToLocalTime(),
                    HasAttachments = Convert.ToInt32(wrapper.GetColumnValue<object>(row, "HasAttachments")) == 1,
                    CustomData = FetchCustomData(row, wrapper, type)
                });
            }

            return indexingMetaData;
        }

        private static string FetchCustomData(DataRow row, ColumnOrdinalReader wrapper, IndexItemType type)
        {
            // for now we will use that as sender to present 
            string customData;
            if (type == IndexItemType.Mail || type == IndexItemType.Attachment)
            {
                customData = wrapper.GetColumnValue<string>(row, "fromField");
                if (customData != null)
                {
                    customData = customData.Replace(" (", ";");
                    if (customData.Length > 0)
                    {
                        customData = customData.Substring(0, customData.Length - 1);
                    }
                }
            }
            else
            {
                customData = wrapper.GetColumnValue<string>(row, "CustomData");
            }

            return customData;
        }

        private static void GetEntryIds(string pstScope, IndexItemType type, HashSet<string> entryIds)
        {
            using (var dbHandler = DbPools.GetHandler(pstScope, type.ToString()))
            {
                int skip = 0;
                while (true)
                {
                    var sqlParams = new Dictionary<string, object>() { { "@skip", skip } };
                    using (var dt = dbHandler.DbHandler.Select(EntryIdsByMIdxQuery, sqlParams))
                    {
                        foreach (DataRow item in dt.Rows)
                        {
                            entryIds.Add((string)item[0]);
                        }

                        skip += dt.Rows.Count;

                        if (dt.Rows.Count < 10000)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
