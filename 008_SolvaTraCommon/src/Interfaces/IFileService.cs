using System;
using SolvaTra.Common.Objects.Documents;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The documents of a service provider.
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Saves the document at targetPath; the callback gets the path on a worker thread.
        /// </summary>
        void DownloadDocument(string documentId, string targetPath, IOperationHandle operationFlags, Action<string, Exception> callback);

        /// <summary>
        /// Asks the server whether the document may be published so; the callback gets its answer on a worker thread.
        /// </summary>
        void ValidateBeforePublish(string filePath, string title, CollaborationInfo collaborationInfo, string[] tags, long[] categoriesIds,
                                   IOperationHandle operationHandle, Action<PublishValidationResult, Exception> callback);

        /// <summary>
        /// Uploads the file as a document (as a new version of the document uploaded under the same key when isNewVersion),
        /// reporting progress on the handle; the callback gets the document and its collaborators on a worker thread, or no document after a cancel.
        /// </summary>
        void PublishDocument(string filePath, string uploadKey, string title, CollaborationInfo collaborationInfo, string description, string[] tags,
                             long[] categoriesIds, bool isNewVersion, IOperationHandle operationHandle,
                             Action<MinevioDocumentMetadata, OnlineCollaborators, Exception> callback);
    }
}
