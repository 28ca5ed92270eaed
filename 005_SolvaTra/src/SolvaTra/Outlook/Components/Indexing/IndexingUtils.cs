/*
 * Collects the store's top-level folders under the IPM root into a queue, releasing the ignored
 * ones at once.
 */
using System.Collections.Generic;
using SolvaTra.Common;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Components.Indexing
{
    internal static partial class IndexingUtils
    {
        /// <summary>
        /// The top folders of the store, without the ignored ones; the walk in GetStoreFolders
        /// goes down from these.
        /// </summary>
        private static Queue<RDOFolder> GetFoldersToScan(IRDOStore store)
        {
            var folders = new Queue<RDOFolder>();
            // The root and its Folders collection are released when the usings end; enqueued
            // folders stay unreleased, so whoever takes them from the queue must release them.
            using (var rootFolder = ComReleaser.Create(store.IPMRootFolder))
            using (var subFolders = ComReleaser.Create(rootFolder.ComObject.Folders))
            {
                // COM collections count from 1; Count is read again on each pass.
                for (int i = 1; i <= subFolders.ComObject.Count; i++)
                {
                    RDOFolder folder = subFolders.ComObject[i];
                    if (IsIgnoredFolder(OutlookFolderIdentifier.Identify(folder.FolderPath, folder)))
                    {
                        Log.InfoFormat("Ignored folder, skip [{0}]", folder.Name);
                        ComReleaser.Release(folder, false);
                    }
                    else
                    {
                        folders.Enqueue(folder);
                    }
                }
            }

            return folders;
        }
    }
}
