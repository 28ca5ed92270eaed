/*
 * Binds a fixed set of global keyboard shortcuts to automation actions inside Outlook. Initialize
 * fills a table from shortcut to action, hands every shortcut to a keyboard hook object,
 * subscribes to its Pressed event and then installs the global hook; Dispose removes the hook.
 * Most actions raise an event-args object asynchronously through the shared context so that other
 * components can react. Four shortcuts instead run local methods through InvokeFormAsync: building
 * a folder-name map, switching the active explorer's folder by a typed name, and closing
 * inspectors or explorers. ChangeFolder finds nothing until InitSpecial has filled the folder map.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SolvatraRedLib;
using SolvaTra.Common;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Automation;
using SolvaTra.Outlook.Common.Events.Search;
using EltaRel.Components.Automation.Events;
using SolvaTra.Outlook.Common.Mapi;

namespace EltaRel.Components.Automation
{
    /// <summary>
    /// Carries no data; the event type alone tells subscribers that the convert-to-discussion
    /// shortcut was pressed.
    /// </summary>
    public class AutomationConvertToDiscussionEventArgs : SolvaTraContextEventArgs
    {
    }
    /// <summary>
    /// Carries no data; raised by the create-direct-message shortcut.
    /// </summary>
    public class AutomationCreateDirectMessageEventArgs : SolvaTraContextEventArgs
    {
    }
    /// <summary>
    /// Carries no data; raised by the create-discussion shortcut.
    /// </summary>
    public class AutomationCreateDiscussionEventArgs : SolvaTraContextEventArgs
    {
    }
    /// <summary>
    /// Carries no data; raised by the create-private-discussion shortcut.
    /// </summary>
    public class AutomationCreatePrivateDiscussionEventArgs : SolvaTraContextEventArgs
    {
    }
    /// <summary>
    /// Carries no data; raised by the create-status-update shortcut.
    /// </summary>
    public class AutomationCreateStatusUpdateEventArgs : SolvaTraContextEventArgs
    {
    }

    /// <summary>
    /// Owns the shortcut table and the global hook; the hook stays installed from the end of
    /// Initialize until Dispose.
    /// </summary>
    public sealed class AutomationComponent : ComponentBase
    {
        /// <summary>
        /// Receives each registered shortcut in Initialize and reports presses through its Pressed
        /// event.
        /// </summary>
        private readonly KeyboardSubClass _keyboardSubClass = new KeyboardSubClass();
        /// <summary>
        /// Filled only in Initialize; Dictionary.Add throws if two registrations compare equal, and
        /// a press is handled only when its shortcut compares equal to a stored key.
        /// </summary>
        private readonly Dictionary<KeyboardShortcut, Action> _shortcutToAction = new Dictionary<KeyboardShortcut, Action>();
        /// <summary>
        /// Maps folder display name to EntryID, compared case-insensitively with the invariant
        /// culture, so "Inbox" and "INBOX" share one entry and a later folder with the same name
        /// overwrites an earlier one.
        /// </summary>
        private readonly Dictionary<string, string> _folderNamesMapping = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The order matters: every shortcut is added to the table and to the hook, and the handler
        /// is attached, before RegisterGlobalHook, so the hook goes live only once the table is
        /// complete.
        /// </summary>
        public override void Initialize()
        {
            // Ctrl + Alt + Shift + 1 : Automation: Create Discussion
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D1, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationCreateDiscussionEventArgs()));
            // Ctrl + Alt + Shift + 2 : Automation: Create private discussion
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D2, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationCreatePrivateDiscussionEventArgs()));
            // Ctrl + Alt + Shift + 3 : Automation: Create status update
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D3, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationCreateStatusUpdateEventArgs()));
            // Ctrl + Alt + Shift + 4 : Automation: Create direct message
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D4, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationCreateDirectMessageEventArgs()));
            // Ctrl + Alt + Shift + 5 : Automation: Convert to discussion
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D5, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationConvertToDiscussionEventArgs()));
            // Ctrl + Alt + Shift + 6 : Automation: Upload attachment
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D6, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationUploadAttachmentEventArgs()));
            // Ctrl + Alt + Shift + 7 : Set textbox focus
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D7, null),
                    () => OutlookContext.Context.InvokeAsync(this, new SetSearchTextBoxFocusArgs(OutlookHelper.GetActiveExplorerHandle())));
            // Ctrl + Alt + Shift + 8 : Search filter : Show all
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D8, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSearchFilterEventArgs(default(SocialDataTypes?))));
            // Ctrl + Alt + Shift + 9 : Search filter : Show posts
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D9, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSearchFilterEventArgs(SocialDataTypes.Posts)));
            // Ctrl + Alt + Shift + 0 : Search filter : Show people
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.D0, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSearchFilterEventArgs(SocialDataTypes.Communities)));

            // Ctrl + Alt + Shift + Q : Search filter : Show my groups
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.Q, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSearchFilterEventArgs(SocialDataTypes.MyGroups)));
            // Ctrl + Alt + Shift + W : Search filter : Show my communities
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.W, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSearchFilterEventArgs(SocialDataTypes.MyCommunities)));
            // Ctrl + Alt + Shift + E : Search filter : Show communities
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.E, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSearchFilterEventArgs(SocialDataTypes.ListOfCommunities)));
            // Ctrl + Alt + Shift + R : Toggle search hierarchy
            _shortcutToAction.Add(
                new KeyboardShortcut(true, false, true, Keys.R, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationToggleSuperSearchEventArgs()));


            // Ctrl + Alt + Win + 1 : Toggle social bar
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D1, null),
                    () => OutlookContext.Context.InvokeAsync(this, new ToggleSocialBarEventArgs(OutlookHelper.GetActiveExplorerHandle())));
            // Ctrl + Alt + Win + 2 : Popup social drop down
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D2, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationOpenSocialDropDownEventArgs { SenderExplorerId = OutlookHelper.GetActiveExplorerHandle() }));
            // Ctrl + Alt + Win + 3 : Select my contact tab
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D3, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSocialProfileTabEventArgs(0) { SenderExplorerId = OutlookHelper.GetActiveExplorerHandle() }));
            // Ctrl + Alt + Win + 4 : Select general info tab
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D4, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSocialProfileTabEventArgs(1) { SenderExplorerId = OutlookHelper.GetActiveExplorerHandle() }));
            // Ctrl + Alt + Win + 5 : Select contacts tab
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D5, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectSocialProfileTabEventArgs(2) { SenderExplorerId = OutlookHelper.GetActiveExplorerHandle() }));
            // Ctrl + Alt + Win + 6 : Select news tab
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D6, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectStreamTabEventArgs(0) { SenderExplorerId = OutlookHelper.GetActiveExplorerHandle() }));
            // Ctrl + Alt + Win + 7 : Select watchlist tab
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D7, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectStreamTabEventArgs(1) { SenderExplorerId = OutlookHelper.GetActiveExplorerHandle() }));
            // Ctrl + Alt + Win + 8 : Select published tab
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D8, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSelectStreamTabEventArgs(2) { SenderExplorerId = OutlookHelper.GetActiveExplorerHandle() }));
            // Ctrl + Alt + Win + 9 : Close JView
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D9, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationCloseJViewEventArgs()));
            // Ctrl + Alt + Win + 0 : Focus quick comment box
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, true, Keys.D0, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationAddCommentEventArgs()));
            // Open help link
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, false, Keys.D1, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationHelpAndOptionsEventArgs("help")));
            // Open about link
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, false, Keys.D2, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationHelpAndOptionsEventArgs("about")));
            // Open report link
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, false, Keys.D3, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationHelpAndOptionsEventArgs("report")));
            // Open settings
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, false, Keys.D4, null),
                    () => OutlookContext.Context.InvokeAsync(this, new AutomationSettingsEventArgs()));
            // Manage connection profiles
            _shortcutToAction.Add(
                new KeyboardShortcut(true, true, false, Keys.D5, null),
                    () => OutlookContext.Context.InvokeAsync(this, new ManageServiceProvidersEventArgs(null)));

            // Init special
            _shortcutToAction.Add(new KeyboardShortcut(true, true, true, Keys.Z, null),
                    () => OutlookContext.Context.InvokeFormAsync(InitSpecial, 5));

            // Change folder
            _shortcutToAction.Add(new KeyboardShortcut(true, true, true, Keys.X, null),
                    () => OutlookContext.Context.InvokeFormAsync(ChangeFolder, 5));

            // Close all inspectors
            _shortcutToAction.Add(new KeyboardShortcut(true, true, true, Keys.C, null),
                    () => OutlookContext.Context.InvokeFormAsync(CloseAllInspectors, 5));

            // Close all explorers
            _shortcutToAction.Add(new KeyboardShortcut(true, true, true, Keys.V, null),
                    () => OutlookContext.Context.InvokeFormAsync(CloseAllExplorers, 5));

            // Each dictionary key is passed to the hook object; the table and the hook's list
            // therefore hold the same set of shortcuts.
            foreach (var s in _shortcutToAction.Keys)
            {
                _keyboardSubClass.AddKeyboardShortcut(s);
            }
            _keyboardSubClass.Pressed += OnKeyboardShortcutPressed;
            // Installed last, after the Pressed handler is attached.
            _keyboardSubClass.RegisterGlobalHook();
        }



        /// <summary>
        /// Fixed identifier returned for this component.
        /// </summary>
        public override string Name
        {
            get { return "AutomationComponent"; }
        }
        /// <summary>
        /// Only the global hook is removed; the Pressed subscription and both dictionaries are left
        /// as they are.
        /// </summary>
        public override void Dispose()
        {
            _keyboardSubClass.UnRegisterGlobalHook();
        }

        /// <summary>
        /// Looks the pressed shortcut up in the table and runs the stored action; a shortcut with
        /// no entry does nothing.
        /// </summary>
        private void OnKeyboardShortcutPressed(object sender, KeyboardShorcutPressedEventArgs e)
        {
            // Reset to false on every press, whether or not a mapping is found.
            e.Cancel = false;
            Action action;
            if (_shortcutToAction.TryGetValue(e.Shortcut, out action))
            {
                action();
            }
        }

        /// <summary>
        /// Builds the folder map only while it is empty, starting at the IPM root of the default
        /// store; later calls do nothing, so folders created or renamed afterwards are not added.
        /// </summary>
        private void InitSpecial()
        {
            if (_folderNamesMapping.Count == 0)
                MapFoldersNames(MapiHelper.DefaultStore.ComObject.IPMRootFolder);
        }
        /// <summary>
        /// Walks the folder tree depth-first, recording a folder before its children; for a root
        /// holding A (with child A1) and B, entries are written in the order root, A, A1, B.
        /// </summary>
        private void MapFoldersNames(RDOFolder folder)
        {
            // Any exception is swallowed: the walk of this folder's remaining subfolders stops,
            // but entries already written stay in the map and the caller's loop continues with its
            // next sibling.
            try
            {
                // Written before the children are visited, so a child with the same name as its
                // parent replaces the parent's entry.
                _folderNamesMapping[folder.Name] = folder.EntryID;
                var folders = folder.Folders;
                var foldersCount = folders.Count;
                // The folder collection is indexed from 1 to Count, so the loop runs
                // 1..foldersCount inclusive.
                for (int i = 1; i <= foldersCount; i++)
                {
                    MapFoldersNames(folders[i]);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Asks for a folder name in a modal form and, if the name is in the map, makes that folder
        /// current in the active explorer; an unknown name, or a map never filled by InitSpecial,
        /// leaves the explorer unchanged.
        /// </summary>
        private void ChangeFolder()
        {
            string folderName;
            using (var form = new AutomationInputForm())
            {
                form.ShowDialog();
                // Read after ShowDialog returns but before the form is disposed at the end of the
                // using block.
                folderName = form.Data;
            }
            if (_folderNamesMapping.ContainsKey(folderName))
            {
                using (var explorer = OutlookHelper.GetActiveExplorer())
                {
                    // The EntryID stored by MapFoldersNames is resolved back to a folder, and the
                    // raw COM object is assigned to the explorer.
                    explorer.ComObject.CurrentFolder =
                        OutlookHelper.GetFolderByEntryId(_folderNamesMapping[folderName]).UnwrapComObject();
                }
            }
        }

        /// <summary>
        /// Closes every open inspector, discarding unsaved changes (olDiscard), and releases each
        /// COM wrapper as soon as it has been used.
        /// </summary>
        private static void CloseAllInspectors()
        {
            using (var inspectors = ComReleaser.Create(OutlookContext.Context.HostApplication.Inspectors))
            {
                // Counts down because closing an inspector removes it from the 1-based collection;
                // with 3 open, indexes 3, 2, 1 are closed, while counting up would shift items and
                // skip some.
                for (var i = inspectors.ComObject.Count; i > 0; i--)
                {
                    using (var inspector = ComReleaser.Create(inspectors.ComObject[i]))
                        inspector.ComObject.Close(SolvaTra.Outlook.Common.Interop.OlInspectorClose.olDiscard);
                }
            }
        }


        /// <summary>
        /// Closes explorers from the highest index down, for the same reason as CloseAllInspectors.
        /// </summary>
        private static void CloseAllExplorers()
        {
            using (var explorers = ComReleaser.Create(OutlookContext.Context.HostApplication.Explorers))
            {
                // Stops at i > 1, so the explorer at index 1 stays open; with 3 explorers, indexes
                // 3 and 2 are closed.
                for (var i = explorers.ComObject.Count; i > 1; i--)
                {
                    using (var explorer = ComReleaser.Create(explorers.ComObject[i]))
                        explorer.ComObject.Close();
                }
            }
        }
    }
}
