// Stands in for the mail client's object model: the members of OutlookInspector the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookInspector
    {
        /// <summary>
        /// Each of these throws in this stub, unlike Outlook, where they act on the inspector's
        /// form pages, form regions and editor.
        /// </summary>
        object IInspector.ModifiedFormPages { get { throw NotSupported("ModifiedFormPages"); } }
        object IInspector.HTMLEditor { get { throw NotSupported("HTMLEditor"); } }
        void IInspector.HideFormPage(string pageName) { throw NotSupported("HideFormPage"); }
        void IInspector.SetCurrentFormPage(string pageName) { throw NotSupported("SetCurrentFormPage"); }
        void IInspector.ShowFormPage(string pageName) { throw NotSupported("ShowFormPage"); }
        void IInspector.SetControlItemProperty(object control, string propertyName) { throw NotSupported("SetControlItemProperty"); }
        object IInspector.NewFormRegion() { throw NotSupported("NewFormRegion"); }
        object IInspector.OpenFormRegion(string path) { throw NotSupported("OpenFormRegion"); }
        void IInspector.SaveFormRegion(object page, string fileName) { throw NotSupported("SaveFormRegion"); }
    }
}
