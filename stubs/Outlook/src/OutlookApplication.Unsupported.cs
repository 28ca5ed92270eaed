// Stands in for the mail client's object model: the members of OutlookApplication the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookApplication
    {
        /// <summary>
        /// Every member here throws the COMException built by NotSupported. The client's
        /// Application returns values for ProductCode, IsTrusted, Reminders and TimeZones, and
        /// carries out CreateItemFromTemplate, CopyFile and AdvancedSearch.
        /// </summary>
        object IApplication.Assistant { get { throw NotSupported("Assistant"); } }
        string IApplication.ProductCode { get { throw NotSupported("ProductCode"); } }
        object IApplication.AnswerWizard { get { throw NotSupported("AnswerWizard"); } }
        object IApplication.FeatureInstall { get { throw NotSupported("FeatureInstall"); } set { throw NotSupported("FeatureInstall"); } }
        object IApplication.Reminders { get { throw NotSupported("Reminders"); } }
        bool IApplication.IsTrusted { get { throw NotSupported("IsTrusted"); } }
        object IApplication.Assistance { get { throw NotSupported("Assistance"); } }
        object IApplication.TimeZones { get { throw NotSupported("TimeZones"); } }
        object IApplication.CreateItemFromTemplate(string templatePath, object inFolder) { throw NotSupported("CreateItemFromTemplate"); }
        object IApplication.CreateObject(string objectName) { throw NotSupported("CreateObject"); }
        object IApplication.CopyFile(string filePath, string destFolderPath) { throw NotSupported("CopyFile"); }
        object IApplication.AdvancedSearch(string scope, object filter, object searchSubFolders, object tag) { throw NotSupported("AdvancedSearch"); }
        bool IApplication.IsSearchSynchronous(string lookInFolders) { throw NotSupported("IsSearchSynchronous"); }
        void IApplication.GetNewNickNames(ref object pvar) { throw NotSupported("GetNewNickNames"); }
        object IApplication.GetObjectReference(object item, OlReferenceType referenceType) { throw NotSupported("GetObjectReference"); }
    }
}
