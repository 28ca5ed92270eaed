using System;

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
    }
}
