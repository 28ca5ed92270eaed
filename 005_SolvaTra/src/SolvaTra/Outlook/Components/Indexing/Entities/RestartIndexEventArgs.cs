using SolvaTra.Common.Context;


namespace SolvaTra.Outlook.Components.Indexing.Entities
{
    /// <summary>
    /// Restarts the current indexing operation if one exists.
    /// </summary>
    /// <remarks>
    /// The requested event in order to restart indexing operation.<br/>
    /// 
    /// <para>This is being consumed by the indexing manager, that will restart any indexing operation in the queue.</para>
    /// </remarks>
    public sealed class RestartIndexEventArgs : SolvaTraContextEventArgs
    {
        /// <summary>
        /// Construct a new restart event argument
        /// </summary>
        /// <param name="deleteExistingIndexData">Should the restart event delete any existing indexing data in the index or not</param>
        /// <param name="pstScope">Optional. Restrict the indexing process to this specific scope. If null, all files will be indexed</param>
        public RestartIndexEventArgs(bool deleteExistingIndexData, string pstScope = null)
        {
            // Both values are set only here, because the setters are private and the arguments
            // cannot change after they are raised.
            DeleteExistingIndexData = deleteExistingIndexData;
            // A null scope means every data file is indexed; an empty string is stored as given
            // and is not treated as null.
            PstScope = pstScope;
        }

        /// <summary>
        /// Should the restart operation delete any existing indexing data which exist in the index.
        /// </summary>
        /// <remarks>
        /// It is sometimes convenient to do not delete the existing index data from index before the indexing operation is started.
        /// For example, if the indexer searches for data in the index and all data is already there, it might skip the indexing.
        /// </remarks>
        public bool DeleteExistingIndexData { get; private set; }

        /// <summary>
        /// The pst upon which the indexing operation should work.
        /// </summary>
        /// <remarks>
        /// The pst is the unique identifier of the outlook profile/data file on which the user is currently engage in. 
        /// </remarks>
        public string PstScope { get; private set; }

        #region SolvaTraContextEvent Methods

        /// <summary>
        /// A null PstScope formats as an empty value, so the text reads "Pst: , Delete: True".
        /// </summary>
        protected override string GetArgsString()
        {
            return string.Format("Pst: {0}, Delete: {1}",PstScope, DeleteExistingIndexData);
        }

        #endregion
    }
}
