/*
 * Shows a fallback image and replaces it with a primary image loaded either from a file or, for
 * http(s) addresses, by downloading on a thread-pool thread. The requested path is remembered so
 * that a download finishing after a newer request is dropped. The base class's Image always shows
 * either the loaded primary image or the default. Only the primary image is owned and disposed
 * here; the default image never is.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Common.Logging;

namespace CommonUI.LightUi
{
    /// <summary>
    /// An image that shows DefaultImage until a primary image (a file path or an http(s) URL,
    /// downloaded in the background) has loaded. Null or a failed load keeps the default.
    /// </summary>
    public class LightImageDefault : LightImage
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Image _defaultImage;
        private Image _primaryImage;
        /// <summary>
        /// The most recent request, compared against each finished download to discard stale
        /// results.
        /// </summary>
        private string _primaryPath;

        public LightImageDefault(Image defaultImage)
            : this(null, defaultImage, false)
        {
        }

        public LightImageDefault(Image defaultImage, bool handleMouse)
            : this(null, defaultImage, handleMouse)
        {
        }

        public LightImageDefault(Control parent, Image defaultImage)
            : this(parent, defaultImage, false)
        {
        }

        public LightImageDefault(Control parent, Image defaultImage, bool handleMouse)
            : base(parent, defaultImage, handleMouse)
        {
            _defaultImage = defaultImage;
        }

        public Image DefaultImage
        {
            get { return _defaultImage; }
            set
            {
                _defaultImage = value;
                // The new default is shown only while no primary image is loaded.
                if (_primaryImage == null)
                {
                    Image = value;
                }
            }
        }

        public void SetPrimaryImage(string pathOrUrl)
        {
            _primaryPath = pathOrUrl;
            // Drops and disposes any earlier primary image at once, so the default shows while the
            // new one loads or if loading fails.
            SetLoadedImage(null);
            if (string.IsNullOrEmpty(pathOrUrl))
            {
                return;
            }
            Uri uri;
            // Only absolute http and https URIs are downloaded; anything else, including file
            // URIs, is treated as a file path.
            if (Uri.TryCreate(pathOrUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                // The host is read here, on the calling thread, so the worker can marshal its
                // result back later.
                var host = GetParentControl();
                ThreadPool.QueueUserWorkItem(state => Download(uri, pathOrUrl, host));
                return;
            }
            var image = CommonUiUtils.LoadImageFromFile(pathOrUrl);
            // A file that fails to load leaves the default in place.
            if (image != null)
            {
                SetLoadedImage(image);
            }
        }

        private void Download(Uri uri, string requested, Control host)
        {
            try
            {
                byte[] data;
                using (var client = new WebClient())
                {
                    data = client.DownloadData(uri);
                }
                // The MemoryStream is left open because Image.FromStream needs its stream for as
                // long as the image is used.
                var image = Image.FromStream(new MemoryStream(data));
                Action apply = () =>
                {
                    // Applied only if no newer request has replaced this one and the element is
                    // still alive.
                    if (_primaryPath == requested && !IsDisposed)
                    {
                        SetLoadedImage(image);
                        InvalidateUi();
                    }
                };
                if (host != null && host.IsHandleCreated && !host.IsDisposed)
                {
                    host.BeginInvoke(apply);
                }
                else
                {
                    // Without a usable host handle, the result is applied directly on the worker
                    // thread.
                    apply();
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Avatar download failed: " + uri, ex);
            }
        }

        private void SetLoadedImage(Image image)
        {
            var old = _primaryImage;
            _primaryImage = image;
            // Null falls back to the default image, so Image is never left empty while a default
            // exists.
            base.Image = image ?? _defaultImage;
            // The previous primary image is disposed unless it is the same object being set again.
            if (old != null && old != image)
            {
                old.Dispose();
            }
        }

        protected override void Disposed()
        {
            SetLoadedImage(null);
            base.Disposed();
        }
    }
}
