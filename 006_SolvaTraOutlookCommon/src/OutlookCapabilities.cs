/*
 * Holds settable feature switches that the empty constructor leaves at their defaults. The four
 * bool flags start false and SuperSearchEnabled starts null, which lets callers tell an unset
 * value from an explicit true or false.
 */
using System.Runtime.CompilerServices;

namespace SolvaTra.Outlook.Common
{
    public sealed class OutlookCapabilities
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OutlookCapabilities()
        {
        }
        public bool FetchReplyToRecipients { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public bool FetchHasAttachments { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public bool FetchBillingInfoForPost { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public bool GlobalSocialBarEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public bool? SuperSearchEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
