/*
 * Hosts a panel above a post inspector for writing a discussion, with a Post button, an @mention
 * button, an attachments strip and a type-specific panel chosen from the item's discussion-type
 * user property. Initialize reads the item, decides whether it is already posted and therefore
 * read-only, builds and loads the panel, hooks the keyboard subclass shared by all instances, and
 * sets the initial focus. The Post button, Ctrl+Enter and Alt+S all lead to PostDiscussion, which
 * hands the item and the collected mentions to PostComponent. Each mention inserted into the body
 * is stored under a fresh GUID, and the map is cleared when the service provider changes. Window
 * messages from the subclassed native attachments window move that window into the strip and
 * resize both the region and the editor below it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.Misc;
using Office.Common;
using Office.Common.Interop;
using Office.Common.Interop.Word;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.Post.Panels;
using EltaRel.Properties;

namespace EltaRel.Components.Post
{
    /// <summary>
    /// Region control placed on the inspector; the base class supplies Inspector, WindowHandle and
    /// UpdateCustomRegionRectangle, and this class calls Initialize work only after the inspector
    /// exists.
    /// </summary>
    public class DiscussionInspectorRegion : InspectorCustomRegionControlBase
    {
        #region Fields

        /// <summary>
        /// One logger for the type, also handed to the base class through the Log property.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every open region shares one subclass; each instance registers its own window
        /// handle and OnKeyboardShortcutPressed filters events by foreground window.
        /// </summary>
        private static readonly KeyboardSubClass _keyboardSubClass = new KeyboardSubClass();
        /// <summary>
        /// Judged by the field names, the three flags select Ctrl, Shift and Alt in that order,
        /// followed by the key.
        /// </summary>
        private static readonly KeyboardShortcut _ctrlEnterShortcut = new KeyboardShortcut(true, false, false, Keys.Return, null);
        private static readonly KeyboardShortcut _ctrlNShortcut = new KeyboardShortcut(true, false, false, Keys.N, null);
        /// <summary>
        /// Plain S with no modifiers; OnKeyboardShortcutPressed swallows it unless a TextBox or a
        /// window with no managed control has focus.
        /// </summary>
        private static readonly KeyboardShortcut _sShortcut = new KeyboardShortcut(false, false, false, Keys.S, null);
        private static readonly KeyboardShortcut _altSShortcut = new KeyboardShortcut(false, false, true, Keys.S, null);
        private static readonly KeyboardShortcut _tabShortcut = new KeyboardShortcut(false, false, false, Keys.Tab, null);
        private static readonly KeyboardShortcut _shiftTabShortcut = new KeyboardShortcut(false, true, false, Keys.Tab, null);
        private static readonly KeyboardShortcut _escapeShortcut = new KeyboardShortcut(false, false, false, Keys.Escape, null);
        /// <summary>
        /// Filled in the static constructor with one shortcut per installed input language, since
        /// the key combination that types '@' differs between keyboard layouts.
        /// </summary>
        private static readonly List<KeyboardShortcut> _atMentionShortcuts = new List<KeyboardShortcut>();
        /// <summary>
        /// Every inserted mention gets a new GUID, so the same person mentioned twice yields two
        /// entries; the map goes to PostComponent on post and is cleared on provider change.
        /// </summary>
        private readonly Dictionary<Guid, AtMention> _guid2Mentions = new Dictionary<Guid, AtMention>();
        /// <summary>
        /// Tab order used by the Tab and Shift+Tab handling: the Post button first, then the
        /// panel's focus controls, with the editor as the wrap-around point at both ends.
        /// </summary>
        private readonly List<Control> _tabStopControls = new List<Control>();

        private DiscussionType _discussionType;
        private DiscussionInspectorPanelBase _currentPanel;
        private AtMentionsPopup _atMentionSearchControl;
        private IPostItem _postItem;
        /// <summary>
        /// True makes the panel, the Post button and the @ button disabled.
        /// </summary>
        private bool _isPosted;
        /// <summary>
        /// Native editor window; used for focus, for Tab wrapping, for detecting a typed '@', and
        /// for moving the editor below the region.
        /// </summary>
        private IntPtr _editorHandle;
        /// <summary>
        /// Looked up once and cached; stays zero while the lookup fails, so the next show attempt
        /// retries it.
        /// </summary>
        private IntPtr _attachmentsHandle;
        private IntPtr _attachmentsInnerControlHandle;
        private CustomSubclass _attachmentsSubclass;
        private CustomSubclass _attachmentsInnerControlSubclass;
        /// <summary>
        /// Remembers whether the popup came from a typed '@', so the insertion code replaces that
        /// character instead of adding a second one.
        /// </summary>
        private bool _removeAtMentionChar;
        /// <summary>
        /// Last seen panel height, compared in OnCurrentPanelSizeChanged to react only to real
        /// height changes.
        /// </summary>
        private int _panelHeight;
        /// <summary>
        /// While true, ShowAttachmentsPanel skips its hide branch, so a region resize caused by the
        /// panel cannot tear down the attachments strip.
        /// </summary>
        private bool _ignoreAttachmentPanelDispose;
        /// <summary>
        /// Taken from the item's Saved flag and passed on to the attachments window lookup.
        /// </summary>
        private bool _isDraft;

        private IContainer components;
        private Button _btnPost;
        private Button _atMentionButton;
        private Label _attachLabel;
        private Panel _attachPanel;
        private ToolTip _toolTip;

        #endregion Fields

        protected override ILog Log
        {
            get { return _log; }
        }

        #region Ctor + Init + Dispose

        /// <summary>
        /// Registers each shortcut once for the whole type. If anything throws, the error is logged
        /// and the shortcuts registered before the failure stay in place. For each installed input
        /// language the '@' combination is computed and registered, so two layouts that share a
        /// combination add it twice.
        /// </summary>
        static DiscussionInspectorRegion()
        {
            try
            {
                _keyboardSubClass.AddKeyboardShortcut(_ctrlEnterShortcut);
                _keyboardSubClass.AddKeyboardShortcut(_ctrlNShortcut);
                _keyboardSubClass.AddKeyboardShortcut(_sShortcut);
                _keyboardSubClass.AddKeyboardShortcut(_altSShortcut);
                _keyboardSubClass.AddKeyboardShortcut(_tabShortcut);
                _keyboardSubClass.AddKeyboardShortcut(_shiftTabShortcut);
                _keyboardSubClass.AddKeyboardShortcut(_escapeShortcut);
                foreach (InputLanguage inputLanguage in InputLanguage.InstalledInputLanguages)
                {
                    KeyboardShortcut atMentionShortcut = Win32Helper.GetKeyboardShortcutForChar('@', inputLanguage);
                    _atMentionShortcuts.Add(atMentionShortcut);
                    _keyboardSubClass.AddKeyboardShortcut(atMentionShortcut);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in discussion keyboard subclass init", ex);
            }
        }

        /// <summary>
        /// Builds the designer controls and replaces the Post and Attach texts with localized
        /// strings; everything that needs the inspector or the item waits for Initialize.
        /// </summary>
        public DiscussionInspectorRegion() : base("DiscussionInspector")
        {
            SuspendLayout();

            InitializeComponent();
            FillUiTextFromResources();

            ResumeLayout();
        }

        public override void Initialize()
        {
            SuspendLayout();

            // The current item must be a post item; any other item type makes this cast throw.
            _postItem = (IPostItem)Inspector.CurrentItem;
            _isDraft = _postItem.Saved;

            // An item created within the last five seconds counts as new: one created 3 seconds
            // ago skips the posted check, so _isPosted stays false and no unprotect is tried.
            if (_postItem.CreationTime > DateTime.Now.Subtract(TimeSpan.FromSeconds(5)))
            {
                // A new item in the 2003 editor that is not marked as a copy has its HTML body
                // emptied, with retries until the editor is ready.
                if (SolvaTraContext.Is2003() && UserPropertiesHelper.GetUserPropertyValue(_postItem, PostPropertyNames.IsCopyItem).IsNullOrEmpty())
                {
                    ClearBodyIn2003(Stopwatch.StartNew(), 1);
                }
            }
            else
            {
                string billingInformation = _postItem.BillingInformation;
                // Any billing marker other than "MinevioPost" marks the item as already posted,
                // making the region read-only. Empty billing information also counts as posted.
                _isPosted = billingInformation.IsNullOrEmpty() || billingInformation != "MinevioPost";
                // An older, unposted item is made editable. Only the 2003 path returns true, after
                // it has opened a copy and closed this inspector, so initialization stops there.
                if (!_isPosted && UnprotectInspector())
                {
                    return;
                }
            }

            // A missing or empty property leaves the type as Private.
            string discussionTypeString = UserPropertiesHelper.GetUserPropertyValue(_postItem, PostPropertyNames.DiscussionType);
            _discussionType = DiscussionType.Private;
            if (!discussionTypeString.IsNullOrEmpty())
            {
                // Enum.Parse throws for a name that is not in DiscussionType, and that exception
                // leaves Initialize.
                object discussionType = Enum.Parse(typeof (DiscussionType), discussionTypeString);
                if (discussionType is DiscussionType)
                {
                    _discussionType = (DiscussionType) discussionType;
                }
            }

            _log.Debug("Initialize...");

            BackColor = ThemeHelper.GetBackgroundColor();

            // New attachments trigger ShowAttachmentsPanel, so the strip appears when the first
            // file is added.
            _postItem.AttachmentAdd += OnAttachmentAdd;

            _editorHandle = OutlookWin32Helper.GetInspectorEditorHandle(WindowHandle);

            InitCurrentPanelByType(_discussionType);

            // Places the panel after the Post button (tab index 1) and the @ button (tab index 2).
            _currentPanel.TabIndex = 3;

            // The ODC scope is marked successful only when LoadDataFromPostItem returns without
            // throwing.
            using (ODC odc = new ODC("LoadDataFromPostItem", 50))
            {
                _currentPanel.LoadDataFromPostItem(_postItem, _isPosted);
                odc.Successful = true;
            }

            InitializeUi();

            // The shared subclass raises Pressed for every registered window, which is why the
            // handler checks the foreground window first.
            _keyboardSubClass.Pressed += OnKeyboardShortcutPressed;
            _keyboardSubClass.RegisterWindowHandle(WindowHandle);
            // When the reported office version is 11, the inspector's own post buttons are hidden
            // so only this region's Post button is used.
            if (OutlookContext.Context.OfficeVersion == 11)
            {
                PostUtils.Hide2003PostButtons(Inspector);
            }

            // Called for its side effect: it enables or disables the @ button and sets the
            // matching tooltip.
            IsAtMentionsValid();

            // Shows the strip at once if the item already carries attachments.
            ShowAttachmentsPanel(false);

            _tabStopControls.Add(_btnPost);
            _tabStopControls.AddRange(_currentPanel.GetFocusControls());

            // Focus is deferred by 100 ms through InvokeFormAsync so it applies after the
            // inspector has finished showing; without a panel focus control the editor gets focus
            // instead.
            Control firstFocusControl = _currentPanel.GetFirstFocusControl();
            if (firstFocusControl != null)
            {
                SolvaTraContext.Context.InvokeFormAsync(() =>
                                                            {
                                                                firstFocusControl.Focus();
                                                                ForceAttachmentsTextBoxResize();
                                                            }, 100);
            }
            else
            {
                SolvaTraContext.Context.InvokeFormAsync(() =>
                                                            {
                                                                SetFocusOnEditor();
                                                                ForceAttachmentsTextBoxResize();
                                                            }, 100);
            }

            // The strip is checked again and resized after the region rectangle is updated,
            // because the earlier call ran before the final layout.
            UpdateCustomRegionRectangle();
            ShowAttachmentsPanel(false);
            ForceAttachmentsTextBoxResize();
            // The height is recorded right after subscribing, so the first real change is compared
            // against the settled layout.
            _currentPanel.SizeChanged += OnCurrentPanelSizeChanged;
            _panelHeight = _currentPanel.Height;

            ResumeLayout();
        }

        /// <summary>
        /// Private, converted and announcement discussions are private, a public one is public. The flag is true
        /// only for announcement. An unknown type throws.
        /// </summary>
        private void InitCurrentPanelByType(DiscussionType discussionType)
        {
            switch (discussionType)
            {
                case DiscussionType.ConvertEmail:
                case DiscussionType.Private:
                    _currentPanel = new PostDiscussionControl(_postItem, false, DiscussionVisibilityTypes.Private);
                    break;
                case DiscussionType.Public:
                    _currentPanel = new PostDiscussionControl(_postItem, false, DiscussionVisibilityTypes.Public);
                    break;
                case DiscussionType.Announcement:
                    _currentPanel = new PostDiscussionControl(_postItem, true, DiscussionVisibilityTypes.Private);
                    break;
                // A reply from the preview uses a different panel that takes no visibility or
                // announcement arguments.
                case DiscussionType.ReplyFromPreview:
                    _currentPanel = new ItemReplyPanel();
                    break;
                default:
                    throw new ArgumentException("Missing discussion type");
            }
        }

        /// <summary>
        /// Places the panel to the right of the Post button and sizes the region around it. With
        /// default margins of 3 the panel's Left is 4 + 62 + 3 + 3 = 72.
        /// </summary>
        private void InitializeUi()
        {
            _currentPanel.ServiceProviderChanged += OnProviderChanged;
            _currentPanel.ServiceProviderChanging += OnProviderChanging;
            _currentPanel.Resize += OnCurrentPanelResize;
            _currentPanel.Top = _btnPost.Top;
            _currentPanel.Left = _btnPost.Left + _btnPost.Width + _btnPost.Margin.Right + _currentPanel.Margin.Left;
            // Stretches the panel to the region's right edge less one margin; the right anchor
            // then keeps it stretched as the region widens.
            _currentPanel.Width = Width - _currentPanel.Left - _currentPanel.Margin.Left;
            _currentPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_currentPanel);

            _attachPanel.Top = _currentPanel.Bottom + 5;
            // The @ button ends at 86 + 21 = 107, so the region is at least 112 pixels high even
            // when the panel is short.
            Height = Math.Max(_currentPanel.Bottom + 5, _atMentionButton.Bottom + 5);

            // A posted item leaves every input disabled.
            _currentPanel.SetEnableDisable(!_isPosted);
            _btnPost.Enabled = !_isPosted;
            _atMentionButton.Enabled = !_isPosted;
        }

        /// <summary>
        /// Unsubscribes from the shared keyboard subclass first, so no further shortcut events
        /// reach a region that is being torn down, then disposes the panel, the popup and both
        /// subclasses and releases the COM reference to the item.
        /// </summary>
        protected override void ControlDispose()
        {
            _keyboardSubClass.Pressed -= OnKeyboardShortcutPressed;
            _keyboardSubClass.UnRegisterWindowHandle(WindowHandle);
            _keyboardSubClass.UnRegisterWindowHandle(Handle);

            _currentPanel.SafeDispose(true);
            _currentPanel = null;

            _atMentionSearchControl.SafeDispose(true);
            _atMentionSearchControl = null;

            _attachmentsSubclass.SafeDispose(true);
            _attachmentsInnerControlSubclass.SafeDispose(true);

            if (_postItem != null)
            {
                ComReleaser.Release(_postItem);
                _postItem = null;
            }
        }

        #endregion Ctor + Init + Dispose

        #region Keyboard sub-class

        /// <summary>
        /// Each branch that handles a key sets Cancel to stop it from reaching the window; keys
        /// that are not handled pass through unchanged.
        /// </summary>
        private void OnKeyboardShortcutPressed(object sender, KeyboardShorcutPressedEventArgs e)
        {
            // The subclass is shared by all regions, so events for other inspectors are ignored.
            if (e.ForgroundWindow != WindowHandle && e.ForgroundWindow != Handle)
            {
                return;
            }

            if (e.Shortcut == _ctrlNShortcut)
            {
                // Ctrl+N opens a new public discussion only from a public one; announcement,
                // converted and reply regions open a private one.
                SolvaTraContext.Context.Invoke(this, new OpenDiscussionEventArgs(_discussionType == DiscussionType.Public ? DiscussionType.Public : DiscussionType.Private, string.Empty, null));
                e.Cancel = true;
                return;
            }

            if (e.Shortcut == _sShortcut)
            {
                // For example, pressing S while the Post button has focus is swallowed, while
                // typing S in a TextBox goes through.
                Control focusedControl = Control.FromChildHandle(User32.GetFocus());
                if (focusedControl == null || focusedControl is TextBox)
                {
                    return;
                }

                e.Cancel = true;
                return;
            }

            if (e.Shortcut == _ctrlEnterShortcut)
            {
                // The keystroke is swallowed only when posting succeeds; a failed post lets
                // Ctrl+Enter reach the window.
                e.Cancel = !PostDiscussion();
                return;
            }

            if (e.Shortcut == _altSShortcut)
            {
                // Alt+S posts asynchronously and is always swallowed.
                this.InvokeActionAsync(() => PostDiscussion());
                e.Cancel = true;
                return;
            }

            // Tab inside the editor is left to the editor itself. Otherwise focus moves to the
            // next control in the list, and from the last one back to the editor. For a list of
            // Post, A and B, focus in A moves to B, and focus in B moves to the editor. If no
            // listed control has focus, the key is still swallowed and focus stays where it is.
            if (e.Shortcut == _tabShortcut)
            {
                IntPtr handleWithFocus = User32.GetFocus();
                if (_editorHandle == handleWithFocus)
                {
                    return;
                }

                for (int index = 0; index < _tabStopControls.Count; index++)
                {
                    if (_tabStopControls[index].ContainsFocus)
                    {
                        if (index == _tabStopControls.Count - 1)
                        {
                            SetFocusOnEditor();
                            break;
                        }

                        _tabStopControls[index + 1].Focus();
                        break;
                    }
                }
                e.Cancel = true;
                return;
            }

            // Shift+Tab runs the Tab cycle backwards: from the editor to the last listed control,
            // and from the first listed control to the editor.
            if (e.Shortcut == _shiftTabShortcut)
            {
                IntPtr handleWithFocus = User32.GetFocus();
                if (_editorHandle == handleWithFocus)
                {
                    _tabStopControls[_tabStopControls.Count - 1].Focus();
                    e.Cancel = true;
                    return;
                }

                for (int index = 0; index < _tabStopControls.Count; index++)
                {
                    if (_tabStopControls[index].ContainsFocus)
                    {
                        if (index == 0)
                        {
                            SetFocusOnEditor();
                            break;
                        }

                        _tabStopControls[index - 1].Focus();
                        break;
                    }
                }
                e.Cancel = true;
                return;
            }

            if (e.Shortcut == _escapeShortcut)
            {
                // Escape closes the inspector and asks whether to save.
                Inspector.Close(OlInspectorClose.olPromptForSave);
                e.Cancel = true;
                return;
            }

            // A typed '@' is intercepted only while the editor has focus. It is swallowed only if
            // the popup opens, because the check before opening inserts the '@' itself; otherwise
            // the character is typed normally.
            foreach (KeyboardShortcut atMentionShortcut in _atMentionShortcuts)
            {
                if (e.Shortcut == atMentionShortcut)
                {
                    if (User32.GetFocus() != _editorHandle)
                    {
                        break;
                    }

                    if (ShowAtMentionControl(true))
                    {
                        e.Cancel = true;
                        return;
                    }
                    break;
                }
            }
        }

        #endregion Keyboard sub-class

        #region Attachments

        /// <summary>
        /// The panel update is queued through InvokeFormAsync and the attachment's COM reference is
        /// released at once, since only the attachments count is read later.
        /// </summary>
        private void OnAttachmentAdd(IAttachment attachment)
        {
            SolvaTraContext.Context.InvokeFormAsync(() => ShowAttachmentsPanel());
            ComReleaser.Release(attachment);
        }

        /// <summary>
        /// Has three outcomes. With attachments and no subclass yet, it finds and subclasses the
        /// native attachments window and shows the strip. With attachments and the strip visible,
        /// it only resizes. With no attachments or forceHide, and the strip visible, it hides the
        /// strip and disposes both subclasses so the next show creates them again.
        /// </summary>
        private void ShowAttachmentsPanel(bool forceHide = false)
        {
            IAttachments attachments = _postItem.Attachments;
            using (ComReleaser<IAttachments> attachmentsReleaser = ComReleaser.Create(attachments))
            {
                if (!forceHide && attachmentsReleaser.HasComObject && attachmentsReleaser.ComObject.Count > 0)
                {
                    if (_attachmentsSubclass == null)
                    {
                        _log.Debug("Insert outlook attachments textbox into attachments panel...");

                        // The handle is looked up once and cached; the draft flag takes part in
                        // the lookup.
                        if (_attachmentsHandle == IntPtr.Zero)
                        {
                            _attachmentsHandle = OutlookWin32Helper.GetInspectorAttachmentsTextboxHandle(WindowHandle, _isDraft);
                        }

                        if (_attachmentsHandle != IntPtr.Zero)
                        {
                            // Subclassing lets OnAttachmentsCallWndProc rewrite the native
                            // window's position and follow its show and hide messages.
                            _attachmentsSubclass = new CustomSubclass("DiscussionAttachments", _attachmentsHandle);
                            _attachmentsSubclass.OnCallWndProc += OnAttachmentsCallWndProc;
                            // Keeps the native window above the region so the strip shows it.
                            User32.BringWindowToTop(_attachmentsHandle);

                            _log.Debug("Show attachments panel...");

                            // For example, a panel ending at 100 puts the strip at 105; a height
                            // of 31 ends it at 136, so Height = max(148, 112) = 148.
                            Height = Math.Max(_attachPanel.Bottom + 12, _atMentionButton.Bottom + 5);
                            UpdateCustomRegionRectangle();
                            ForceAttachmentsTextBoxResize();

                            //subclass outlook attachment area to change default remove attachment behavior
                            _attachmentsInnerControlHandle = Win32Helper.FindChildWindow(_attachmentsHandle, null, "NetUIHWND", 0, true, 0);
                            if (_attachmentsInnerControlHandle != IntPtr.Zero)
                            {
                                _attachmentsInnerControlSubclass = new CustomSubclass("DiscussionAttachmentsInnerControl", _attachmentsInnerControlHandle);
                                _attachmentsInnerControlSubclass.OnCallWndProc += AttachmentsInnerControlSubclassOnOnCallWndProc;
                            }

                            _attachPanel.Visible = true;
                            return;
                        }
                        // The strip stays hidden, and because the handle is still zero the next
                        // call repeats the lookup.
                        _log.ErrorFormat("Could not find attachments textbox handle in inspector 0x{0}", WindowHandle.ToString("x"));
                    }
                    else
                    {
                        // Already subclassed: only the sizes are updated, and only if the strip is
                        // visible.
                        if (_attachPanel.Visible)
                        {
                            ResizeByAttachmentSize();
                            return;
                        }
                    }
                }
                else if (_attachPanel.Visible && !_ignoreAttachmentPanelDispose)
                {
                    // Hides the strip, disposes both subclasses and shrinks the region back to the
                    // panel; this is skipped while _ignoreAttachmentPanelDispose is set.
                    if (_attachmentsSubclass != null)
                    {
                        _attachmentsSubclass.Dispose();
                        _attachmentsSubclass = null;
                    }

                    if (_attachmentsInnerControlSubclass != null)
                    {
                        _attachmentsInnerControlSubclass.Dispose();
                        _attachmentsInnerControlSubclass = null;
                    }

                    _attachPanel.Visible = false;
                    Height = Math.Max(_currentPanel.Bottom + 5, _atMentionButton.Bottom + 5);
                    UpdateCustomRegionRectangle();
                    ForceAttachmentsTextBoxResize();
                }
            }
        }

        //  outlook attachment area subclass sub-class
        private IntPtr AttachmentsInnerControlSubclassOnOnCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, IntPtr oldWindowProc, ref bool handled)
        {
            // On a right-button release in 2016 or later, shows a one-entry popup. Picking the
            // entry (index 0) sends a focus message and then a Delete key-up to the original
            // window procedure, so the native control acts on its selected attachment.
            if (uMsg == (int)WindowMessage.WM_RBUTTONUP && SolvaTraContext.Is2016OrAbove())
            {
                _log.Debug("Show Remove attachement Popup ...");

                var popUp = new PopupListDropDown<string>(delegate(int i, string s)
                                                              {
                                                                  SolvaTraContext.Context.InvokeFormAsync(() =>
                                                                                                              {
                                                                                                                  if (i == 0)
                                                                                                                  {
                                                                                                                      User32.CallWindowProc(oldWindowProc, _attachmentsInnerControlSubclass.Handle, (int) WindowMessage.WM_SETFOCUS, new IntPtr(0), new IntPtr(0));

                                                                                                                      User32.CallWindowProc(oldWindowProc, _attachmentsInnerControlSubclass.Handle, (int) WindowMessage.WM_KEYUP, new IntPtr((int) Keys.Delete), new IntPtr(0xC1530001));
                                                                                                                  }
                                                                                                              });
                                                              });
                popUp.SetOptions(new List<string> { GStrings.G_Remove });

                // For mouse messages lParam holds the x coordinate in the low word and y in the
                // high word; a click at (100, 40) puts the popup at (70, 45).
                var high = new Win32Helper.HighLowWord{Number = (uint)(int)lParam};

                int left = high.Low - 30;
                int top = high.High + 5;

                popUp.ShowPopup(new WindowWrapper(_attachmentsSubclass.Handle), left, top);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Shows the native attachments window and moves it to its own current rectangle; the move
        /// raises position messages, which OnAttachmentsCallWndProc rewrites into the strip's
        /// layout. Does nothing when no subclass exists.
        /// </summary>
        private void ForceAttachmentsTextBoxResize()
        {
            if (_attachmentsSubclass != null)
            {
                User32.ShowWindow(_attachmentsSubclass.Handle, ShowWindowCommand.SW_SHOW);

                Rect currentRect = Win32Helper.GetWindowRect(_attachmentsSubclass.Handle);
                User32.MoveWindow(_attachmentsSubclass.Handle, currentRect.Left, currentRect.Top, currentRect.Right - currentRect.Left, currentRect.Bottom - currentRect.Top, true);
            }
        }

        /// <summary>
        /// Keeps the native attachments window inside the strip and keeps the strip's visibility in
        /// step with that window.
        /// </summary>
        private IntPtr OnAttachmentsCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, IntPtr oldWindowProc, ref bool handled)
        {
            switch (uMsg)
            {
                case (int)WindowMessage.WM_WINDOWPOSCHANGING:
                    WindowPos windowPosChanging = Win32Helper.ReadWindowPosFromPtr(lParam);
                    // Only position changes that carry a nonzero width are rewritten.
                    if (windowPosChanging.cx != 0)
                    {
                        // With the strip at Left 50 and the label ending at 56, x = 50 + 56 + 5 =
                        // 111; in a 703 wide region the width becomes 703 - 111 - 8 = 584.
                        windowPosChanging.x = _attachPanel.Left + _attachLabel.Right + 5;
                        windowPosChanging.y = _attachPanel.Top + 8;
                        windowPosChanging.cx = Width - windowPosChanging.x - 8;

                        Win32Helper.WriteWindowsPosToPtr(windowPosChanging, lParam);

                        // The strip grows with the native window's height, and the region and the
                        // editor are resized to match.
                        _attachPanel.Height = windowPosChanging.cy + 5;
                        ResizeByAttachmentSize();
                    }
                    break;

                case (int)WindowMessage.WM_WINDOWPOSCHANGED:
                    WindowPos windowPosChanged = Win32Helper.ReadWindowPosFromPtr(lParam);
                    // When the native window is hidden, the strip is forced hidden as well.
                    if (_attachPanel.Visible && (windowPosChanged.flags & (uint)SetWindowPosFlags.SWP_HIDEWINDOW) == (uint)SetWindowPosFlags.SWP_HIDEWINDOW)
                    {
                        ShowAttachmentsPanel(true);
                    }
                    break;

                case (int)WindowMessage.WM_SHOWWINDOW:
                    // When it becomes visible again, the normal show logic runs.
                    if (User32.IsWindowVisible(hwnd))
                    {
                        ShowAttachmentsPanel();
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the region height from the strip, then moves the editor host below the region
        /// inside the inspector's client area with a 1 pixel inset. With an 800x600 client area and
        /// Height 148, the host goes to (1, 149) with a size of 798 x 450.
        /// </summary>
        private void ResizeByAttachmentSize()
        {
            Height = Math.Max(_attachPanel.Bottom + 12, _atMentionButton.Bottom + 5);

            IntPtr handleParent = User32.GetParent(User32.GetParent(_attachmentsHandle));
            Rect inspectorRectangle = Win32Helper.GetClientRect(handleParent);
            User32.MoveWindow(User32.GetParent(User32.GetParent(_editorHandle)), 1, Height + 1, inspectorRectangle.Right - inspectorRectangle.Left - 2, inspectorRectangle.Bottom - inspectorRectangle.Top - 2 - Height, true);

            Invalidate();
        }

        #endregion Attachments

        #region Button events and actions

        /// <summary>
        /// The strip is kept 5 pixels below the panel, and the region height follows whichever of
        /// the strip or the panel is showing at the bottom.
        /// </summary>
        private void OnCurrentPanelResize(object sender, EventArgs eventArgs)
        {
            _attachPanel.Top = _currentPanel.Bottom + 5;
            if (_attachPanel.Visible)
            {
                Height = Math.Max(_attachPanel.Bottom + 12, _atMentionButton.Bottom + 5);

                ForceAttachmentsTextBoxResize();
            }
            else
            {
                Height = Math.Max(_currentPanel.Bottom + 5, _atMentionButton.Bottom + 5);
            }
            _attachPanel.Top = _currentPanel.Bottom + 5;
        }

        /// <summary>
        /// The result is not needed here; PostDiscussion reports its own failures.
        /// </summary>
        private void OnPostClick(object sender, EventArgs e)
        {
            PostDiscussion();
        }

        /// <summary>
        /// Returns true only when the panel accepts its values into the item and PostComponent
        /// reports success. Invalid credentials are only logged, missing fields show an information
        /// box, and any other error shows an error box; each of these returns false.
        /// </summary>
        private bool PostDiscussion()
        {
            try
            {
                if (_postItem != null && _currentPanel.UpdatePostItemBeforeSend(_postItem))
                {
                    return PostComponent.PostDiscussion(_postItem, _guid2Mentions);
                }
            }
            catch (CredentialsNotValidException ex)
            {
                _log.Info("Ignoring CredentialsNotValidException on post discussion.", ex);
            }
            catch (PostDiscussionException ex)
            {
                _log.Info("Can't post discussion because there are missing fields.", ex);
                CommonUI.MessageBox.ShowInformationOk(ex.Message);
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
                CommonUI.MessageBox.ShowErrorOk(OStrings.Post_CantPostMessage + Environment.NewLine + ex.Message);
            }

            return false;
        }

        #endregion Button events and actions

        #region @mention

        private void OnAtMentionButtonClick(object sender, EventArgs e)
        {
            ShowAtMentionControl(false);
        }

        /// <summary>
        /// Returns false without opening anything when mentions are unavailable or, for a typed
        /// '@', when the character before the caret is a letter or digit, as in "name@". Any
        /// earlier popup is disposed and a new one is built for the current service provider,
        /// placed at the caret.
        /// </summary>
        private bool ShowAtMentionControl(bool removeAtMentionChar)
        {
            if (!IsAtMentionsValid())
            {
                return false;
            }

            if (removeAtMentionChar && !IsCharBeforeCarretAllowsAtMention())
            {
                return false;
            }

            if (_atMentionSearchControl != null && !_atMentionSearchControl.IsDisposed)
            {
                _atMentionSearchControl.Dispose();
            }
            _atMentionSearchControl = new AtMentionsPopup(WindowHandle, _currentPanel.ServiceProvider, OnAtMentionSelected);

            // The caret position comes from the HTML editor in 2003 and from the Word editor
            // helper otherwise.
            Point caretLocationOnScreen = SolvaTraContext.Is2003() ? GetCaretLocationHtmlEditor() : PostWordEditorUtils.GetInspectorCaretLocationWordEditor(Inspector, Left, Height);
            _atMentionSearchControl.ShowPopup(this, caretLocationOnScreen.X, caretLocationOnScreen.Y);

            _atMentionSearchControl.Focus();
            _removeAtMentionChar = removeAtMentionChar;
            return true;
        }

        /// <summary>
        /// GetCaretPos gives coordinates relative to the caret's window; the point is shifted 20
        /// pixels right and below the region. A caret at (10, 5) with Left 0 and Height 112 gives
        /// (30, 119).
        /// </summary>
        private Point GetCaretLocationHtmlEditor()
        {
            Point mousePosition;
            User32.GetCaretPos(out mousePosition);
            return new Point(mousePosition.X + Left + 20, mousePosition.Y + Height + 2);
        }

        /// <summary>
        /// In 2003 the HTML editor's focus method is called twice through reflection. Otherwise the
        /// editor is focused only while this inspector or region is in the foreground, with a
        /// mouse-activate message sent before SetFocus. Any error is logged as a warning.
        /// </summary>
        private void SetFocusOnEditor()
        {
            _log.Debug("Set focus on editor...");

            try
            {
                if (SolvaTraContext.Is2003())
                {
                    using (ComReleaser<object> htmlEditorReleaser = ComReleaser.Create<object>(Inspector.HTMLEditor))
                    {
                        ReflectionUtilities.InvokeMethod(htmlEditorReleaser.ComObject, "focus", new object[0]);
                        ReflectionUtilities.InvokeMethod(htmlEditorReleaser.ComObject, "focus", new object[0]);
                    }
                }
                else
                {
                    IntPtr foregroundWindow = User32.GetForegroundWindow();
                    if (WindowHandle == foregroundWindow || Handle == foregroundWindow)
                    {
                        if (_editorHandle != IntPtr.Zero)
                        {
                            User32.SendMessage(_editorHandle, (int)WindowMessage.WM_MOUSEACTIVATE, IntPtr.Zero, IntPtr.Zero);
                            User32.SetFocus(_editorHandle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Set forcus on inspector editor failed", ex);
            }
        }

        /// <summary>
        /// Closes the popup, builds the link and tag, inserts the mention into whichever editor is
        /// active, and records it under its GUID. The mention is recorded only if the insertion did
        /// not throw.
        /// </summary>
        private void OnAtMentionSelected(AtMention atMention)
        {
            try
            {
                _atMentionSearchControl.Close();
                Tuple<AtMention, string, string, Guid> data = GetAtMentionData(atMention);

                if (SolvaTraContext.Is2003())
                {
                    InsertAtMentionInHtmlEditor(data);
                }
                else
                {
                    PostWordEditorUtils.InsertAtMentionInWordEditor(Inspector, data, _removeAtMentionChar);
                }
                _guid2Mentions[data.Item4] = data.Item1;
            }
            catch (Exception ex)
            {
                _log.Error("Error adding at-mention", ex);
            }
        }

        /// <summary>
        /// Checks in order: no provider, no server version, then no server support. The first
        /// failure disables the @ button and puts its message in the tooltip. On success the button
        /// is enabled only for an item that is not posted.
        /// </summary>
        private bool IsAtMentionsValid()
        {
            string invalidErrorMessage = null;
            IMinevioServiceProvider serviceProvider = _currentPanel.ServiceProvider;
            if (serviceProvider == null)
            {
                invalidErrorMessage = "Please select an account to use Mentions.";
            }
            else if (serviceProvider.ServiceVersion == null)
            {
                invalidErrorMessage = "No connectivity to Minevio Server. Mentions aren't available offline";
            }
            else if (!serviceProvider.ContentService.IsMentionsSuppported())
            {
                // The minimum version shown in the message is read from the content service
                // constant.
                invalidErrorMessage = string.Format("Mentions is supported in Minevio version {0} and above.", SolvaTra.Providers.Minevio.Services.ContentService._atMentionServiceSupportedVersion);
            }

            if (invalidErrorMessage.IsNullOrEmpty())
            {
                _atMentionButton.Enabled = !_isPosted;
                _toolTip.SetToolTip(_atMentionButton, GStrings.G_Post_AtMention_ToolTip);
                return true;
            }
            else
            {
                _atMentionButton.Enabled = false;
                _toolTip.SetToolTip(_atMentionButton, invalidErrorMessage);
                _log.WarnFormat("at-mention is not valid [{0}]", invalidErrorMessage);
                return false;
            }
        }

        /// <summary>
        /// In 2003 the range is extended one character to the left and that character is checked;
        /// empty text counts as a space and allows the mention. When allowed, '@' is pasted at the
        /// caret here, because the typed key will be swallowed. The Word path is delegated to
        /// PostWordEditorUtils.
        /// </summary>
        private bool IsCharBeforeCarretAllowsAtMention()
        {
            if (SolvaTraContext.Is2003())
            {
                using (ComReleaser<object> htmlEditorReleaser = ComReleaser.Create<object>(Inspector.HTMLEditor))
                {
                    using (ComReleaser<object> selectionReleaser = ComReleaser.Create<object>(ReflectionUtilities.FailSafeGetPropertyValue(htmlEditorReleaser.ComObject, "selection", null)))
                    {
                        using (ComReleaser<object> range = ComReleaser.Create<object>(ReflectionUtilities.InvokeMethod(selectionReleaser.ComObject, "createRange", new object[0])))
                        {
                            ReflectionUtilities.InvokeMethod(range.ComObject, "moveStart", new object[] { "character", -1 });
                            string selectionText = ReflectionUtilities.GetPropertyValue<string>(range.ComObject, "text", null);
                            char charBeforeCarret = selectionText.IsNullOrEmpty() ? ' ' : selectionText[0];
                            if (!Char.IsLetterOrDigit(charBeforeCarret))
                            {
                                using (ComReleaser<object> atMentionReleaser = ComReleaser.Create<object>(ReflectionUtilities.InvokeMethod(selectionReleaser.ComObject, "createRange", new object[0])))
                                {
                                    ReflectionUtilities.InvokeMethod(atMentionReleaser.ComObject, "pasteHTML", new object[] { "@" });
                                }
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            else
            {
                return PostWordEditorUtils.IsCharBeforeCarretAllowsAtMention(Inspector);
            }
        }

        /// <summary>
        /// Same rule for a Word editor, through the first window of the document. When allowed, '@'
        /// is inserted after the selection and the selection is collapsed to its end, so the caret
        /// sits after the '@'.
        /// </summary>
        public static bool IsCharBeforeCarretAllowsAtMention(IInspector inspector)
        {
            using (ComReleaser<IDocument> documentReleaser = ComReleaser.Create((IDocument)inspector.WordEditor))
            {
                using (ComReleaser<Windows> harwindowsReleaserndle = ComReleaser.Create(documentReleaser.ComObject.Windows))
                {
                    using (ComReleaser<Window> windowReleaser = ComReleaser.Create(harwindowsReleaserndle.ComObject.Item(1)))
                    {
                        using (ComReleaser<Office.Common.Interop.Word.ISelection> selectionReleaser = ComReleaser.Create(windowReleaser.ComObject.Selection))
                        {
                            using (ComReleaser<IRange> rangeReleaser = ComReleaser.Create(selectionReleaser.ComObject.Range))
                            {
                                rangeReleaser.ComObject.MoveStart(WdUnits.wdCharacter, -1);
                                string selectionText = rangeReleaser.ComObject.Text;
                                char charBeforeCarret = selectionText.IsNullOrEmpty() ? ' ' : selectionText[0];
                                if (!Char.IsLetterOrDigit(charBeforeCarret))
                                {
                                    selectionReleaser.ComObject.InsertAfter("@");
                                    int documentEnd = selectionReleaser.ComObject.End;
                                    selectionReleaser.ComObject.SetRange(documentEnd, documentEnd);

                                    return true;
                                }
                                return false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a typed '@' the range is extended one character back, so the paste replaces that
        /// '@'. The pasted anchor cannot be edited, links to the mention and carries the tag as its
        /// title, and is followed by a space.
        /// </summary>
        private void InsertAtMentionInHtmlEditor(Tuple<AtMention, string, string, Guid> data)
        {
            using (ComReleaser<object> htmlEditorReleaser = ComReleaser.Create<object>(Inspector.HTMLEditor))
            {
                using (ComReleaser<object> selectionReleaser = ComReleaser.Create<object>(ReflectionUtilities.FailSafeGetPropertyValue(htmlEditorReleaser.ComObject, "selection", null)))
                {
                    using (ComReleaser<object> range = ComReleaser.Create<object>(ReflectionUtilities.InvokeMethod(selectionReleaser.ComObject, "createRange", new object[0])))
                    {
                        if (_removeAtMentionChar)
                        {
                            ReflectionUtilities.InvokeMethod(range.ComObject, "moveStart", new object[] { "character", -1 });
                        }
                        string htmlMarkup = string.Format("<a contenteditable=\"false\" href=\"{0}\" title=\"{1}\">{2}</a> ", data.Item2, data.Item3, data.Item1.Name);
                        ReflectionUtilities.InvokeMethod(range.ComObject, "pasteHTML", new object[] { htmlMarkup });
                    }
                }
            }
        }

        /// <summary>
        /// Each call creates a new GUID; the tag is "AtMention:" followed by that GUID. The tuple
        /// holds the mention, the server link, the tag and the GUID, in that order.
        /// </summary>
        private Tuple<AtMention, string, string, Guid> GetAtMentionData(AtMention atMention)
        {
            Guid atMentionId = Guid.NewGuid();
            string link = atMention.GetLink(_currentPanel.ServiceProvider.ServerUri);
            string tag = string.Format("{0}:{1}", "AtMention", atMentionId);
            return Tuple.Create(atMention, link, tag, atMentionId);
        }

        #endregion @mention

        #region Tooltip

        /// <summary>
        /// Disabled buttons get no mouse events, so the region shows the @ button's tooltip itself
        /// while the pointer is over that button. ShowAlways doubles as a flag so the tooltip is
        /// shown once and not again on every move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Control childAtPoint = GetChildAtPoint(e.Location);
            if (childAtPoint != null && childAtPoint == _atMentionButton && !_atMentionButton.Enabled)
            {
                if (!_toolTip.ShowAlways)
                {
                    _toolTip.ShowAlways = true;
                    _toolTip.Show(_toolTip.GetToolTip(_atMentionButton), childAtPoint, childAtPoint.Width, childAtPoint.Height);
                }
            }
            else
            {
                _toolTip.ShowAlways = false;
                _toolTip.Hide(_atMentionButton);
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Leaving the region resets the flag and hides the tooltip.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            _toolTip.ShowAlways = false;
            _toolTip.Hide(_atMentionButton);
        }

        #endregion Tooltip

        #region Cleanup mentions on provider change

        /// <summary>
        /// Mentions link to the previous server, so they are removed from the body and the map is
        /// cleared; availability is then checked again for the new provider.
        /// </summary>
        private void OnProviderChanged(object sender, EventArgs e)
        {
            if (_guid2Mentions.Count > 0)
            {
                PostWordEditorUtils.RemoveAtMentions(Inspector);
                _guid2Mentions.Clear();
            }

            IsAtMentionsValid();
        }

        /// <summary>
        /// The change is cancelled with a warning only when mentions are recorded, the popup has
        /// been opened at least once, and the body still contains mentions.
        /// </summary>
        private void OnProviderChanging(object sender, ServiceProviderChangingEventArgs e)
        {
            if (_guid2Mentions.Count > 0 && _atMentionSearchControl != null && PostWordEditorUtils.HasAtMentions(Inspector))
            {
                e.WarningMessageBuilder.AppendLine(OStrings.Post_MentionsLostWarning);
                e.Cancel = true; //don't change account and don't close popup otherwise mentions will be removed from body.
            }
        }

        #endregion Cleanup mentions on provider change

        /// <summary>
        /// Returns true only when the 2003 path has opened an editable copy and closed this
        /// inspector. An exception is logged, and the final warning is reached only when no path
        /// returned.
        /// </summary>
        private bool UnprotectInspector()
        {
            using (ODC odc = new ODC("UnprotectInspector", 15))
            {
                try
                {
                    _log.Debug("Unprotect inspector...");

                    if (SolvaTraContext.Is2010OrAbove())
                    {
                        using (ComReleaser<ICommandBars> commandBarsReleaser = ComReleaser.Create(Inspector.CommandBars))
                        {
                            // Runs the built-in EditMessage command to switch the open item to
                            // editing.
                            commandBarsReleaser.ComObject.ExecuteMso("EditMessage");

                            odc.Successful = true;
                            return false; //return false so event handler will be called when inspector will be opened again
                        }
                    }
                    else if (SolvaTraContext.Is2003())
                    {
                        using (ComReleaser<object> itemReleaser = ComReleaser.Create(Inspector.CurrentItem))
                        {
                            if (itemReleaser.HasComObject)
                            {
                                IPostItem copy = itemReleaser.ComObject as IPostItem;
                                if (copy != null && PostComponent.OpenCopyOfItem(copy))
                                {
                                    //copy will open as a read-only so close the current inspector - which is a post copy - and delete it
                                    Inspector.Close(OlInspectorClose.olDiscard);
                                    copy.Delete();

                                    odc.Successful = true;
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For other versions, the command-bar control with id 5604 is found and
                        // executed if it exists.
                        using (ComReleaser<ICommandBars> commandBarsReleaser = ComReleaser.Create(Inspector.CommandBars))
                        using (ComReleaser<ICommandBarControl> commandReleaser = ComReleaser.Create(commandBarsReleaser.ComObject.FindControl(Type.Missing, 5604, Type.Missing, Type.Missing)))
                        {
                            if (commandReleaser.HasComObject)
                            {
                                commandReleaser.ComObject.Execute();

                                odc.Successful = true;
                                return false; //return false so event handler will be called when inspector will be opened again
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn("Exception in unprotect inspector", ex);
                }
            }
            _log.Warn("Failed to find button to unprotect inspector");
            return false;
        }

        /// <summary>
        /// Retries every 80 ms while the HTML editor is not ready, for at most 20 attempts. Only
        /// the final attempt logs: if the first three fail, attempt 4 succeeds and logs count 4 as
        /// successful, and a 20th failure logs as unsuccessful.
        /// </summary>
        private void ClearBodyIn2003(Stopwatch sw, int count)
        {
            try
            {
                using (ComReleaser<object> htmlEditorReleaser = ComReleaser.Create<object>(Inspector.HTMLEditor))
                using (ComReleaser<object> documentElementReleaser = ComReleaser.Create<object>(ReflectionUtilities.GetPropertyValue(htmlEditorReleaser.ComObject, "body", new object[0])))
                {
                    ReflectionUtilities.SetProperty(documentElementReleaser.ComObject, "innerHTML", string.Empty);
                }
            }
            catch (Exception)
            {
                if (count < 20)
                {
                    SolvaTraContext.Context.InvokeFormAsync(() => ClearBodyIn2003(sw, count + 1), 80);
                    return;
                }

            }
            ODC.LogAtomicOperationData("ClearBodyIn2003", count.ToString(), count < 20, sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Localized texts replace the designer defaults.
        /// </summary>
        private void FillUiTextFromResources()
        {
            _btnPost.Text = OStrings.O_Post_NewDiscussionPanel_Post_Button;
            _attachLabel.Text = OStrings.O_Post_NewDiscussionPanel_Attach_Label;
        }

        /// <summary>
        /// Reacts only to a real height change. The flag stops ShowAttachmentsPanel from hiding the
        /// strip during the region update and is cleared afterwards.
        /// </summary>
        private void OnCurrentPanelSizeChanged(object sender, EventArgs eventArgs)
        {
            if (_panelHeight != _currentPanel.Height)
            {
                _ignoreAttachmentPanelDispose = true;
                UpdateCustomRegionRectangle();
                ForceAttachmentsTextBoxResize();
                _panelHeight = _currentPanel.Height;
                _ignoreAttachmentPanelDispose = false;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer components, such as the tooltip, before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The @ button starts disabled and the attachments strip hidden, and
        /// Initialize adjusts both.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _btnPost = new Button();
            _atMentionButton = new Button();
            _attachLabel = new Label();
            _attachPanel = new Panel();
            _toolTip = new ToolTip(components);
            _attachPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _btnPost
            // 
            _btnPost.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _btnPost.Image = CachedResources.Discussions;
            _btnPost.Location = new Point(4, 6);
            _btnPost.Name = "_btnPost";
            _btnPost.Size = new Size(62, 77);
            _btnPost.TabIndex = 1;
            _btnPost.Text = "&Post";
            _btnPost.TextImageRelation = TextImageRelation.ImageAboveText;
            _btnPost.UseVisualStyleBackColor = true;
            _btnPost.Click += OnPostClick;
            // 
            // _atMentionButton
            // 
            _atMentionButton.BackgroundImage = CommonUI.Properties.CachedResources.AtMention;
            _atMentionButton.BackgroundImageLayout = ImageLayout.Zoom;
            _atMentionButton.Enabled = false;
            _atMentionButton.Location = new Point(4, 86);
            _atMentionButton.Name = "_atMentionButton";
            _atMentionButton.Size = new Size(21, 21);
            _atMentionButton.TabIndex = 2;
            _atMentionButton.UseVisualStyleBackColor = true;
            _atMentionButton.Click += OnAtMentionButtonClick;
            // 
            // _attachLabel
            // 
            _attachLabel.AutoSize = true;
            _attachLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _attachLabel.Location = new Point(13, 12);
            _attachLabel.Name = "_attachLabel";
            _attachLabel.Size = new Size(43, 13);
            _attachLabel.TabIndex = 10;
            _attachLabel.Text = "Attach:";
            // 
            // _attachPanel
            // 
            _attachPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _attachPanel.Controls.Add(_attachLabel);
            _attachPanel.Location = new Point(50, 90);
            _attachPanel.Name = "_attachPanel";
            _attachPanel.Size = new Size(653, 31);
            _attachPanel.TabIndex = 8;
            _attachPanel.Visible = false;
            // 
            // DiscussionInspectorRegion
            // 
            BackColor = Color.FromArgb(240, 240, 240);
            Controls.Add(_btnPost);
            Controls.Add(_atMentionButton);
            Controls.Add(_attachPanel);
            MinimumSize = new Size(0, 108);
            Name = "NewDiscussionInspectorForm";
            Size = new Size(703, 113);
            _attachPanel.ResumeLayout(false);
            _attachPanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion Component Designer generated code
    }
}
