/*
 * Context event arguments asking for one of two forms to be shown or hidden in a given explorer.
 * Visible chooses show or hide, FormName chooses the form, and the explorer handle goes into
 * SenderExplorerId.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ShowHideSocialFormEventArgs : SolvaTraContextEventArgs
    {
        public enum FormsNames
        {
            FullSocialBar,
            MiniSocialBar
        }

        public bool Visible { get; private set; }

        public FormsNames FormName { get; private set; }

        public ShowHideSocialFormEventArgs(bool visible, FormsNames formName, IntPtr explorerId) : base()
        {
            Visible = visible;
            FormName = formName;
            SenderExplorerId = explorerId;
        }        

        protected override string GetArgsString()
        {
            // For example, hiding the mini form prints "Form: MiniSocialBar, Show: False".
            return string.Format("Form: {0}, Show: {1}", FormName, Visible);
        }      
    }
}
