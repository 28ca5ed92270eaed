/*
 * Event data for a pending ServiceProvider switch. Handlers see the new provider, append warning
 * lines to the shared builder, and set Cancel to make the setter ask the user before switching.
 */
using System;
using System.Text;
using SolvaTra.Common.Interfaces;

namespace EltaRel.Components.Post.Panels
{
    public class ServiceProviderChangingEventArgs : EventArgs
    {
        private readonly StringBuilder _warningMessageBuilder = new StringBuilder();

        public IMinevioServiceProvider ServiceProvider
        {
            get;
            set;
        }

        public StringBuilder WarningMessageBuilder
        {
            get
            {
                return _warningMessageBuilder;
            }
        }

        public bool Cancel
        {
            get;
            set;
        }
    }
}
