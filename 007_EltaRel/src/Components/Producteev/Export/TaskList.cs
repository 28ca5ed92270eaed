/*
 * Data records for the export picker: each TaskList holds one folder's pending entry ids with its
 * store and folder ids, and each TaskListsGroup names a navigation group and its lists.
 */
using System.Collections.Generic;
using SolvaTra.Common;

namespace EltaRel.Components.Producteev.Export
{
    internal sealed class TaskList
    {
        public TaskList(string folderName, string folderEntryId, List<string> entryIds, string storeId)
        {
            EntryIds = entryIds;
            StoreId = storeId;
            FolderEntryId = folderEntryId;
            FolderName = folderName;
            // Every list starts selected, so a new context exports all folders unless some are
            // unchecked.
            Checked = true;
        }

        public string FolderName { get; private set; }
        public string StoreId { get; private set; }
        public string FolderEntryId { get; private set; }
        /// <summary>
        /// Reset by ExportDataContext.ExportTasks and incremented per item while exporting.
        /// </summary>
        public int SuccessCount { get; set; }
        public int FailedCount { get; set; }

        public List<string> EntryIds { get; private set; }
        public bool Checked { get; set; }
    }

    internal sealed class TaskListsGroup
    {
        public TaskListsGroup(string groupName, TaskList[] lists)
        {
            Lists = lists;
            GroupName = groupName;
        }

        public string GroupName { get; private set; }
        public TaskList[] Lists { get; private set; }
    }
}
