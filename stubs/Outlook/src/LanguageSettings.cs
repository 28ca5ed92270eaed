// Stands in for the mail client's object model: its language settings.
using System.Globalization;
using Office.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The client runs in the user's UI language; every purpose reports that LCID.
    /// </summary>
    public sealed class LanguageSettings : ILanguageSettings
    {
        public int this[MsoAppLanguageID id]
        {
            get { return CultureInfo.CurrentUICulture.LCID == CultureInfo.InvariantCulture.LCID ? 1033 : CultureInfo.CurrentUICulture.LCID; }
        }
    }
}
