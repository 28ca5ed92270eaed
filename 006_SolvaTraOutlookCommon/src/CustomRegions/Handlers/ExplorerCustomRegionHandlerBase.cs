/*
 * Base for the handlers that attach a region control next to a native Outlook explorer pane.
 * CreateRegionControlInstance builds the control: one instance, or a MultiHostRegionControl for
 * multi templates. InjectCustomRegionSimple then finds the target window through a supplied lookup
 * and subclasses it through SubclassHandle. It reparents the control into the target's parent and
 * forces a resize. Folder and view switch notifications recompute _shouldBeShown from the folder
 * and web view state. When a derived class queues a lookup in
 * _refreshSubclassHandleGetSubclassHandle, they also re-acquire the target window. Subclassed
 * messages reach the abstract OnSubclassCallWndProc until the handler is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Office.Common;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal abstract class ExplorerCustomRegionHandlerBase : CustomRegionHandlerBase<ExplorerCustomRegionTemplateItem, IExplorer, ExplorerCustomRegionControlBase>
    {
        /// <summary>
        /// Folders where the region is hidden. CheckShouldBeVisible sets _shouldBeShown to false
        /// whenever the current folder is in this set.
        /// </summary>
        protected readonly HashSet<OutlookFolderIdentity> _ignoredFolders;

        /// <summary>
        /// A pending lookup that re-finds the target window; null means no refresh is pending.
        /// Office_RefreshSubclassHandle calls it and clears it once it returns a nonzero handle.
        /// </summary>
        protected Func<IntPtr, IntPtr> _refreshSubclassHandleGetSubclassHandle;
        /// <summary>
        /// The parent of the target window, captured at injection. The control is reparented into
        /// it, so it becomes a sibling of the target.
        /// </summary>
        protected IntPtr _parentHandle;
        protected bool _shouldBeShown;

        private IntPtr _subclassHandle;

        #region Constructors

        protected ExplorerCustomRegionHandlerBase(CustomRegionsManager manager, ExplorerCustomRegionTemplateItem template, IExplorer explorer, IntPtr explorerHandle)
            : base(manager, template, explorer, explorerHandle)
        {
            _ignoredFolders = new HashSet<OutlookFolderIdentity>
            {
                OutlookFolderIdentity.Calendar,
                OutlookFolderIdentity.Conflicts,
                OutlookFolderIdentity.Contacts,
                OutlookFolderIdentity.SuggestedContacts,
                OutlookFolderIdentity.Journal,
                OutlookFolderIdentity.LocalFailures,
                OutlookFolderIdentity.ManagedEmail,
                OutlookFolderIdentity.Notes,
                OutlookFolderIdentity.ToDo,
                OutlookFolderIdentity.Tasks,
                OutlookFolderIdentity.RssSubscriptions,
                OutlookFolderIdentity.ServerFailures,
                OutlookFolderIdentity.SyncIssues,
                OutlookFolderIdentity.PublicFoldersAllPublicFolders,
                OutlookFolderIdentity.PublicFoldersFavorites
            };

            _shouldBeShown = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter releases the old subclass before registering the new one, so at most one
        /// subclass per handler is active. Assigning the same value does nothing. Assigning
        /// IntPtr.Zero only releases, which Disposing relies on.
        /// </summary>
        public IntPtr SubclassHandle
        {
            get
            {
                return _subclassHandle;
            }
            protected set
            {
                if (_subclassHandle != value)
                {
                    if (_subclassHandle != IntPtr.Zero)
                    {
                        _manager.SubclassManager.ReleaseSubclass(_subclassHandle);
                    }

                    _subclassHandle = value;

                    if (value != IntPtr.Zero)
                    {
                        _manager.SubclassManager.AddSubclass(value, OnSubclassCallWndProc_Internal);
                    }
                }
            }
        }

        public virtual bool RequiresGdiHandling { get { return false; } }
        public bool ShouldBeShown { get { return _shouldBeShown; } }

        #endregion

        #region Methods

        #region Public

        public override void UpdateCustomRegionRectangle()
        {
            WindowsPositionHelper.ForceRegionResize(SubclassHandle);
        }

        #endregion

        #region Protected & Internal

        /// <summary>
        /// Reads this explorer's current folder and web view flag from the context, then applies
        /// the same rule used by the switch notifications.
        /// </summary>
        protected internal void CheckShouldBeVisible()
        {
            var explorerContext = OutlookContext.Context.GetExplorerContext(WindowHandle);
            CheckShouldBeVisible(WindowHandle, explorerContext.CurrentFolderIdentity, explorerContext.WebViewOn);
        }

        /// <summary>
        /// Re-evaluates only while the region is shown. A hidden region stays hidden until
        /// FolderSwitch recomputes the state.
        /// </summary>
        internal virtual void BeforeFolderSwitch(IntPtr explorerId, OutlookFolderIdentity folderIdentity, bool webViewOn)
        {
            if (_shouldBeShown)
            {
                CheckShouldBeVisible(WindowHandle, folderIdentity, webViewOn);
            }
        }

        /// <summary>
        /// Visibility is recomputed first, because Office_RefreshSubclassHandle does nothing while
        /// _shouldBeShown is false.
        /// </summary>
        internal virtual void FolderSwitch(IntPtr explorerId, OutlookFolderIdentity folderIdentity, bool webViewOn)
        {
            CheckShouldBeVisible(WindowHandle, folderIdentity, webViewOn);
            Office_RefreshSubclassHandle();
        }

        internal virtual void ViewSwitch(IntPtr explorerId)
        {
            Office_RefreshSubclassHandle();
        }

        /// <summary>
        /// Only valid for multi templates. The cast expects _control to already be the
        /// MultiHostRegionControl built by CreateRegionControlInstance, and the new instance of T
        /// is added to that existing host.
        /// </summary>
        internal void AddMultiRegionControl<T>()
        {
            var multiTemplate = _template as ExplorerCustomMultiRegionTemplateItem;
            if (multiTemplate == null)
            {
                throw new InvalidOperationException("Invalid multi custom region");
            }

            ((MultiHostRegionControl)_control).AddCustomRegion((ExplorerCustomRegionControlBase)Activator.CreateInstance(typeof(T)));
        }

        #endregion

        /// <summary>
        /// Creates the control only when _control is null, so repeated injection attempts reuse it.
        /// For a multi template, the host is named "MultiRegion" plus the primary type name and
        /// gets one child per entry in ControlTypes.
        /// </summary>
        protected void CreateRegionControlInstance()
        {
            if (_control == null)
            {
                var multiTemplate = _template as ExplorerCustomMultiRegionTemplateItem;
                if (multiTemplate == null)
                {
                    Log.DebugFormat("Create custom region control... [{0}]", _template.ControlType.Name);

                    _control = (ExplorerCustomRegionControlBase)Activator.CreateInstance(_template.ControlType);
                }
                else
                {
                    Log.DebugFormat("Create custom multi region control... [{0}] [Count: {1}]", multiTemplate.ControlType.Name, multiTemplate.ControlTypes.Count + 1);

                    var multiHostControl = new MultiHostRegionControl("MultiRegion" + _template.ControlType.Name);
                    foreach (var controlType in multiTemplate.ControlTypes)
                    {
                        multiHostControl.AddCustomRegion((ExplorerCustomRegionControlBase)Activator.CreateInstance(controlType));
                    }

                    _control = multiHostControl;
                }

                _control.CustomRegionHandler = this;
                // The control starts hidden and is wired to the handler. Its VisibleChanged event
                // reaches OnCustomRegionVisibleChanged in the derived handler.
                _control.Visible = false;
                _control.VisibleChanged += OnCustomRegionVisibleChanged;
            }
        }

        /// <summary>
        /// Returns false when the lookup yields no window or the window has no parent, leaving the
        /// handler uninjected. The subclass is registered before the control is shown, so the
        /// position messages caused by the forced resize reach OnSubclassCallWndProc.
        /// </summary>
        protected bool InjectCustomRegionSimple(Func<IntPtr, IntPtr> getSubclassHandle)
        {
            CreateRegionControlInstance();

            var subclassHandle = getSubclassHandle(_windowHandle);
            if (subclassHandle != IntPtr.Zero)
            {
                _parentHandle = User32.GetParent(subclassHandle);
                if (_parentHandle != IntPtr.Zero)
                {
                    Log.DebugFormat("Inject custom region now... [{0}] [0x{1}] [{2}]", _template.ControlType.Name, subclassHandle.ToString("x"), _template.ControlType.Name);

                    CheckShouldBeVisible();

                    SubclassHandle = subclassHandle;

                    User32.SetParent(_control.Handle, _parentHandle);
                    _control.Visible = true;

                    WindowsPositionHelper.ForceRegionResize(SubclassHandle);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the final position and size from the WINDOWPOS in lParam onto the control, so it
        /// overlays the target exactly. It returns zero and leaves handled unchanged.
        /// </summary>
        protected IntPtr HandlePositionChangeToReizeToExactSize(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (uMsg)
            {
                case User32.WM_WINDOWPOSCHANGED:
                    var wp = Win32Helper.ReadWindowPosFromPtr(lParam);

                    _control.Location = new Point(wp.x, wp.y);
                    _control.Size = new Size(wp.cx, wp.cy);

                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Acts only for this handler's explorer and only once the control exists. The region is
        /// hidden when web view is on or the folder is ignored. For example, switching to Calendar
        /// with web view off makes _shouldBeShown false. If it was true, the control is hidden.
        /// Visible is written only when the value changes.
        /// </summary>
        protected virtual void CheckShouldBeVisible(IntPtr explorerId, OutlookFolderIdentity folder, bool webViewOn)
        {
            if (explorerId == WindowHandle && _control != null)
            {
                var prevShouldShow = _shouldBeShown;

                _shouldBeShown = !webViewOn && !_ignoredFolders.Contains(folder);

                if (prevShouldShow != _shouldBeShown)
                {
                    Log.DebugFormat("Region should be shown changed... [New: {0}] [{1}]", _shouldBeShown, _template.ControlType.Name);

                    _control.Visible = _shouldBeShown;
                }
            }
        }

        #region Privates

        private IntPtr OnSubclassCallWndProc_Internal(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, IntPtr refData, ref bool handled)
        {
            // Drops messages that arrive after disposal, so derived handlers never touch a
            // disposed control.
            if (_disposed) return IntPtr.Zero;
            return OnSubclassCallWndProc(hwnd, uMsg, wParam, lParam, ref handled);
        }

        protected abstract IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled);

        protected override void Disposing()
        {
            // Assigning zero releases the subclass through the setter before base cleanup runs.
            SubclassHandle = IntPtr.Zero;

            base.Disposing();
        }

        /// <summary>
        /// Runs only while not disposed, shown, and a lookup is pending. A zero handle reschedules
        /// this method through InvokeFormAsync with 50, so it keeps retrying until the window
        /// reappears or one of those conditions stops holding.
        /// </summary>
        private void Office_RefreshSubclassHandle()
        {
            if (!_disposed && _shouldBeShown && _refreshSubclassHandleGetSubclassHandle != null)
            {
                var newSubclassHandle = _refreshSubclassHandleGetSubclassHandle(_windowHandle);
                if (newSubclassHandle != IntPtr.Zero)
                {
                    SubclassHandle = newSubclassHandle;

                    OnRefreshSubclassHandleDone();

                    _refreshSubclassHandleGetSubclassHandle = null;
                }
                else
                {
                    Log.DebugFormat("Refresh subclass handle failed, queue retry... [{0}]", _template.ControlType.Name);

                    SolvaTraContext.Context.InvokeFormAsync(Office_RefreshSubclassHandle, 50);
                }
            }
        }

        /// <summary>
        /// Hook called after a refreshed handle is subclassed; the base version does nothing.
        /// </summary>
        protected virtual void OnRefreshSubclassHandleDone()
        { }

        #endregion

        #endregion
    }
}
