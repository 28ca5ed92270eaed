// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>
    /// Reads and writes one property of a MAPI object of this library (message, attachment,
    /// folder, store) by property tag.
    /// </summary>
    public sealed class MAPIUtils
    {
        public object HrGetOneProp(object mapiProp, int propTag)
        {
            return Source(mapiProp).GetProperty(PropertyKey.Parse(propTag));
        }

        /// <summary>Sets the property; with save, the message that holds it is saved.</summary>
        public void HrSetOneProp(object mapiProp, int propTag, object value, bool save)
        {
            Source(mapiProp).SetProperty(PropertyKey.Parse(propTag), value);
            if (save)
            {
                var attachment = mapiProp as RDOAttachment;
                var mail = attachment != null ? attachment.Owner : mapiProp as RDOMail;
                if (mail != null)
                {
                    mail.Save();
                }
            }
        }

        /// <summary>
        /// An object of this library, the object a mail-client object hands out as MAPIOBJECT, or
        /// the message or folder a mail-client object stands for (found by its EntryID).
        /// </summary>
        private static IPropertySource Source(object mapiProp)
        {
            var source = mapiProp as IPropertySource;
            if (source == null && mapiProp != null)
            {
                var property = mapiProp.GetType().GetProperty("MAPIOBJECT");
                source = (property == null ? null : property.GetValue(mapiProp, null)) as IPropertySource ??
                         new RDOSession().GetRDOObjectFromOutlookObject(mapiProp) as IPropertySource;
            }
            if (source == null)
            {
                throw MapiErrors.InvalidParameter("not a MAPI object of the local store");
            }
            return source;
        }
    }
}
