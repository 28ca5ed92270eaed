using System;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Common.Mapi
{
    /// <summary>
    /// A MAPI session of its own, for long work on its own thread (see MapiHelper.InvokeOnStandAloneMapi).
    /// </summary>
    public sealed class MapiHelperStandAlone : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private RDOSession _session;

        public MapiHelperStandAlone(string profileName)
        {
            _log.InfoFormat("Logging on to a stand-alone MAPI session... [{0}]", profileName);
            var session = new RDOSession();
            session.Logon(profileName);
            _session = session;
        }

        public RDOSession MapiSession
        {
            get { return _session; }
        }

        public ComReleaser<RDOMail> GetRdoItem(string entryId, string storeId)
        {
            return ComReleaser.Create(_session.GetMessageFromID(entryId, storeId));
        }

        /// <summary>
        /// Lets the session's thread handle its pending messages during long work.
        /// </summary>
        public void DoEvents()
        {
            Application.DoEvents();
        }

        public void Dispose()
        {
            if (_session != null)
            {
                _session.Logoff();
                _session = null;
            }
        }
    }
}
