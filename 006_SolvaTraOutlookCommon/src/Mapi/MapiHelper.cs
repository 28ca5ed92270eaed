using System;
using System.Reflection;
using System.Threading;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Common.Mapi
{
    /// <summary>
    /// The process's MAPI session (opened by Initialize) and property access by MAPI tag.
    /// InitializeSecondary starts the MAPI thread, with a session of its own, that runs the work
    /// given to InvokeOnMapi/InvokeOnMapiAsync in order; work queued earlier waits for it.
    /// </summary>
    public static class MapiHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly MAPIUtils _mapiUtils = new MAPIUtils();
        private static RDOSession _session;
        private static SolvaTraSingleThread _mapiThread = NewMapiThread();
        private static bool _mapiThreadStarted;
        [ThreadStatic]
        private static RDOSession _secondarySession;
        private static string _profileName;

        /// <summary>
        /// The user properties of the mail client are named properties of this set.
        /// </summary>
        private const string UserPropertySchema = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";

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

        /// <summary>
        /// Starts the MAPI thread over the given profile.
        /// </summary>
        public static void InitializeSecondary(string profileName)
        {
            _profileName = profileName;
            _mapiThread.Start();
            _mapiThreadStarted = true;
        }

        /// <summary>
        /// Runs the action on the MAPI thread and waits for it; its exception is thrown here, inside
        /// an InvalidOperationException. Without a MAPI thread (or on it) the action runs on the
        /// calling thread.
        /// </summary>
        public static void InvokeOnMapi(string name, Action action)
        {
            if (!_mapiThreadStarted)
            {
                action();
                return;
            }
            _mapiThread.Invoke(action);
        }

        /// <summary>
        /// Queues the action for the MAPI thread; a failure is logged.
        /// </summary>
        public static void InvokeOnMapiAsync(string name, Action action)
        {
            _mapiThread.InvokeAsync(action);
        }

        /// <summary>
        /// Runs the action on a thread of its own with a MAPI session of its own, for long work.
        /// </summary>
        public static void InvokeOnStandAloneMapi(Action<MapiHelperStandAlone> action)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    using (var helper = new MapiHelperStandAlone(_profileName))
                    {
                        action(helper);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Stand-alone MAPI work failed", ex);
                }
            }) { IsBackground = true, Name = "StandAloneMAPI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Dispose()
        {
            _mapiThread.InvokeAsync(LogoffSecondary);
            _mapiThread.Stop();
            _mapiThread = NewMapiThread();
            _mapiThreadStarted = false;
            if (_session != null)
            {
                _session.Logoff();
                _session = null;
            }
        }

        public static ComReleaser<RDOMail> GetRdoItem(string entryId, string storeId = null)
        {
            return ComReleaser.Create(CurrentSession.GetMessageFromID(entryId, storeId));
        }

        /// <summary>
        /// The MAPI object behind an object of the mail client (a message, folder or store).
        /// </summary>
        public static ComReleaser<T> GetRdoItemFromOutlookItem<T>(object outlookItem) where T : class
        {
            return ComReleaser.Create((T)CurrentSession.GetRDOObjectFromOutlookObject(outlookItem));
        }

        /// <summary>
        /// A user property of the item as text (null when the item has none of that name).
        /// </summary>
        public static string GetUserPropertyValue(RDOMail item, string name)
        {
            var value = item.Fields[UserPropertySchema + name];
            return value == null ? null : value.ToString();
        }

        public static ComReleaser<RDOFolder> GetRdoFolder(string entryId)
        {
            return ComReleaser.Create(CurrentSession.GetFolderFromID(entryId));
        }

        /// <summary>
        /// The MAPI thread works with its own session, every other thread with the main one.
        /// </summary>
        private static RDOSession CurrentSession
        {
            get { return _secondarySession ?? _session; }
        }

        /// <summary>
        /// A MAPI thread whose first work, once started, is to log on to its own session.
        /// </summary>
        private static SolvaTraSingleThread NewMapiThread()
        {
            var thread = new SolvaTraSingleThread("MAPI", int.MaxValue);
            thread.InvokeAsync(LogonSecondary);
            return thread;
        }

        private static void LogonSecondary()
        {
            try
            {
                var session = new RDOSession();
                session.Logon(_profileName);
                _secondarySession = session;
            }
            catch (Exception ex)
            {
                _log.Error("MAPI thread logon failed, the main session is used", ex);
            }
        }

        private static void LogoffSecondary()
        {
            if (_secondarySession != null)
            {
                _secondarySession.Logoff();
                _secondarySession = null;
            }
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
