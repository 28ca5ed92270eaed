using System;
using System.Collections.Generic;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Tests.OutlookCommon
{
    /// <summary>
    /// Test double of a mail-client object: property values from a table, events kept and raised
    /// on request, anything else not there.
    /// </summary>
    public abstract class FakeClientObject
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

        protected T Get<T>(string name)
        {
            object value;
            if (!Values.TryGetValue(name, out value))
            {
                throw new NotImplementedException(name);
            }

            return (T)value;
        }

        protected void Set(string name, object value)
        {
            Values[name] = value;
        }

        protected void Call(string name)
        {
            throw new NotImplementedException(name);
        }

        protected T Call<T>(string name)
        {
            throw new NotImplementedException(name);
        }

        protected void AddHandler(string name, Delegate handler)
        {
            Delegate existing;
            _handlers.TryGetValue(name, out existing);
            _handlers[name] = Delegate.Combine(existing, handler);
        }

        protected void RemoveHandler(string name, Delegate handler)
        {
            Delegate existing;
            if (_handlers.TryGetValue(name, out existing))
            {
                _handlers[name] = Delegate.Remove(existing, handler);
            }
        }

        public void Raise(string name, params object[] args)
        {
            Delegate handler;
            if (_handlers.TryGetValue(name, out handler) && handler != null)
            {
                handler.DynamicInvoke(args);
            }
        }
    }

    public sealed class FakeApplication : FakeClientObject, IApplication
    {
        global::SolvaTra.Outlook.Common.Interop.IApplication global::SolvaTra.Outlook.Common.Interop.IApplication.Application { get { return Get<global::SolvaTra.Outlook.Common.Interop.IApplication>("Application"); } }
        global::SolvaTra.Outlook.Common.Interop.OlObjectClass global::SolvaTra.Outlook.Common.Interop.IApplication.Class { get { return Get<global::SolvaTra.Outlook.Common.Interop.OlObjectClass>("Class"); } }
        global::SolvaTra.Outlook.Common.Interop.INameSpace global::SolvaTra.Outlook.Common.Interop.IApplication.Session { get { return Get<global::SolvaTra.Outlook.Common.Interop.INameSpace>("Session"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.Parent { get { return Get<global::System.Object>("Parent"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.Assistant { get { return Get<global::System.Object>("Assistant"); } }
        global::System.String global::SolvaTra.Outlook.Common.Interop.IApplication.Name { get { return Get<global::System.String>("Name"); } }
        global::System.String global::SolvaTra.Outlook.Common.Interop.IApplication.Version { get { return Get<global::System.String>("Version"); } }
        global::Office.Common.Interop.ICOMAddIns global::SolvaTra.Outlook.Common.Interop.IApplication.COMAddIns { get { return Get<global::Office.Common.Interop.ICOMAddIns>("COMAddIns"); } }
        global::SolvaTra.Outlook.Common.Interop.IExplorers global::SolvaTra.Outlook.Common.Interop.IApplication.Explorers { get { return Get<global::SolvaTra.Outlook.Common.Interop.IExplorers>("Explorers"); } }
        global::SolvaTra.Outlook.Common.Interop.IInspectors global::SolvaTra.Outlook.Common.Interop.IApplication.Inspectors { get { return Get<global::SolvaTra.Outlook.Common.Interop.IInspectors>("Inspectors"); } }
        global::Office.Common.Interop.ILanguageSettings global::SolvaTra.Outlook.Common.Interop.IApplication.LanguageSettings { get { return Get<global::Office.Common.Interop.ILanguageSettings>("LanguageSettings"); } }
        global::System.String global::SolvaTra.Outlook.Common.Interop.IApplication.ProductCode { get { return Get<global::System.String>("ProductCode"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.AnswerWizard { get { return Get<global::System.Object>("AnswerWizard"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.FeatureInstall { get { return Get<global::System.Object>("FeatureInstall"); } set { Set("FeatureInstall", value); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.Reminders { get { return Get<global::System.Object>("Reminders"); } }
        global::System.String global::SolvaTra.Outlook.Common.Interop.IApplication.DefaultProfileName { get { return Get<global::System.String>("DefaultProfileName"); } }
        global::System.Boolean global::SolvaTra.Outlook.Common.Interop.IApplication.IsTrusted { get { return Get<global::System.Boolean>("IsTrusted"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.Assistance { get { return Get<global::System.Object>("Assistance"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.TimeZones { get { return Get<global::System.Object>("TimeZones"); } }
        global::SolvaTra.Outlook.Common.Interop.IExplorer global::SolvaTra.Outlook.Common.Interop.IApplication.ActiveExplorer() { return Call<global::SolvaTra.Outlook.Common.Interop.IExplorer>("ActiveExplorer"); }
        global::SolvaTra.Outlook.Common.Interop.IInspector global::SolvaTra.Outlook.Common.Interop.IApplication.ActiveInspector() { return Call<global::SolvaTra.Outlook.Common.Interop.IInspector>("ActiveInspector"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.CreateItem(global::SolvaTra.Outlook.Common.Interop.OlItemType itemType) { return Call<global::System.Object>("CreateItem"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.CreateItemFromTemplate(global::System.String templatePath, global::System.Object inFolder) { return Call<global::System.Object>("CreateItemFromTemplate"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.CreateObject(global::System.String objectName) { return Call<global::System.Object>("CreateObject"); }
        global::SolvaTra.Outlook.Common.Interop.INameSpace global::SolvaTra.Outlook.Common.Interop.IApplication.GetNamespace(global::System.String type) { return Call<global::SolvaTra.Outlook.Common.Interop.INameSpace>("GetNamespace"); }
        void global::SolvaTra.Outlook.Common.Interop.IApplication.Quit() { Call("Quit"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.ActiveWindow() { return Call<global::System.Object>("ActiveWindow"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.CopyFile(global::System.String filePath, global::System.String destFolderPath) { return Call<global::System.Object>("CopyFile"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.AdvancedSearch(global::System.String scope, global::System.Object filter, global::System.Object searchSubFolders, global::System.Object tag) { return Call<global::System.Object>("AdvancedSearch"); }
        global::System.Boolean global::SolvaTra.Outlook.Common.Interop.IApplication.IsSearchSynchronous(global::System.String lookInFolders) { return Call<global::System.Boolean>("IsSearchSynchronous"); }
        void global::SolvaTra.Outlook.Common.Interop.IApplication.GetNewNickNames(ref global::System.Object pvar) { Call("GetNewNickNames"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IApplication.GetObjectReference(global::System.Object item, global::SolvaTra.Outlook.Common.Interop.OlReferenceType referenceType) { return Call<global::System.Object>("GetObjectReference"); }
    }

    public sealed class FakeInspectors : FakeClientObject, IInspectors
    {
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() { return Call<global::System.Collections.IEnumerator>("GetEnumerator"); }
        event global::SolvaTra.Outlook.Common.Interop.NewInspectorEventHandler global::SolvaTra.Outlook.Common.Interop.IInspectorsEventsEvent.NewInspector { add { AddHandler("NewInspector", value); } remove { RemoveHandler("NewInspector", value); } }
        global::SolvaTra.Outlook.Common.Interop.IApplication global::SolvaTra.Outlook.Common.Interop.IInspectorsInterface.Application { get { return Get<global::SolvaTra.Outlook.Common.Interop.IApplication>("Application"); } }
        global::SolvaTra.Outlook.Common.Interop.OlObjectClass global::SolvaTra.Outlook.Common.Interop.IInspectorsInterface.Class { get { return Get<global::SolvaTra.Outlook.Common.Interop.OlObjectClass>("Class"); } }
        global::SolvaTra.Outlook.Common.Interop.INameSpace global::SolvaTra.Outlook.Common.Interop.IInspectorsInterface.Session { get { return Get<global::SolvaTra.Outlook.Common.Interop.INameSpace>("Session"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspectorsInterface.Parent { get { return Get<global::System.Object>("Parent"); } }
        global::System.Int32 global::SolvaTra.Outlook.Common.Interop.IInspectorsInterface.Count { get { return Get<global::System.Int32>("Count"); } }
        global::SolvaTra.Outlook.Common.Interop.IInspector global::SolvaTra.Outlook.Common.Interop.IInspectorsInterface.this[global::System.Object index] { get { return Get<global::SolvaTra.Outlook.Common.Interop.IInspector>("Item"); } }
        global::SolvaTra.Outlook.Common.Interop.IInspector global::SolvaTra.Outlook.Common.Interop.IInspectorsInterface.Add(global::System.Object item) { return Call<global::SolvaTra.Outlook.Common.Interop.IInspector>("Add"); }
    }

    public sealed class FakeInspector : FakeClientObject, IInspector, IOLEWindow
    {
        private readonly IntPtr _handle;

        public FakeInspector(IntPtr handle)
        {
            _handle = handle;
            Values["Class"] = OlObjectClass.olInspector;
        }

        void IOLEWindow.GetWindow(out IntPtr wnd)
        {
            wnd = _handle;
        }

        void IOLEWindow.ContextSensitiveHelp(bool fEnterMode)
        {
        }

        global::SolvaTra.Outlook.Common.Interop.IApplication global::SolvaTra.Outlook.Common.Interop.IInspector.Application { get { return Get<global::SolvaTra.Outlook.Common.Interop.IApplication>("Application"); } }
        global::SolvaTra.Outlook.Common.Interop.OlObjectClass global::SolvaTra.Outlook.Common.Interop.IInspector.Class { get { return Get<global::SolvaTra.Outlook.Common.Interop.OlObjectClass>("Class"); } }
        global::SolvaTra.Outlook.Common.Interop.INameSpace global::SolvaTra.Outlook.Common.Interop.IInspector.Session { get { return Get<global::SolvaTra.Outlook.Common.Interop.INameSpace>("Session"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspector.Parent { get { return Get<global::System.Object>("Parent"); } }
        global::Office.Common.Interop.ICommandBars global::SolvaTra.Outlook.Common.Interop.IInspector.CommandBars { get { return Get<global::Office.Common.Interop.ICommandBars>("CommandBars"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspector.CurrentItem { get { return Get<global::System.Object>("CurrentItem"); } }
        global::SolvaTra.Outlook.Common.Interop.OlEditorType global::SolvaTra.Outlook.Common.Interop.IInspector.EditorType { get { return Get<global::SolvaTra.Outlook.Common.Interop.OlEditorType>("EditorType"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspector.ModifiedFormPages { get { return Get<global::System.Object>("ModifiedFormPages"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspector.HTMLEditor { get { return Get<global::System.Object>("HTMLEditor"); } }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspector.WordEditor { get { return Get<global::System.Object>("WordEditor"); } }
        global::System.String global::SolvaTra.Outlook.Common.Interop.IInspector.Caption { get { return Get<global::System.String>("Caption"); } }
        global::System.Int32 global::SolvaTra.Outlook.Common.Interop.IInspector.Height { get { return Get<global::System.Int32>("Height"); } set { Set("Height", value); } }
        global::System.Int32 global::SolvaTra.Outlook.Common.Interop.IInspector.Left { get { return Get<global::System.Int32>("Left"); } set { Set("Left", value); } }
        global::System.Int32 global::SolvaTra.Outlook.Common.Interop.IInspector.Top { get { return Get<global::System.Int32>("Top"); } set { Set("Top", value); } }
        global::System.Int32 global::SolvaTra.Outlook.Common.Interop.IInspector.Width { get { return Get<global::System.Int32>("Width"); } set { Set("Width", value); } }
        global::SolvaTra.Outlook.Common.Interop.OlWindowState global::SolvaTra.Outlook.Common.Interop.IInspector.WindowState { get { return Get<global::SolvaTra.Outlook.Common.Interop.OlWindowState>("WindowState"); } set { Set("WindowState", value); } }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.Close(global::SolvaTra.Outlook.Common.Interop.OlInspectorClose saveMode) { Call("Close"); }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.Display(global::System.Object modal) { Call("Display"); }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.HideFormPage(global::System.String pageName) { Call("HideFormPage"); }
        global::System.Boolean global::SolvaTra.Outlook.Common.Interop.IInspector.IsWordMail() { return Call<global::System.Boolean>("IsWordMail"); }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.SetCurrentFormPage(global::System.String pageName) { Call("SetCurrentFormPage"); }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.ShowFormPage(global::System.String pageName) { Call("ShowFormPage"); }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.Activate() { Call("Activate"); }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.SetControlItemProperty(global::System.Object control, global::System.String propertyName) { Call("SetControlItemProperty"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspector.NewFormRegion() { return Call<global::System.Object>("NewFormRegion"); }
        global::System.Object global::SolvaTra.Outlook.Common.Interop.IInspector.OpenFormRegion(global::System.String path) { return Call<global::System.Object>("OpenFormRegion"); }
        void global::SolvaTra.Outlook.Common.Interop.IInspector.SaveFormRegion(global::System.Object page, global::System.String fileName) { Call("SaveFormRegion"); }
    }
}
