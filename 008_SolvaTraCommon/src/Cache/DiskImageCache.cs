/*
 * Keeps downloaded images in one folder, naming each file by the MD5 hex of the image's absolute
 * address plus its extension when that extension has at most five characters. Lookups only check
 * whether that file exists. A download goes through a WebClient into a ".part" file, which is
 * moved onto the final name only on success, so a lookup never returns a file that is still being
 * written. Running clients are kept in _downloads under its lock so that Dispose can cancel them.
 * The callback always gets (path, error, canceled).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Cache
{
    /// <summary>
    /// Images downloaded once into a folder, one file per address. Disposing cancels the downloads
    /// still running; their callbacks get canceled = true.
    /// </summary>
    public sealed class DiskImageCache : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _folder;
        /// <summary>
        /// Clients whose download is still running. The list also serves as the lock that guards
        /// _disposed.
        /// </summary>
        private readonly List<WebClient> _downloads = new List<WebClient>();
        /// <summary>
        /// Set only by Dispose, and read and written only under the _downloads lock.
        /// </summary>
        private bool _disposed;

        public DiskImageCache(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The local file of the image, or null when it was not downloaded yet.
        /// </summary>
        public string GetImageFromCache(Uri imageUri)
        {
            if (imageUri == null)
            {
                return null;
            }

            string path = GetLocalPath(imageUri);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The local file of the image at the address, or null when it was not downloaded yet (or the
        /// address is not a valid absolute one).
        /// </summary>
        public string GetImageFromCache(string imageUrl)
        {
            Uri imageUri;
            // Relative or malformed addresses count as not cached instead of throwing.
            return Uri.TryCreate(imageUrl, UriKind.Absolute, out imageUri) ? GetImageFromCache(imageUri) : null;
        }

        public void DownloadImageToCacheAsync(string imageUrl, Action<string, Exception, bool> callback)
        {
            Uri imageUri;
            if (!Uri.TryCreate(imageUrl, UriKind.Absolute, out imageUri))
            {
                // A bad address is reported synchronously on the caller's thread, with canceled
                // false.
                callback(null, new UriFormatException("Not an absolute address: " + imageUrl), false);
                return;
            }

            DownloadImageToCacheAsync(imageUri, callback);
        }

        public void DownloadImageToCacheAsync(Uri imageUri, Action<string, Exception, bool> callback)
        {
            string path = GetLocalPath(imageUri);
            // The download goes to a side file, so the final name appears only once the file is
            // complete.
            string tempPath = path + ".part";
            var client = new WebClient();
            lock (_downloads)
            {
                // Checked under the same lock that Dispose takes, so every registered client is
                // either cancelled by Dispose or started before it. Once disposed, the callback
                // runs at once with no path, no error and canceled true.
                if (_disposed)
                {
                    callback(null, null, true);
                    return;
                }

                _downloads.Add(client);
            }

            client.DownloadFileCompleted += (sender, e) => OnDownloadCompleted(client, e, tempPath, path, callback);
            client.DownloadFileAsync(imageUri, tempPath);
        }

        private void OnDownloadCompleted(WebClient client, AsyncCompletedEventArgs e, string tempPath, string path, Action<string, Exception, bool> callback)
        {
            lock (_downloads)
            {
                // Removed first, so a later Dispose does not cancel a client that has already
                // finished.
                _downloads.Remove(client);
            }

            client.Dispose();
            Exception error = e.Error;
            if (error == null && !e.Cancelled)
            {
                try
                {
                    // File.Move throws if the target exists, so an existing copy for the same
                    // address is deleted first and the new download replaces it.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    File.Move(tempPath, path);
                }
                catch (Exception ex)
                {
                    // A failed delete or move is reported as the download's error, and the partial
                    // file is cleaned up below.
                    error = ex;
                }
            }

            if (error != null || e.Cancelled)
            {
                try
                {
                    // A failure to delete is only logged and is never passed to the callback.
                    File.Delete(tempPath);
                }
                catch (Exception ex)
                {
                    _log.Debug("Could not delete a partial download", ex);
                }
            }

            // The path is given only when there is no error and no cancellation. A cancelled
            // download gives (null, e.Error, true), and a failed one gives (null, error, false).
            callback(error == null && !e.Cancelled ? path : null, error, e.Cancelled);
        }

        private string GetLocalPath(Uri imageUri)
        {
            using (var md5 = MD5.Create())
            {
                // The hash covers the whole absolute address, query included, so the same address
                // always maps to the same file.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(imageUri.AbsoluteUri));
                string extension = Path.GetExtension(imageUri.AbsolutePath);
                // For example, "/a/photo.jpeg" keeps ".jpeg" (five characters with the dot), while
                // "/x.thumbnail" gives ".thumbnail" (ten characters) and gets no extension. A path
                // without a dot yields "".
                if (extension.Length > 5)
                {
                    extension = string.Empty;
                }

                // BitConverter gives pairs joined by dashes, such as "AB-CD-…". Dropping the
                // dashes leaves 32 hex characters.
                return Path.Combine(_folder, BitConverter.ToString(hash).Replace("-", string.Empty) + extension);
            }
        }

        public void Dispose()
        {
            WebClient[] running;
            lock (_downloads)
            {
                _disposed = true;
                // Only a snapshot is taken under the lock. Each cancelled client still raises its
                // completion event, which removes it and reports canceled true.
                running = _downloads.ToArray();
            }

            foreach (var client in running)
            {
                client.CancelAsync();
            }
        }
    }
}
