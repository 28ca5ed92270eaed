/*
 * Collects command bar definitions by name, then builds them as real Outlook command bars on every
 * explorer and inspector window and tracks what it built per window. Callers first register bars,
 * popups and buttons through the Add methods. They then call FinalizeCommandBarsCreation once,
 * which builds the bars on the windows already open and subscribes to window events so later
 * windows get them too. Everything built is recorded in a dictionary keyed by window handle. The
 * Get methods read that dictionary, window-close events release a window's entries, and Dispose
 * unsubscribes and deletes every bar still recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.OutlookEvents;

namespace SolvaTra.Outlook.Common.CommandBars
{
    /// <summary>
    /// A class to manage the creation and addition of command bars to Outlook explorers and inspectors.
    /// </summary>
    internal sealed class CommandBarsManager : IDisposable
    {
        /// <summary>
        /// Holds what was actually created for one bar definition in one window. Its control
        /// dictionary is keyed by the definition's tag without the window-handle suffix applied on
        /// the Outlook side. Buttons nested in a popup are stored in the same flat dictionary as
        /// top-level controls.
        /// </summary>
        private sealed class RuntimeCommandBar
        {
            public string Name { get; private set; }
            public ICommandBar CommandBar { get; private set; }
            public Dictionary<string, ICommandBarControl> CommandBarControls { get; private set; }

            public RuntimeCommandBar(string name, ICommandBar commandBar)
            {
                Name = name;
                CommandBar = commandBar;
                CommandBarControls = new Dictionary<string, ICommandBarControl>();
            }
        }

        /// <summary>
        /// Assigned once in the static constructor and shared by the static creation helpers, which
        /// have no instance to log through.
        /// </summary>
        private static readonly ILog _log;
        private readonly IApplication _application;
        private readonly OutlookEventsHandler _outlookEvents;
        /// <summary>
        /// Explorer and inspector definitions share a single name space: the Add methods reject a
        /// name found in either list, compared case-insensitively.
        /// </summary>
        private readonly List<CommandBarItem> _explorerCommandBars;
        private readonly List<CommandBarItem> _inspectorCommandBars;
        /// <summary>
        /// Keyed by explorer or inspector window handle. A null list marks an inspector window that
        /// was seen but given no bars (not a mail item, or the Word editor), so later events do not
        /// process it again.
        /// </summary>
        private readonly Dictionary<IntPtr, List<RuntimeCommandBar>> _runtimeCommandBars;
        /// <summary>
        /// Set only after both explorer and inspector creation complete; from then on every Add
        /// method and a second finalize throw InvalidOperationException.
        /// </summary>
        private bool _isFinalized;

        /// <summary>
        /// Initialize a new instance of the <see cref="CommandBarsManager"/> class.
        /// </summary>
        public CommandBarsManager(IApplication application, OutlookEventsHandler outlookEvents)
        {
            _explorerCommandBars = new List<CommandBarItem>();
            _inspectorCommandBars = new List<CommandBarItem>();
            _runtimeCommandBars = new Dictionary<IntPtr, List<RuntimeCommandBar>>();

            ArgChecker.AssertArgNotNull(application, "application");
            ArgChecker.AssertArgNotNull(outlookEvents, "outlookEvents");

            _outlookEvents = outlookEvents;
            _application = application;
        }

        /// <summary>
        /// Add command bar to Outlook explorers.
        /// </summary>
        /// <param name="name">The command bar name.</param>
        public void AddExplorerCommandBar(string name)
        {
            SolvaTraContext.Context.ValidateMainThread();

            ArgChecker.AssertArgNotNullOrEmpty(name, "name");

            if (_isFinalized)
            {
                throw new InvalidOperationException("Commands bar manager has been finalized, no more add is allowed");
            }

            // The name is checked against both lists, so a name identifies exactly one definition.
            // AddCommandBarButton and AddCommandBarPopup rely on that when they resolve a parent
            // name; for example, "Tools" and "tools" count as the same name.
            if (_explorerCommandBars.Any(item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) ||
                _inspectorCommandBars.Any(item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new InvalidOperationException("Command bar already exists by name: " + name);
            }

            _explorerCommandBars.Add(new CommandBarItem(name, false));
        }

        /// <summary>
        /// Add command bar to Outlook inspectors.
        /// </summary>
        /// <param name="name">The command bar name.</param>
        public void AddInspectorCommandBar(string name)
        {
            SolvaTraContext.Context.ValidateMainThread();

            ArgChecker.AssertArgNotNullOrEmpty(name, "name");

            if (_isFinalized)
            {
                throw new InvalidOperationException("Commands bar manager has been finalized, no more add is allowed");
            }

            if (_explorerCommandBars.Any(item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) ||
                _inspectorCommandBars.Any(item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new InvalidOperationException("Command bar already exists by name: " + name);
            }

            _inspectorCommandBars.Add(new CommandBarItem(name, false));
        }

        /// <summary>
        /// Add command bar button to during commands bars creation.
        /// </summary>
        /// <param name="parentNameTag">The parent name or tag can be command bar or popup button.</param>
        /// <param name="tag">The command bar tag, when null take a new guid as default.</param>
        /// <param name="caption">The command bar caption.</param>
        /// <param name="tooltip">The command bar tooltip.</param>
        /// <param name="onClick">Callback that raise when the command bar button is clicked.</param>
        /// <param name="onCreated">Callback that raise when the command bar button is created.</param>
        /// <param name="style">Configure the command bar button text and icon.</param>
        /// <param name="picture">Set bar bitmap, use Extensions.ConvertToComPicture extension.</param>
        /// <param name="mask">Set bar bitmap mask, use Extensions.ConvertToComPicture extension.</param>
        /// <param name="beginGroup">Add command bar group seperator on the left of the item.</param>
        public void AddCommandBarButton(string parentNameTag, string tag, string caption, string tooltip,
            CommandBarClick onClick, CommandBarCreated onCreated = null, MsoButtonStyle style = MsoButtonStyle.msoButtonIconAndCaption,
            IPictureDisp picture = null, IPictureDisp mask = null, bool beginGroup = false)
        {
            SolvaTraContext.Context.ValidateMainThread();

            ArgChecker.AssertArgNotNullOrEmpty(parentNameTag, "parentName");
            ArgChecker.AssertArgNotNullOrEmpty(caption, "caption");
            ArgChecker.AssertArgNotNullOrEmpty(tooltip, "tooltip");
            ArgChecker.AssertArgNotNull(onClick, "onClick");

            if (_isFinalized)
            {
                throw new InvalidOperationException("Commands bar manager has been initialized, no more add is allowed");
            }

            // The parent may be a command bar name or a popup tag. Explorer definitions are
            // searched before inspector ones, and the first match wins, because popup tags are not
            // checked for uniqueness. The returned list is the definition's own list, so adding to
            // it changes the definition in place.
            var parent = GetControlsByName(parentNameTag, _explorerCommandBars);
            if (parent == null)
            {
                parent = GetControlsByName(parentNameTag, _inspectorCommandBars);
                if (parent == null)
                {
                    throw new InvalidOperationException("No command bar or command bar popup found by name: " + parentNameTag);
                }
            }

            // A null tag becomes a new GUID in "N" format (32 hex digits, no hyphens), so the
            // control still gets a distinct key. The generated tag is not returned, so
            // GetCommandBarControl can only find such a button if the caller learns the tag some
            // other way.
            var button = new CommandBarControlItem(MsoControlType.msoControlButton, tag ?? Guid.NewGuid().ToString("N"), caption, tooltip, onCreated, onClick, style, picture, mask, beginGroup, true);
            parent.Add(button);
        }

        /// <summary>
        /// Add command bar popup to during commands bars creation.
        /// </summary>
        /// <param name="parentName">The command bar name to insert into.</param>
        /// <param name="tag">The command bar popup tag.</param>
        /// <param name="caption">The command bar caption.</param>
        /// <param name="tooltip">The command bar tooltip.</param>
        /// <param name="onCreated">Callback that raise when the command bar popup is created.</param>
        /// <param name="beginGroup">Add command bar group seperator on the left of the item.</param>
        public void AddCommandBarPopup(string parentName, string tag, string caption, string tooltip,
            CommandBarCreated onCreated = null, bool beginGroup = false)
        {
            SolvaTraContext.Context.ValidateMainThread();

            ArgChecker.AssertArgNotNullOrEmpty(parentName, "parentName");
            ArgChecker.AssertArgNotNullOrEmpty(tag, "tag");
            ArgChecker.AssertArgNotNullOrEmpty(caption, "caption");
            ArgChecker.AssertArgNotNullOrEmpty(tooltip, "tooltip");

            if (_isFinalized)
            {
                throw new InvalidOperationException("Commands bar manager has been initialized, no more add is allowed");
            }

            // Popups are only looked up among command bar names, never among other popups, so
            // nesting stops at one level: bar, then popup, then buttons.
            var parent = _explorerCommandBars.FirstOrDefault(item => item.Name.Equals(parentName, StringComparison.InvariantCultureIgnoreCase)) as CommandBarItem;
            if (parent == null)
            {
                parent = _inspectorCommandBars.FirstOrDefault(item => item.Name.Equals(parentName, StringComparison.InvariantCultureIgnoreCase)) as CommandBarItem;
                if (parent == null)
                {
                    throw new InvalidOperationException("No command bar found by name: " + parentName);
                }
            }

            // Once added, the popup's tag becomes a valid parentNameTag for AddCommandBarButton
            // through GetControlsByName.
            parent.CommandBarControls.Add(new CommandBarControlItem(MsoControlType.msoControlPopup, tag, caption, tooltip, onCreated, beginGroup, true));
        }

        /// <summary>
        /// Get a command bar in runtime by the command bar name and the window handle that the command bar installed to.
        /// </summary>
        /// <param name="name">The command bar name.</param>
        /// <param name="windowHandle">The window handle of the explorer or inspector.</param>
        /// <returns>The command bar if exists; otherwise null.</returns>
        public ICommandBar GetCommandBar(string name, IntPtr windowHandle)
        {
            SolvaTraContext.Context.ValidateMainThread();

            ArgChecker.AssertArgNotNullOrEmpty(name, "name");

            // The result is null both for a handle that was never handled and for an inspector
            // window recorded with a null list, so either case ends in the null return.
            var commandBars = _runtimeCommandBars.GetValue(windowHandle);
            if (commandBars != null)
            {
                foreach (var runtimeItem in commandBars)
                {
                    if (runtimeItem.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return runtimeItem.CommandBar;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get a command bar control in runtime by the command bar control tag and the window handle that the command bar control installed to.
        /// </summary>
        /// <param name="tag">The command bar control tag.</param>
        /// <param name="windowHandle">The window handle of the explorer or inspector.</param>
        /// <returns>The command bar control if exists; otherwise null.</returns>
        public ICommandBarControl GetCommandBarControl(string tag, IntPtr windowHandle)
        {
            SolvaTraContext.Context.ValidateMainThread();

            ArgChecker.AssertArgNotNullOrEmpty(tag, "tag");

            ICommandBarControl commandBarControl = null;

            // Both checks are needed: a handle can be present with a null list, which is how
            // skipped inspector windows are stored.
            if (_runtimeCommandBars.ContainsKey(windowHandle) && _runtimeCommandBars[windowHandle] != null)
            {
                foreach (var runtimeItem in _runtimeCommandBars[windowHandle])
                {
                    // Bars are searched in creation order and the first bar holding the tag wins,
                    // since tags are not forced unique across bars.
                    commandBarControl = runtimeItem.CommandBarControls.GetValue(tag);
                    if (commandBarControl != null)
                    {
                        break;
                    }
                }
            }

            return commandBarControl;
        }

        /// <summary>
        /// Create all the command bars buttons that were set.
        /// </summary>
        public void FinalizeCommandBarsCreation()
        {
            SolvaTraContext.Context.ValidateMainThread();

            if (_isFinalized)
            {
                throw new InvalidOperationException("Command bar manager has already been finalized");
            }

            // If either creation step throws, _isFinalized stays false and the operation is not
            // marked successful.
            using (NDC.Push("FinalizeCommandBars"))
            {
                using (var t = new ODC("FinalizeCommandBars"))
                {
                    // Explorers are handled before inspectors. Each step does nothing, and
                    // subscribes to no events, when its definition list is empty.
                    CreateExplorerCommandBars();
                    CreateInspectorCommandBars();

                    _isFinalized = true;

                    t.Successful = true;
                }
            }
        }

        /// <summary>
        /// Removes every window handler whether or not it was added, then releases each tracked
        /// control and bar and deletes the bars from Outlook. Unlike the window-close path, this
        /// deletes the bars instead of only releasing the references. The dictionary itself is not
        /// cleared.
        /// </summary>
        public void Dispose()
        {
            _log.Info("Dispose...");

            _outlookEvents.ExplorerActivate -= OnExplorerEvent;
            _outlookEvents.NewExplorer -= OnExplorerEvent;
            _outlookEvents.ExplorerClose -= ReleaseExplorer;
            _outlookEvents.NewInspector -= OnNewInspector;
            _outlookEvents.InspectorClose -= ReleaseInspector;

            foreach (var commandBars in _runtimeCommandBars.Values)
            {
                // Null lists belong to inspector windows that were skipped, so there is nothing to
                // release for them.
                if (commandBars == null)
                {
                    continue;
                }

                foreach (var commandBar in commandBars)
                {
                    foreach (var commandBarControl in commandBar.CommandBarControls.Values)
                    {
                        ComReleaser.Release(commandBarControl);
                    }

                    // Deletion is wrapped so that one failing bar is only logged. The bar's
                    // reference is still released and the loop moves on to the remaining bars.
                    try
                    {
                        commandBar.CommandBar.Delete();
                    }
                    catch (Exception e)
                    {
                        _log.Warn("Exception in deleting of command bar", e);
                    }

                    ComReleaser.Release(commandBar.CommandBar);
                }
            }
        }

        /// <summary>
        /// For each definition in order, the bar's own name is matched first and then the tags of
        /// its popups; buttons are never matched. For example, if bar "Main" holds popup "More",
        /// the name "More" returns that popup's button list. A null result means no bar or popup
        /// matched.
        /// </summary>
        private static List<CommandBarControlItem> GetControlsByName(string name, IEnumerable<CommandBarItem> commandBarItems)
        {
            foreach (var item in commandBarItems)
            {
                if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return item.CommandBarControls;
                }

                foreach (var control in item.CommandBarControls)
                {
                    if (control.Type == MsoControlType.msoControlPopup &&
                        control.Tag.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return control.CommandBarButtons;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds bars on the explorers open right now, then subscribes so that later explorers
        /// receive them and closed ones are released. Each explorer wrapper is disposed right after
        /// its window is handled; the collection wrapper is disposed after the loop.
        /// </summary>
        private void CreateExplorerCommandBars()
        {
            if (_explorerCommandBars.Count > 0)
            {
                using (var explorers = ComReleaser.Create(_application.Explorers))
                {
                    _log.InfoFormat("Create command bars for open explorers... [Count: {0}]", explorers.ComObject.Count);

                    // The Outlook collection is indexed from 1, so the loop runs from 1 to Count
                    // inclusive.
                    for (var i = 1; i <= explorers.ComObject.Count; i++)
                    {
                        using (var explorer = ComReleaser.Create(explorers.ComObject[i]))
                        {
                            HandleExplorer(explorer.ComObject.GetWindowHandleId(), explorer.ComObject);
                        }
                    }
                }

                // When SolvaTraContext.Is2003() is true, bars are added on ExplorerActivate
                // instead of NewExplorer. Activation can fire many times for one window, so
                // OnExplorerEvent skips handles already recorded.
                if (SolvaTraContext.Is2003())
                {
                    _outlookEvents.ExplorerActivate += OnExplorerEvent;
                }
                else
                {
                    _outlookEvents.NewExplorer += OnExplorerEvent;
                }

                _outlookEvents.ExplorerClose += ReleaseExplorer;
            }
        }

        private void CreateInspectorCommandBars()
        {
            if (_inspectorCommandBars.Count > 0)
            {
                using (var inspectors = ComReleaser.Create(_application.Inspectors))
                {
                    _log.InfoFormat("Create command bars for open inspectors... [Count: {0}]", inspectors.ComObject.Count);

                    for (var i = 1; i <= inspectors.ComObject.Count; i++)
                    {
                        using (var inspector = ComReleaser.Create(inspectors.ComObject[i]))
                        {
                            HandleInspector(inspector.ComObject.GetWindowHandleId(), inspector.ComObject);
                        }
                    }
                }

                _outlookEvents.NewInspector += OnNewInspector;
                _outlookEvents.InspectorClose += ReleaseInspector;
            }
        }

        /// <summary>
        /// The ContainsKey guard makes handling happen at most once per handle until
        /// ReleaseExplorer removes the entry.
        /// </summary>
        private void OnExplorerEvent(IntPtr hwnd, IExplorer explorer)
        {
            if (!_runtimeCommandBars.ContainsKey(hwnd))
            {
                HandleExplorer(hwnd, explorer);
            }
        }

        private void HandleExplorer(IntPtr hwnd, IExplorer explorer)
        {
            using (NDC.Push("HandleExp"))
            {
                using (var t = new ODC("CBHandleExplorer"))
                {
                    t.AddOperationData(new[] { "0x" + hwnd.ToString("x") });
                    try
                    {
                        _log.InfoFormat("Add explorer command bars... [0x{0}]", hwnd.ToString("x"));

                        using (var commandBars = ComReleaser.Create(explorer.CommandBars))
                        {
                            // The empty list is registered before any bar is built so that
                            // AddCommandBar can append to it. Dictionary.Add throws if the handle
                            // is already present, and the outer catch logs that.
                            _runtimeCommandBars.Add(hwnd, new List<RuntimeCommandBar>());

                            // Each definition gets its own try block, so one failing bar does not
                            // stop the rest. The handle stays recorded even if every bar fails, so
                            // events will not retry that window.
                            foreach (var explorerCommandBar in _explorerCommandBars)
                            {
                                try
                                {
                                    _log.DebugFormat("Add command bar... [{0}]", explorerCommandBar.Name);

                                    AddCommandBar(explorerCommandBar, commandBars.ComObject, hwnd, explorer);
                                }
                                catch (Exception e)
                                {
                                    _log.ErrorFormatEx("Failed to add command bar controls [{0}]", e, explorerCommandBar.Name);
                                }
                            }
                        }

                        t.Successful = true;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Exception in handle command bars explorer", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Used for both explorer and inspector close. It releases the COM references of the
        /// window's controls and bars without calling Delete. It then removes the handle's entry
        /// even when the list was null, so a later window reusing that handle is handled again. The
        /// explorer argument is not used.
        /// </summary>
        private void ReleaseExplorer(IntPtr hwnd, IExplorer explorer)
        {
            using (NDC.Push("CBReleaseExp"))
            {
                using (var t = new ODC("CBReleaseExplorer", "0x" + hwnd.ToString("x")))
                {
                    try
                    {
                        var commandBars = _runtimeCommandBars.GetValue(hwnd);
                        if (commandBars != null)
                        {
                            _log.InfoFormat("Release explorer command bars... [Handle: 0x{0}]", hwnd.ToString("x"));

                            foreach (var commandBar in commandBars)
                            {
                                foreach (var commandBarControl in commandBar.CommandBarControls.Values)
                                {
                                    ComReleaser.Release(commandBarControl);
                                }

                                ComReleaser.Release(commandBar.CommandBar);
                            }
                        }

                        _runtimeCommandBars.Remove(hwnd);

                        t.Successful = true;
                    }
                    catch (Exception e)
                    {
                        _log.Error("Exception in command bars explorer release", e);
                    }
                }
            }
        }

        /// <summary>
        /// Entries are keyed only by window handle, so the explorer release path serves inspectors
        /// too, and the inspector object is not needed.
        /// </summary>
        private void ReleaseInspector(IntPtr hwnd, IInspector inspector)
        {
            ReleaseExplorer(hwnd, null);
        }

        private void OnNewInspector(IntPtr hwnd, IInspector inspector)
        {
            if (!_runtimeCommandBars.ContainsKey(hwnd))
            {
                HandleInspector(hwnd, inspector);
            }
        }

        /// <summary>
        /// Only inspectors showing a mail item in a non-Word editor get bars. Any other inspector,
        /// such as one for a contact, is recorded with a null list. Every branch records the
        /// handle, so OnNewInspector will not process the same window twice.
        /// </summary>
        private void HandleInspector(IntPtr hwnd, IInspector inspector)
        {
            using (NDC.Push("HandleInsp"))
            {
                using (var t = new ODC("CBHandleInspector"))
                {
                    t.AddOperationData(new[] { "0x" + hwnd.ToString("x") });
                    try
                    {
                        using (var item = ComReleaser.Create(inspector.CurrentItem))
                        {
                            var mailItem = item.ComObject as IMailItem;
                            if (mailItem != null)
                            {
                                if (inspector.EditorType != OlEditorType.olEditorWord)
                                {
                                    _log.InfoFormat("Add inspector command bars... [0x{0}]", hwnd.ToString("x"));

                                    // The list is registered before the bars are built, the same
                                    // as for explorers, so AddCommandBar can append to it.
                                    _runtimeCommandBars.Add(hwnd, new List<RuntimeCommandBar>());
                                    using (var commandBars = ComReleaser.Create(inspector.CommandBars))
                                    {
                                        foreach (var inspectorCommandBar in _inspectorCommandBars)
                                        {
                                            try
                                            {
                                                _log.DebugFormat("Add command bar... [{0}]", inspectorCommandBar.Name);

                                                // The callback target bundles the inspector, the
                                                // mail item and the item's Sent flag, read once at
                                                // creation time, so OnCreated callbacks can adapt
                                                // controls, for example depending on whether the
                                                // message was sent.
                                                AddCommandBar(inspectorCommandBar, commandBars.ComObject, hwnd, Tuple.Create(inspector, mailItem, mailItem.Sent));
                                            }
                                            catch (Exception e)
                                            {
                                                _log.ErrorFormatEx("Failed to add command bar controls", e, inspectorCommandBar.Name);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    _runtimeCommandBars.Add(hwnd, null);

                                    _log.Debug("Inspector word editor, ignore command bars...");
                                }
                            }
                            else
                            {
                                _runtimeCommandBars.Add(hwnd, null);

                                _log.Debug("Inspector for not mail item, ignore command bars...");
                            }
                        }

                        t.Successful = true;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Exception in handle command bars explorer", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one bar from its definition, records it in the window's list before adding any
        /// controls so a partly built bar is still tracked and released, then builds each control
        /// in its own try block. The bar is made visible only after all controls are attempted. The
        /// Add arguments request a top-docked, non-menu, temporary bar.
        /// </summary>
        private void AddCommandBar(CommandBarItem item, ICommandBars commandBars, IntPtr windowHandle, object target)
        {
            var commandBar = commandBars.Add(item.Name, MsoBarPosition.msoBarTop, false, true);
            var runtimeItem = new RuntimeCommandBar(item.Name, commandBar);
            _runtimeCommandBars[windowHandle].Add(runtimeItem);

            _log.DebugFormat("Add command bar controls... [Count: {0}]", item.CommandBarControls.Count);

            using (var controls = ComReleaser.Create(commandBar.Controls))
            {
                foreach (var controlItem in item.CommandBarControls)
                {
                    try
                    {
                        ICommandBarControl commandBarControl = null;

                        if (controlItem.Type == MsoControlType.msoControlButton)
                        {
                            commandBarControl = CreateButton(controls.ComObject, controlItem, windowHandle);
                        }
                        else if (controlItem.Type == MsoControlType.msoControlPopup)
                        {
                            commandBarControl = CreatePopup(controls.ComObject, controlItem, windowHandle, runtimeItem, target);
                        }

                        // OnCreated runs after the control is built but before it is recorded. For
                        // a popup, its child buttons' callbacks have already run inside
                        // CreatePopup.
                        InvokeOnCommandBarCreated(controlItem, commandBarControl, windowHandle, target);

                        // Dictionary.Add throws for a tag already recorded on this bar; the catch
                        // below logs it together with the control's type and caption.
                        runtimeItem.CommandBarControls.Add(controlItem.Tag, commandBarControl);
                    }
                    catch (Exception e)
                    {
                        _log.ErrorFormatEx("Failed to create command bar control [{0}] [{1}]", e, controlItem.Type, controlItem.Caption);
                    }
                }
            }

            commandBar.Visible = true;
        }

        /// <summary>
        /// The Click handler captures controlItem and windowHandle, so each button's callback knows
        /// its own definition and window. A picture that fails to apply is only logged and the
        /// button is still returned. The mask is set only when a picture is given.
        /// </summary>
        private static ICommandBarControl CreateButton(ICommandBarControls controls, CommandBarControlItem controlItem, IntPtr windowHandle)
        {
            var commandBarButton = (ICommandBarButton)CreateControl(controls, controlItem, windowHandle);
            commandBarButton.Style = controlItem.Style;

            // The ref flag for the default action is left untouched; only the callback is invoked.
            commandBarButton.Click += (ICommandBarButton ctrl, ref bool @default) => HandleClick(ctrl, controlItem, windowHandle);

            if (controlItem.Picture != null)
            {
                try
                {
                    commandBarButton.Picture = controlItem.Picture;
                    commandBarButton.Mask = controlItem.Mask;
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to set command bar picture", e);
                }
            }

            return commandBarButton;
        }

        /// <summary>
        /// Child buttons are created inside the popup's own control collection and recorded in the
        /// bar's flat dictionary under their bare tags. A failing child is logged and skipped, and
        /// the popup is returned regardless.
        /// </summary>
        private static ICommandBarControl CreatePopup(ICommandBarControls controls, CommandBarControlItem controlItem, IntPtr windowHandle,
            RuntimeCommandBar runtimeItem, object target)
        {
            var commandBarPopup = (ICommandBarPopup)CreateControl(controls, controlItem, windowHandle);
            using (var popupControls = ComReleaser.Create(commandBarPopup.Controls))
            {
                foreach (var popupButton in controlItem.CommandBarButtons)
                {
                    try
                    {
                        var button = CreateButton(popupControls.ComObject, popupButton, windowHandle);

                        InvokeOnCommandBarCreated(popupButton, button, windowHandle, target);

                        runtimeItem.CommandBarControls.Add(popupButton.Tag, button);
                    }
                    catch (Exception e)
                    {
                        _log.ErrorFormatEx("Failed to create button in popup [{0}] [{1}]", e, controlItem.Caption, popupButton.Caption);
                    }
                }
            }

            return commandBarPopup;
        }

        /// <summary>
        /// Shared by buttons and popups. It sets the common properties; callers cast the result to
        /// the specific control interface.
        /// </summary>
        private static ICommandBarControl CreateControl(ICommandBarControls controls, CommandBarControlItem controlItem, IntPtr windowHandle)
        {
            var button = controls.Add(controlItem.Type, 1, Type.Missing, Type.Missing, true);
            // The window handle is appended as a decimal number so that the same definition gets a
            // different tag in each window. For example, tag "send" with handle 0x1A2B becomes
            // "send6699". The runtime dictionary still uses the bare tag.
            button.Tag = controlItem.Tag + windowHandle;
            button.Caption = controlItem.Caption;
            button.TooltipText = controlItem.Tooltip;

            button.BeginGroup = controlItem.BeginGroup;

            return button;
        }

        /// <summary>
        /// Exceptions from the callback are logged and swallowed, so a failing callback does not
        /// stop the control from being recorded.
        /// </summary>
        private static void InvokeOnCommandBarCreated(CommandBarControlItem controlItem, ICommandBarControl createdControl, IntPtr windowHandle, object target)
        {
            if (controlItem.OnCreated != null)
            {
                try
                {
                    controlItem.OnCreated(new CommandBarCreatedArgs(createdControl, windowHandle, target));
                }
                catch (Exception ex)
                {
                    _log.ErrorFormatEx("Exception in on command bar created [{0}] [{1}]", ex, controlItem.Type, controlItem.Caption);
                }
            }
        }

        /// <summary>
        /// The button reference passed by the Click event is released when the using block ends,
        /// right after the callback returns, so callbacks should not keep it. Callback exceptions
        /// are logged and not passed back to Outlook.
        /// </summary>
        private static void HandleClick(ICommandBarButton button, CommandBarControlItem controlItem, IntPtr windowHandle)
        {
            using (ComReleaser.Create(button))
            {
                try
                {
                    controlItem.OnClick(new CommandBarClickArgs(button, windowHandle));
                }
                catch (Exception e)
                {
                    _log.ErrorFormatEx("Exception in command bar click [{0}]", e, controlItem.Caption);
                }
            }
        }

        /// <summary>
        /// Creates the shared logger, named after the declaring type.
        /// </summary>
        static CommandBarsManager()
        {
            _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
