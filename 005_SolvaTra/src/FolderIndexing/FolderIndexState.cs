/*
 * Holds the indexing state of one folder: its PST name, folder entry id, source and destination
 * RDOFolder objects, indexed and total item counts, and a completion flag. Most values sit in
 * private properties reached only through Get/Set methods, while IndexedItems and TotalItems are
 * public properties. Each constructor fills a different subset of these values, and the
 * parameterless one leaves every value at its default.
 */
namespace FolderIndexing
{
    internal sealed class FolderIndexState
    {
        public string GetPstName() => this.PstScope;

        public void SetPstName(string pstName) => this.PstScope = pstName;

        private string PstScope { get; set; }

        public string GetFolderEntryId() => this.PstID;

        public void SetFolderEntryId(string folderEntryId) => this.PstID = folderEntryId;

        private string PstID { get; set; }

        public SolvatraRedLib.RDOFolder GetSourceFolder() => this.Solvatra;

        public void SetSourceFolder(SolvatraRedLib.RDOFolder folder) => this.Solvatra = folder;

        private SolvatraRedLib.RDOFolder Solvatra { get; set; }

        public SolvatraRedLib.RDOFolder GetDestinationFolder() => this.Root;

        public void SetDestinationFolder(SolvatraRedLib.RDOFolder folder) => this.Root = folder;

        private SolvatraRedLib.RDOFolder Root { get; set; }

        public int IndexedItems { get; set; }

        public int TotalItems { get; set; }

        public bool IsCompleted() => this.Completed;

        public void SetCompleted(bool completed) => this.Completed = completed;

        private bool Completed { get; set; }

        public FolderIndexState () {

        }

        /// <summary>
        /// Sets only the name, indexed count and completion flag, so the entry id and both folders
        /// stay null and TotalItems stays 0.
        /// </summary>
        public FolderIndexState (string pstScope, int indexedItems, bool completed)
        {
            this.SetPstName(pstScope);
            this.IndexedItems = indexedItems;
            this.SetCompleted(completed);
        }

        /// <summary>
        /// Sets the name, entry id, both folders and TotalItems, so IndexedItems starts at 0 and
        /// the completion flag at false.
        /// </summary>
        public FolderIndexState(string pstScope, string pstId, SolvatraRedLib.RDOFolder solvatra, SolvatraRedLib.RDOFolder root, int totalItems)
        {
            this.SetPstName(pstScope);
            this.SetFolderEntryId(pstId);
            this.SetSourceFolder(solvatra);
            this.SetDestinationFolder(root);
            this.TotalItems = totalItems;
        }

        /// <summary>
        /// Interpolation prints a null source folder as an empty string, so a state built by the
        /// three-argument constructor shows "RdoFolder: , ...".
        /// </summary>
        public override string ToString()
        {
            return $"RdoFolder: {this.GetSourceFolder()}, IndexedItems: {this.IndexedItems}, Completed: {this.IsCompleted()}";
        }
    }
}
