using System.Windows.Forms;

namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The user asked to manage the service accounts; DialogOwner is the window to show them over, or null.
    /// </summary>
    public class ManageServiceProvidersEventArgs : SolvaTraContextEventArgs
    {
        public ManageServiceProvidersEventArgs(IWin32Window owner)
        {
            DialogOwner = owner;
        }

        public IWin32Window DialogOwner { get; private set; }
    }
}
