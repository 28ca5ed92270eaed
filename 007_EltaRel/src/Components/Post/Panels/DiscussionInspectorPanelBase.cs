/*
 * Base panel for discussion inspector content. Subclasses load it from a post item, can veto
 * sending, and can override the focus, enable and close hooks. Assigning ServiceProvider raises
 * ServiceProviderChanging so listeners can add warnings and request a question. It then stores the
 * value and raises ServiceProviderChanged. Subclasses announce title changes through
 * OnTitleChanged.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Outlook.Common.Interop;
using CommonUI;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.Components.Post.Panels
{
    public abstract class DiscussionInspectorPanelBase : Panel
    {
        private IMinevioServiceProvider _serviceProvider;

        public abstract bool UpdatePostItemBeforeSend(IPostItem postItem);

        public abstract void LoadDataFromPostItem(IPostItem postItem, bool isPosted);

        public virtual void SetEnableDisable(bool enable)
        {
        }

        public virtual void Close()
        {
        }

        public event System.Action<string> TitleChanged;

        public IMinevioServiceProvider ServiceProvider
        {
            get
            {
                return _serviceProvider;
            }

            set
            {
                // Cancel starts false, so no question is asked unless a handler sets it.
                ServiceProviderChangingEventArgs args = new ServiceProviderChangingEventArgs
                {
                    Cancel = false,
                    ServiceProvider = value
                };

                // The switch question opens the message, and handlers append their warnings below
                // it in the same builder.
                args.WarningMessageBuilder.AppendLine(SolvaTra.Common.Strings.GStrings.SwitchAccountsQuestion);

                OnServiceProviderChanging(args);

                var warningMessage = args.WarningMessageBuilder.ToString();

                // Yes overrides a handler's cancel. No keeps the current provider and raises no
                // changed event.
                if (!args.Cancel || MessageBox.ShowQuestionYesNo(warningMessage))
                {
                    // The first assignment is stored without a check. Later switches are stored
                    // only when CheckProvider passes for the new value; otherwise the old provider
                    // stays.
                    if (_serviceProvider == null ||
                         ConnectivityHelper.CheckProvider(value, true, null))
                    {
                        _serviceProvider = value;
                        OnServiceProviderChanged(System.EventArgs.Empty);
                    }
                }
            }
        }

        public event System.EventHandler<ServiceProviderChangingEventArgs> ServiceProviderChanging;

        public event System.EventHandler ServiceProviderChanged;

        public void OnServiceProviderChanged(System.EventArgs e)
        {
            // Reading the event into a local keeps the null check and the call on the same
            // delegate, even if a subscriber detaches in between.
            var handler = ServiceProviderChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnServiceProviderChanging(ServiceProviderChangingEventArgs e)
        {
            var handler = ServiceProviderChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public virtual Control GetFirstFocusControl()
        {
            return null;
        }

        public virtual IEnumerable<Control> GetFocusControls()
        {
            return System.Linq.Enumerable.Empty<Control>();
        }

        protected void OnTitleChanged(string title)
        {
            var titleChanged = TitleChanged;
            if(titleChanged != null)
            {
                titleChanged(title);
            }
        }
    }
}
