/*
 * Holds one folder's indexing state: id, name, local and online RDO folder handles, indexed and
 * total item counts and a completion flag.
 */
using System;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Components.Indexing.Entities
{
internal sealed class FolderToIndex
{
    // Constructors
    public FolderToIndex() { }

    /// <summary>
    /// Fills only the progress fields; Name, the folder handles and TotalItems stay null or zero.
    /// </summary>
    public FolderToIndex(String folderId, int indexedItems, bool completed)
    {
        Id = folderId;
        IndexedItems = indexedItems;
        Completed = completed;
    }

    public FolderToIndex(String id, String name, RDOFolder rdoFolder, RDOFolder onlineFolder, int totalItems)
    {
        Id = id;
        Name = name;
        RdoFolder = rdoFolder;
        RdoOnlineFolder = onlineFolder;
        TotalItems = totalItems;
    }

    // Properties
    public String Id { get; set; }

    public String Name { get; set; }

    public RDOFolder RdoFolder { get; set; }

    public RDOFolder RdoOnlineFolder { get; set; }

    public int IndexedItems { get; set; }

    public int TotalItems { get; set; }

    public bool Completed { get; set; }

    // Methods
    public override string ToString()
    {
        // Id and Name are left out; RdoFolder prints through its own ToString, or as empty text
        // when null.
        return string.Format("RdoFolder: {0}, IndexedItems: {1}, Completed: {2}", RdoFolder, IndexedItems, Completed);
    }
}
}
