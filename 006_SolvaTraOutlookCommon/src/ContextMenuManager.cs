/*
 * Lets callers register context menu buttons for single selected Outlook items, and builds those
 * buttons again each time the item context menu opens. AddContextMenuButton stores a caption, a
 * click callback, an optional predicate and an icon, and subscribes to the menu-display event on
 * the first registration. When the menu shows, the handler releases the buttons from the previous
 * display. It then checks that exactly one item is selected in an explorer whose current folder is
 * not the Outbox, and adds a button for each registration whose predicate accepts that item. A
 * click passes the explorer's current item to the callback, and Dispose unsubscribes and releases
 * the remaining buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using Office.Common;
using Office.Common.Interop;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common
{
    public sealed class ContextMenuManager : IDisposable
    {
        /// <summary>
        /// One registration, set once in the constructor; its Id is written to the Tag of every
        /// button created from it.
        /// </summary>
        private sealed class ContextMenuItem
        {
            // ReSharper disable NotNullMemberIsNotInitialized
            public string Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public string Caption { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public ContextMenuButtonPredicate Predicate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public ContextMenuButtonClicked Invoke { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public IPictureDisp Picture { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public IPictureDisp Mask { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            // ReSharper restore NotNullMemberIsNotInitialized

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ContextMenuItem(string id, string caption, ContextMenuButtonClicked invoke, ContextMenuButtonPredicate predicate, IPictureDisp picture, IPictureDisp mask)
            {
                Id = id;
                Caption = caption;
                Invoke = invoke;
                Predicate = predicate;
                Picture = picture;
                Mask = mask;
            }
        }
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Registrations in the order they were added, which is the order they are processed on
        /// each menu display.
        /// </summary>
        private readonly List<ContextMenuItem> contextMenuItems;
        /// <summary>
        /// Buttons created during the latest menu display, kept so they can be released before the
        /// next display and on Dispose.
        /// </summary>
        private readonly List<ICommandBarButton> menuItems;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContextMenuManager()
        {
            contextMenuItems = new List<ContextMenuItem>();
            menuItems = new List<ICommandBarButton>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddContextMenuButton(string caption, ContextMenuButtonClicked onClick, ContextMenuButtonPredicate predicate = null, Image icon = null)
        {
            ArgChecker.AssertArgNotNullOrEmpty(caption, "caption");
            ArgChecker.AssertArgNotNull(onClick, "onClick");

            // The icon is converted once at registration, and the same picture objects are reused
            // for every button made from this registration.
            var pictureAndMask = PictureDispUtils.GetPictureAndMask(icon);

            // Subscribing only while the list is still empty attaches the handler once, however
            // many buttons are registered; if nothing is registered, the event is never
            // subscribed.
            if (contextMenuItems.Count == 0)
            {
                _logger.Info("Registrating to the ItemContextMenuDisplay event...");
                OutlookContext.Context.OutlookEvents.ItemContextMenuDisplay += OnItemContextMenuDisplay;
            }
            // Guid format "N" gives 32 hex digits with no hyphens.
            contextMenuItems.Add(new ContextMenuItem(Guid.NewGuid().ToString("N"), caption, onClick, predicate, pictureAndMask.Item1, pictureAndMask.Item2));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnItemContextMenuDisplay(object menu, ISelection selection)
        {
            using (ODC method = new ODC("OnItemContextMenuDisplay", 0))
            {
                try
                {
                    // Menus for zero or several selected items get no custom buttons, and the
                    // buttons from the previous display are not released in that case.
                    if (selection.Count == 1)
                    {
                        // Buttons from the previous display are released and the list is cleared
                        // before any new ones are created.
                        DisposeCreatedMenuItems();
                        using (ComReleaser<object> parent = ComReleaser.Create(selection.Parent))
                        {
                            // The parent must be an explorer window; its window handle looks up
                            // the explorer context, and no buttons are added while the Outbox is
                            // the current folder.
                            if (parent.HasComObject && parent.ComObject is IExplorer &&
                                OutlookContext.Context.GetExplorerContext(((IExplorer)parent.ComObject).GetWindowHandleId()).CurrentFolderIdentity != OutlookFolderIdentity.Outbox)
                            {
                                // COM collections are 1-based, so index 1 is the single selected
                                // item.
                                using (ComReleaser<object> o = ComReleaser.Create(selection[1]))
                                {
                                    var commandBar = menu as ICommandBar;
                                    if (commandBar != null && o.HasComObject)
                                    {
                                        _logger.InfoFormat("Add context menu buttons... [{0}]", contextMenuItems.Count);
                                        // Each registration is tried separately, so one failing
                                        // button is logged and the rest are still added.
                                        foreach (ContextMenuItem item in contextMenuItems)
                                        {
                                            try
                                            {
                                                if (ShouldAdd(item, o.ComObject))
                                                {
                                                    AddMenuItem(item, commandBar);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                _logger.ErrorFormatEx("Failed adding button to context menu [{0}]", ex, item.Caption);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Reached whenever no exception escaped, including when no buttons were added.
                    method.Successful = true;
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to set item context menu", ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisposeCreatedMenuItems()
        {
            foreach (ICommandBarButton menuItem in menuItems)
            {
                ComReleaser.Release(menuItem, false);
            }
            menuItems.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ShouldAdd(ContextMenuItem item, object comObject)
        {
            try
            {
                // A null predicate means the button is shown for every item.
                return item.Predicate == null || item.Predicate(comObject);
            }
            catch (Exception ex)
            {
                // A throwing predicate hides that button instead of aborting the whole menu.
                _logger.Error("Exception in context menu predicate", ex);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddMenuItem(ContextMenuItem item, ICommandBar commandBar)
        {
            using (ComReleaser<ICommandBarControls> o = ComReleaser.Create(commandBar.Controls))
            {
                ICommandBarButton button = (ICommandBarButton) o.ComObject.Add(MsoControlType.msoControlButton, 1, Type.Missing, Type.Missing, true);
                // The button is tracked right after creation, so it is released later even if a
                // following property setter throws.
                menuItems.Add(button);
                button.Tag = item.Id;
                button.Style = MsoButtonStyle.msoButtonIconAndCaption;
                button.Caption = item.Caption;
                // The lambda captures this registration, so each button calls back its own item.
                button.Click += (ICommandBarButton ctrl, ref bool @default) => OnClick(ctrl, item);
                // Without a picture, neither Picture nor Mask is assigned.
                if (item.Picture != null)
                {
                    button.Picture = item.Picture;
                    button.Mask = item.Mask;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnClick(ICommandBarButton ctrl, ContextMenuItem item)
        {
            // The sender control is released when the handler returns.
            using (ComReleaser.Create(ctrl))
            {
                try
                {
                    // The callback receives the current explorer item, looked up at click time,
                    // not the object the predicate saw when the menu opened.
                    using (ComReleaser<object> selection = OutlookHelper.GetCurrentExplorerItem(null))
                    {
                        item.Invoke(selection.ComObject);
                    }
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormatEx("Exception in context menu click [{0}]", ex, item.Caption);
                }
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            _logger.Info("Dispose...");
            // Unsubscribing before releasing means no later menu display adds buttons to the
            // cleared list.
            OutlookContext.Context.OutlookEvents.ItemContextMenuDisplay -= OnItemContextMenuDisplay;
            DisposeCreatedMenuItems();
        }
    }
}
