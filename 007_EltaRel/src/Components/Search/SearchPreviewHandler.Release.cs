using SolvatraRedLib;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;

namespace EltaRel.Components.Search
{
    /// <summary>
    /// Taking and giving back the preview copy and the preview folder.
    /// </summary>
    internal partial class SearchPreviewHandler
    {
        /// <summary>
        /// Empties the preview folder and hands it back to the pool. With switchToLastFolder the
        /// explorer goes back to the folder it showed before the search; without it the explorer
        /// stays where another view has put it.
        /// </summary>
        public void Dispose(bool switchToLastFolder)
        {
            _log.InfoFormat("Dispose search preview... [0x{0}] [{1}]", _explorerId.ToString("x"), switchToLastFolder);

            ClearPreview();
            _currentPreviewItemTimer.Dispose();

            ComReleaser.Release(_previewFolderItemsCollection, false);
            _folderPool.ReleaseFolder(_rdoFolder);

            if (switchToLastFolder)
            {
                OutlookContext.Context.AppFolderHandler.BackToLastFolder(_explorerId);
            }

            _explorer.Dispose();
        }

        /// <summary>
        /// The copy that appeared in the preview folder becomes the current preview item; changes
        /// made to it in the reading pane are carried over to the original.
        /// </summary>
        private void OnPreviewCopyItemAdd(RDOMail rdoMail)
        {
            ReleaseCurrentPreviewItem();

            _log.DebugFormat("Preview copy added... [{0}]", rdoMail.EntryID);
            _currentPreviewItem = rdoMail;
            _currentPreviewItem.OnModified += OnCurrentPreviewItemModified;
            _currentPreviewItem.OnDeleted += OnCurrentPreviewItemDeleted;
            _currentPreviewItem.OnMovedEx += OnCurrentPreviewItemMoved;
        }

        /// <summary>
        /// Stops listening to the preview copy and releases it. It must run before the preview
        /// folder is emptied, or emptying it would delete the original as well.
        /// </summary>
        private void ReleaseCurrentPreviewItem()
        {
            if (_currentPreviewItem != null)
            {
                _currentPreviewItem.OnModified -= OnCurrentPreviewItemModified;
                _currentPreviewItem.OnDeleted -= OnCurrentPreviewItemDeleted;
                _currentPreviewItem.OnMovedEx -= OnCurrentPreviewItemMoved;
                ComReleaser.Release(_currentPreviewItem, false);
                _currentPreviewItem = null;
            }
        }
    }
}
