// Stands in for the mail client's object model: the members of PropertyAccessor the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class PropertyAccessor
    {
        /// <summary>
        /// Each of these throws here, although Outlook implements them all.
        /// </summary>
        object IPropertyAccessor.SetProperties(object schemaNames, object values) { throw NotSupported("SetProperties"); }
        DateTime IPropertyAccessor.UTCToLocalTime(DateTime value) { throw NotSupported("UTCToLocalTime"); }
        DateTime IPropertyAccessor.LocalTimeToUTC(DateTime value) { throw NotSupported("LocalTimeToUTC"); }
        object IPropertyAccessor.StringToBinary(string value) { throw NotSupported("StringToBinary"); }
        string IPropertyAccessor.BinaryToString(object value) { throw NotSupported("BinaryToString"); }
        void IPropertyAccessor.DeleteProperty(string schemaName) { throw NotSupported("DeleteProperty"); }
        object IPropertyAccessor.DeleteProperties(ref object schemaNames) { throw NotSupported("DeleteProperties"); }
    }
}
