// Stands in for the mail client's object model: the members of OutlookUserProperty the add-in never calls.
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookUserProperty
    {
        string IUserProperty.Formula { get { throw NotSupported("Formula"); } set { throw NotSupported("Formula"); } }
        string IUserProperty.ValidationFormula { get { throw NotSupported("ValidationFormula"); } set { throw NotSupported("ValidationFormula"); } }
        string IUserProperty.ValidationText { get { throw NotSupported("ValidationText"); } set { throw NotSupported("ValidationText"); } }
    }
}
