// Stands in for the mail client's object model: one COM add-in registered with the client.
using System;
using Office.Common.Interop;
using Office.Common.Interop.CTP;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class ComAddIn : ClientObject, ICOMAddIn
    {
        private readonly Func<object> _create;
        private readonly System.Collections.Generic.Dictionary<string, System.Xml.Linq.XElement> _customUIs = new System.Collections.Generic.Dictionary<string, System.Xml.Linq.XElement>();

        internal ComAddIn(OutlookApplication application, string progId, string description, Func<object> create)
            : base(application)
        {
            ProgId = progId;
            Description = description;
            // A new random GUID is made for each instance, unlike the client, where Guid is the
            // add-in's registered class identifier and stays the same.
            Guid = "{" + System.Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            _create = create;
        }

        public string Description { get; set; }

        public string ProgId { get; private set; }

        public string Guid { get; private set; }

        public object Object { get; set; }

        /// <summary>
        /// Setting true creates the add-in and connects it (OnConnection, the task pane factory,
        /// its ribbons); false disconnects it and removes its ribbons.
        /// </summary>
        public bool Connect
        {
            get { return Object != null; }
            set
            {
                if (value && Object == null)
                {
                    ConnectAddIn();
                }
                else if (!value && Object != null)
                {
                    Disconnect(false);
                }
            }
        }

        /// <summary>
        /// The add-in's customUI for the ribbon: asked once per connection, as the client does,
        /// and its onLoad callback gets the ribbon's RibbonUI. Null when the add-in has none.
        /// </summary>
        internal System.Xml.Linq.XElement GetCustomUI(string ribbonId)
        {
            System.Xml.Linq.XElement customUI;
            if (_customUIs.TryGetValue(ribbonId, out customUI))
            {
                return customUI;
            }
            var extensibility = Object as IRibbonExtensibility;
            string xml = extensibility == null ? null : extensibility.GetCustomUI(ribbonId);
            customUI = string.IsNullOrEmpty(xml) ? null : System.Xml.Linq.XElement.Parse(xml);
            _customUIs[ribbonId] = customUI;
            string onLoad = customUI == null ? null : (string)customUI.Attribute("onLoad");
            if (onLoad != null)
            {
                RibbonBar.Call(Object, onLoad, new RibbonUI(Application, ribbonId));
            }
            return customUI;
        }

        internal void Disconnect(bool hostShutdown)
        {
            var addIn = (IDTExtensibility2)Object;
            var custom = (Array)new object[0];
            if (hostShutdown)
            {
                addIn.OnBeginShutdown(ref custom);
            }
            addIn.OnDisconnection(hostShutdown ? ext_DisconnectMode.ext_dm_HostShutdown : ext_DisconnectMode.ext_dm_UserClosed, ref custom);
            Object = null;
            _customUIs.Clear();
            if (!hostShutdown)
            {
                RibbonBar.ReloadAll(Application);
            }
        }

        private void ConnectAddIn()
        {
            object addIn = _create();
            var extensibility = (IDTExtensibility2)addIn;
            var custom = (Array)new object[0];
            Object = addIn;
            try
            {
                extensibility.OnConnection(Application, Application.COMAddIns.StartupDone ? ext_ConnectMode.ext_cm_AfterStartup : ext_ConnectMode.ext_cm_Startup, this, ref custom);
            }
            catch
            {
                Object = null;
                throw;
            }
            var consumer = addIn as ICustomTaskPaneConsumer;
            if (consumer != null)
            {
                consumer.CTPFactoryAvailable(Application.TaskPaneFactory);
            }
            RibbonBar.ReloadAll(Application);
        }
    }
}
