// Stands in for the mail client's object model: the base of its objects.
using System.Runtime.InteropServices;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An object of the stand-in client. Members the add-in never calls answer as a COM server
    /// does for a member it does not implement (E_NOTIMPL).
    /// </summary>
    public abstract class ClientObject
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        protected ClientObject(OutlookApplication application)
        {
            Application = application;
        }

        public OutlookApplication Application { get; private set; }

        public OutlookNameSpace Session
        {
            get { return Application.Session; }
        }

        protected COMException NotSupported(string member)
        {
            return new COMException(GetType().Name + "." + member + " is not available in the stand-in client", E_NOTIMPL);
        }
    }
}
