/*
 * An abstract base that a subclass drives by calling LoadLatestAssembly, supplying the addresses
 * and receiving the loaded assembly in LatestAssemblyLoaded. Every request goes through
 * CreateRequest, which sets the timeout, lets the subclass adjust the request in InterceptRequest,
 * and records it so Dispose can abort it from another thread. A failed version call is logged and
 * reported to VersionCallFailed. A failed update check is logged and swallowed, so the shipped
 * library stays in use.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Uses a newer build of a library the add-in ships, when its update address offers one. The
    /// update file names the newest version on its first line and the library's address (absolute
    /// or relative to the file) on its second; a newer library is downloaded once into the local
    /// data folder and loaded. The version address, when there is one, is called first.
    /// </summary>
    public abstract class DynamicAssemblyHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The number of milliseconds each GetResponse may wait, set on every request in
        /// CreateRequest.
        /// </summary>
        private const int RequestTimeoutMs = 10000;

        private readonly string _assemblyFileName;

        /// <summary>
        /// This is volatile because Dispose may run on a different thread from the check. It holds
        /// the latest request created, which is the one Dispose aborts.
        /// </summary>
        private volatile WebRequest _currentRequest;
        private volatile bool _disposed;

        /// <summary>
        /// This is set at the start of every attempt, so a subclass can tell that a check ran even
        /// when it returned early or failed.
        /// </summary>
        protected bool _latestAssemblyLoadAttempted;

        protected DynamicAssemblyHandler(string assemblyFileName)
        {
            _assemblyFileName = assemblyFileName;
        }

        /// <summary>
        /// The address called before each check, or null for none.
        /// </summary>
        protected abstract string VersionUrl { get; }

        protected abstract string UpdateUrl { get; }

        protected virtual void InterceptRequest(WebRequest request)
        {
        }

        protected virtual void VersionCallFailed()
        {
        }

        protected abstract void LatestAssemblyLoaded(Assembly assembly);

        protected void LoadLatestAssembly()
        {
            _latestAssemblyLoadAttempted = true;
            // The version call runs even when there is no update address.
            CallVersionUrl();
            if (UpdateUrl.IsNullOrEmpty())
            {
                _log.DebugFormat("No update source for [{0}]", _assemblyFileName);
                return;
            }

            try
            {
                string[] lines = Download(UpdateUrl).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Version latest;
                if (lines.Length < 2 || !Version.TryParse(lines[0].Trim(), out latest))
                {
                    _log.WarnFormat("No version in the update file [{0}]", UpdateUrl);
                    return;
                }

                string name = Path.GetFileNameWithoutExtension(_assemblyFileName);
                // The copy already loaded in the AppDomain is preferred, matched by its simple
                // name without the extension; otherwise the library is loaded by that name so its
                // version can be compared.
                Assembly shipped = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                if (shipped == null)
                {
                    shipped = Assembly.Load(name);
                }

                if (latest <= shipped.GetName().Version)
                {
                    _log.DebugFormat("[{0}] [{1}] is the latest", name, shipped.GetName().Version);
                    return;
                }

                // Each version gets its own folder, so a finished download of the same version is
                // reused and different versions never overwrite each other.
                string folder = Path.Combine(CommonUtils.BigAppDataPath, "Assemblies", latest.ToString());
                string path = Path.Combine(folder, _assemblyFileName);
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(folder);
                    var request = CreateRequest(new Uri(new Uri(UpdateUrl), lines[1].Trim()).AbsoluteUri);
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var file = File.Create(path + ".part"))
                    {
                        stream.CopyTo(file);
                    }

                    // The file is renamed only after the copy completes, so an interrupted
                    // download never leaves a file at path that the File.Exists check above would
                    // accept.
                    File.Move(path + ".part", path);
                }

                Assembly assembly = Assembly.LoadFrom(path);
                _log.InfoFormat("Loaded [{0}] [{1}] from [{2}]", name, assembly.GetName().Version, path);
                LatestAssemblyLoaded(assembly);
            }
            catch (Exception e)
            {
                // Any failure ends the attempt with a warning and is not rethrown. This includes
                // an abort by Dispose or an ObjectDisposedException from CreateRequest.
                _log.WarnFormatEx("Could not load the latest [{0}] from [{1}]", e, _assemblyFileName, UpdateUrl);
            }
        }

        private void CallVersionUrl()
        {
            string versionUrl = VersionUrl;
            if (versionUrl.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                // The response body is discarded; only the call itself matters.
                Download(versionUrl);
            }
            catch (Exception e)
            {
                _log.WarnFormatEx("Version call to [{0}] failed", e, versionUrl);
                VersionCallFailed();
            }
        }

        private string Download(string url)
        {
            var request = CreateRequest(url);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // The whole body is read as text, and StreamReader decodes it as UTF-8 unless a
                // byte-order mark says otherwise.
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Aborts a download still running; no check starts afterwards.
        /// </summary>
        public void Dispose()
        {
            // This flag is set before the abort, so any later CreateRequest throws instead of
            // starting a new request.
            _disposed = true;
            // The request is read once so that the null check and Abort act on the same request,
            // even if another thread replaces it in between.
            var request = _currentRequest;
            if (request != null)
            {
                request.Abort();
            }
        }

        private WebRequest CreateRequest(string url)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            var request = WebRequest.Create(url);
            _currentRequest = request;
            request.Timeout = RequestTimeoutMs;
            // This runs after the timeout is set, so an override can change the timeout as well as
            // add headers or credentials.
            InterceptRequest(request);
            return request;
        }
    }
}
