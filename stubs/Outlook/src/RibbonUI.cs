// Stands in for the Office ribbon of the mail client: one loaded ribbon of one add-in.
using Office.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// Invalidating makes every window showing this ribbon ask the add-in's callbacks again.
    /// </summary>
    public sealed class RibbonUI : IRibbonUI
    {
        private readonly OutlookApplication _application;
        private readonly string _ribbonId;

        internal RibbonUI(OutlookApplication application, string ribbonId)
        {
            _application = application;
            _ribbonId = ribbonId;
        }

        public void Invalidate()
        {
            RibbonBar.ReloadAll(_application, _ribbonId);
        }

        public void InvalidateControl(string controlId)
        {
            RibbonBar.ReloadAll(_application, _ribbonId);
        }

        public void InvalidateControlMso(string controlId)
        {
            RibbonBar.ReloadAll(_application, _ribbonId);
        }
    }
}
