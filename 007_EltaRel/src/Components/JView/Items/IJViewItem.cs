/*
 * Identifies a view item by read-only cache and selected-item ids plus a mail item entry id that
 * callers may also set.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Common.Interfaces;

namespace EltaRel.Components.JView.Items
{
    interface IJViewItem
    {
        string CacheId
        {
            get;
        }
        string MailItemEntryId
        {
            get;
            set;
        }
        string SelectedItemId
        {
            get;
        }
    }
}
