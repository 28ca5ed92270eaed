/*
 * Loads the task linked to an appointment and decides what the footer region shows. ShowItem finds
 * the provider by network id and shows any cached title at once. When the cache is empty or stale,
 * it requests the task from the server and updates the label on the UI thread, or shows an error
 * with a retry link. If no provider matches, the region shows a restricted message when other
 * providers exist and hides otherwise. The strip calls back into OpenTaskInNewWindow and
 * ReloadData, and both use the _item stored by ShowItem, so ShowItem must run first.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.JView;
using EltaRel.Components.JView.Items;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.Properties;
using EltaRel.UI.JView;

namespace EltaRel.Components.Producteev
{
    internal sealed class ProducteevAppointmentInspectorHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ProducteevAppointmentInspectorRegion _region;
        /// <summary>
        /// Last item passed to ShowItem; the reload and open-window paths read it.
        /// </summary>
        private ProducteevJViewItem _item;
        /// <summary>
        /// Last title taken from the cache or a server reply; used as the new window's title.
        /// </summary>
        private string _taskTitle;

        public ProducteevAppointmentInspectorHandler(ProducteevAppointmentInspectorRegion region)
        {
            ArgChecker.AssertArgNotNull(region, "region");
            _region = region;
        }

        public void ShowItem(ProducteevJViewItem item)
        {
            ArgChecker.AssertArgNotNull(item, "item");

            _item = item;

            TimeSpan timestamp;
            var cachedItem = JViewComponent.ItemsCache.GetJViewItem(item.CacheId,out timestamp);

            // Refreshes when nothing is cached or the entry is a minute old or more. Any entry
            // under a minute old is shown from cache without a server call.
            var needToRefresh = (cachedItem == null || timestamp.TotalMinutes >= 1);

            using (NDC.Push("ShowAppointmentRegion"))
            {
                // Null when no configured provider matches the item's network id.
                var provider = OutlookContext.Context.ProducteevManager.GetProviderById(item.NetworkId);

                if (provider != null)
                {
                    _region.ShowRegion();

                    // A cached title is shown straight away, and the spinner stays on only while a
                    // refresh is pending.
                    if (cachedItem != null)
                    {
                        _taskTitle = cachedItem.Title;
                        _log.DebugFormat("Shows loading associated task. [title: {0}] [refresh: {1}]",
                                         _taskTitle, needToRefresh);

                        //No need to load from server if still in cache.
                        _region.ProducteevAppointmentControl.ShowItem(needToRefresh, false,
                                                                           OStrings.O_Producteev_AppointmentFooter_AssociatedTaskLabel,
                                                                           _taskTitle);
                    }
                    else
                    {
                        _log.Debug("Shows loading associated task");

                        //No cached item, show window with loading circle until finish loading.
                        _region.ProducteevAppointmentControl.ShowItem(true, false, GStrings.G_Loading);
                    }

                    // The refresh also runs when a stale cached title is already shown, so the
                    // server title replaces it.
                    if (needToRefresh)
                    {
                        //get from server and refresh UI.
                        provider.TaskService.GetTask(item.TaskId, false, null,
                                                          (json, ex) =>
                                                              {
                                                                  // The reply callback is marshalled onto the UI
                                                                  // thread before it touches any controls.
                                                                  SolvaTraContext.Context.InvokeFormAsync(() =>
                                                                      {
                                                                          // Success needs both no exception and a non-null
                                                                          // reply; a null reply without an exception takes the
                                                                          // error branch with the general message.
                                                                          if (ex == null && json != null)
                                                                          {
                                                                              var wrappedJson = new ProducteevJViewJson(json);

                                                                              _taskTitle = wrappedJson.Title;

                                                                              _log.DebugFormat("Shows loading associated task. [title: {0}]", _taskTitle);

                                                                              _region.ProducteevAppointmentControl.ShowItem(false, false,
                                                                                                                 OStrings.O_Producteev_AppointmentFooter_AssociatedTaskLabel,
                                                                                                                 _taskTitle);
                                                                          }
                                                                          else
                                                                          {
                                                                              _log.ErrorFormatEx(
                                                                                  "Failed loading associated task. [task: {0}]", ex, _item);
                                                                              // Shows the retry link with no spinner; clicking it
                                                                              // leads back here through ReloadData.
                                                                              _region.ProducteevAppointmentControl.ShowItem(false, true,
                                                                                                                 GetErrorMessage(ex as ProducteevServerException));
                                                                          }
                                                                      }, 200);
                                                              });
                    }
                }
                else
                {
                    // Providers exist but none matches this network, so a restricted message is
                    // shown without a retry link.
                    if (OutlookContext.Context.ProducteevManager.Providers.Any())
                    {
                        _region.ShowRegion();

                        _log.InfoFormat(
                            "Show missing network error of producteev, could not find related network. {0}",
                            item.NetworkId);

                        _region.ProducteevAppointmentControl.ShowItem(false,false,OStrings.O_JView_LoadItemDataFailed_Restricted);
                    }
                    else
                    {
                        _log.InfoFormat("Hiding producteev appointment region, user doesn't have any network.");
                        // With no providers at all, the footer is hidden entirely.
                        _region.HideRegion();
                    }
                }
            }
        }

        public void OpenTaskInNewWindow()
        {
            _log.DebugFormat("Opens task in new window [{0}]", _item);
            
            //User clicked task label, show window with view for this specific task.
            var form = new JViewForm();
            // The form is disposed when it closes; see OnFormClose.
            form.Closed += OnFormClose;

            form.Text = string.Format(OStrings.O_Producteev_JViewForm_Title, _taskTitle);
            form.Icon = CachedResources.Icon_Producteev;

            // A fresh item carrying only the network and task ids is passed to the form, not the
            // stored instance.
            var jViewItem = new ProducteevJViewItem();
            jViewItem.NetworkId = _item.NetworkId;
            jViewItem.TaskId = _item.TaskId;

            form.Show(jViewItem);
        }

        public void ReloadData()
        {
            _log.DebugFormat("Reload task info [{0}]", _item);

            // Runs the whole ShowItem flow again; a cache entry under a minute old is shown
            // without contacting the server.
            ShowItem(_item);
        }

        
        private static void OnFormClose(object sender, EventArgs e)
        {
            // Static because it works only from the sender; the handler is removed before disposal
            // so the form does not keep a reference to it.
            var form = (Form)sender;

            form.Closed -= OnFormClose;

            (form.Tag as IDisposable).SafeDispose(false);
            form.Dispose();
        }

        /// <summary>
        /// Maps 404 to not found and 403 to restricted. Any other code, a non-server exception, or
        /// null (for example a null reply) gives the general load-failed text.
        /// </summary>
        private static string GetErrorMessage(ProducteevServerException exception)
        {
            var errorMessage = OStrings.O_Producteev_AppointmentFooter_LoadFailed_GeneralError;

            if (exception != null)
            {
                if (exception.ErrorCode == 404)
                {
                    errorMessage = OStrings.O_JView_LoadItemDataFailed_NotFound;
                }
                else if (exception.ErrorCode == 403)
                {
                    errorMessage = OStrings.O_JView_LoadItemDataFailed_Restricted;
                }
            }

            return errorMessage;
        }
    }
}
