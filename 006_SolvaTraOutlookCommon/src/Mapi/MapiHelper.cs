using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Common.Mapi
{
    /// <summary>
    /// The process's MAPI session (opened by Initialize) and property access by MAPI tag.
    /// </summary>
    public static class MapiHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly MAPIUtils _mapiUtils = new MAPIUtils();
        private static RDOSession _session;

        public static RDOSession MapiSession
        {
            get { return _session; }
        }

        public static MAPIUtils MapiUtils
        {
            get { return _mapiUtils; }
        }

        public static ComReleaser<RDOStore> DefaultStore
        {
            get { return ComReleaser.Create(_session.Stores.DefaultStore); }
        }

        /// <summary>
        /// Logs on to the profile the mail client runs with.
        /// </summary>
        public static void Initialize()
        {
            _log.Info("Logging on to MAPI...");
            var session = new RDOSession();
            session.Logon();
            _session = session;
        }

        public static void Dispose()
        {
            if (_session != null)
            {
                _session.Logoff();
                _session = null;
            }
        }

        public static ComReleaser<RDOFolder> GetRdoFolder(string entryId)
        {
            return ComReleaser.Create(_session.GetFolderFromID(entryId));
        }

        /// <summary>
        /// A property of a MAPI object or of a mail-client object (through its MAPIOBJECT).
        /// </summary>
        public static object GetProperty(object mapiObject, int propTag)
        {
            return _mapiUtils.HrGetOneProp(mapiObject, propTag);
        }

        public static void SetProperty(object mapiObject, uint propTag, object value)
        {
            _mapiUtils.HrSetOneProp(mapiObject, unchecked((int)propTag), value, true);
        }
    }
}
