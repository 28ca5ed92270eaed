/*
 * Adds Outlook controls that upload a mail item's attachments to a provider, and controls that
 * attach a provider document to the item being edited. Which controls appear depends on the
 * Outlook version: ribbon buttons on 2010 and later, command bars and an inspector painter on
 * 2003, and command bars plus a context menu button on the versions in between. For an upload,
 * each attachment is saved to a temp file, and files with some extensions are zipped first. The
 * files go to a modeless form, and the temp files are deleted when that form closes. For an
 * attach, a modal picker selects a document, a modal wait form blocks until the download callback
 * closes it, and the file is then added to the item. Two pieces of state are shared: the static
 * list of ribbon items, which is invalidated when providers change, and the per-explorer
 * AttachmentsBarsEnabled flag, which is updated on each selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Files.OpenForm;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.Automation;
using EltaRel.Properties;
using EltaRel.UI.Attachments;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using Office.Common.Ribbon;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.Components.Attachments
{
    /// <summary>
    /// Initialize builds every control and subscribes to the selection, provider and automation
    /// events. Dispose releases the 2003 painter and detaches the selection and inspector handlers.
    /// </summary>
    internal sealed class AttachmentsComponent : ComponentBase
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Tag of the pre-2010 explorer command bar button. OnItemSelectedEvent and
        /// OnMinevioProvidersChanged pass it to GetCommandBarControl together with an explorer
        /// handle to find that explorer's copy of the button.
        /// </summary>
        private const string UploadAttachmentsTag = "MinevioUploadAttachments";
        /// <summary>
        /// Matched against Path.GetExtension of the saved file, which includes the leading dot.
        /// Array Contains uses the default string equality, which is case-sensitive, so "a.txt" is
        /// zipped but "a.TXT" is not.
        /// </summary>
        private static readonly string[] _unsupportedExtensions = {".txt", ".html", ".htm", ".js", ".jspa", ".dot", ".msg"};
        /// <summary>
        /// Ribbon items whose enabled or visible state depends on the configured providers. The
        /// Generate methods add to it, and OnMinevioProvidersChanged invalidates each entry so
        /// Office asks its callbacks again. Because the list is static, it is shared by every
        /// instance of the component.
        /// </summary>
        private static readonly List<IRibbonControlItem> _minevioFeaturesButtons = new List<IRibbonControlItem>();

        /// <summary>
        /// Assigned only on 2010 and later. OnItemSelectedEvent invalidates it whenever the
        /// selected explorer's enabled flag changes.
        /// </summary>
        private IRibbonControlItem _uploadToMinevioButtonExp;
        /// <summary>
        /// Created only on 2003, and only when DisableAttachmentsDownform is not set. It tracks
        /// Word-editor inspectors from NewInspector until InspectorClose.
        /// </summary>
        private Inspector2003CommandBarPainter _inspectorPainter;

        #endregion

        #region Ctor

        public AttachmentsComponent()
        {
            // Set in the constructor, so it is already on before Initialize subscribes. The
            // handlers below read nullable has-attachments values and treat null as false.
            OutlookContext.Context.Capabilities.FetchHasAttachments = true;
        }

        #endregion

        #region Base Overrides

        public override string Name { get { return "AttachmentsComponent"; } }

        public override void Initialize()
        {
            // The controls are built before the handlers are subscribed, because
            // OnItemSelectedEvent calls Invalidate on _uploadToMinevioButtonExp on 2010 and later
            // and needs it to be assigned already.
            GenerateExplorerControls();
            GenerateInspectorControls();
            GenerateContextMenu();

            OutlookContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event += OnItemSelectedEvent;
            OutlookContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnMinevioProvidersChanged;
            OutlookContext.Context.GetEventHolder<AutomationUploadAttachmentEventArgs>().Event += OnAutomationUploadAttachmentEvent;
        }

        public override void Dispose()
        {
            // The painter exists only on 2003 with downform enabled; SafeDispose is called on it
            // whatever the version.
            _inspectorPainter.SafeDispose(true);
            OutlookContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event -= OnItemSelectedEvent;
            OutlookContext.Context.OutlookEvents.NewInspector -= OnNewInspector2003;
            OutlookContext.Context.OutlookEvents.InspectorClose -= OnInspectorClose2003;
        }

        #endregion

        #region Explorer

        private void GenerateExplorerControls()
        {
            // On 2010 and later, the upload button goes into the create gallery as a small 16px
            // button at position 10 when the bars manager reports more than one create button.
            // Otherwise it is a large 32px button in the mail group.
            if (SolvaTraContext.Is2010OrAbove())
            {
                if (OutlookContext.Context.BarsManager.RibbonCreateButtonCount() > 1)
                {
                    _uploadToMinevioButtonExp = OutlookContext.Context.BarsManager.ExplorerRibbonCreateGallery.AddButtonChild(
                        OStrings.O_Attachment_Upload_BarButton,
                        OStrings.O_Attachment_Upload_BarToolTip,
                        false,
                        CachedResources.Bars_UploadAttachments_16,
                        (a) => UploadExplorerAttachments(null),
                        OnUploadAttachmentButtonPropertyCallback,
                        10);
                }
                else
                {
                    _uploadToMinevioButtonExp = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild(
                        OStrings.O_Attachment_Upload_BarButton,
                        OStrings.O_Attachment_Upload_BarToolTip,
                        true,
                        CachedResources.Bars_UploadAttachments_32,
                        (a) => UploadExplorerAttachments(null),
                        OnUploadAttachmentButtonPropertyCallback);
                }

                // Registering both callbacks sends GetEnabled and GetVisible to
                // OnUploadAttachmentButtonPropertyCallback. Adding the button to the shared list
                // lets a provider change refresh it.
                _uploadToMinevioButtonExp.AddPropertyCallback(RibbonPropertiesCallback.GetEnabled);
                _uploadToMinevioButtonExp.AddPropertyCallback(RibbonPropertiesCallback.GetVisible);
                _minevioFeaturesButtons.Add(_uploadToMinevioButtonExp);
            }
            else
            {
                // Before 2010, this command bar button is found later by its tag. Its creation
                // callback and the selection handler together decide whether it is enabled.
                OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(
                    UploadAttachmentsTag,
                    OStrings.O_Attachment_Upload_BarButton,
                    OStrings.O_Attachment_Upload_BarToolTip,
                    (a) => UploadExplorerAttachments(null),
                    OnUploadAttachmentButtonCreated,
                    MsoButtonStyle.msoButtonIconAndCaption,
                    CachedResources.Bars_UploadAttachments_16,
                    false);
            }
        }

        private static void OnUploadAttachmentButtonCreated(CommandBarCreatedArgs args)
        {
            // On 2007 the button starts disabled and stays so until OnItemSelectedEvent sees an
            // item with attachments. On 2003 it is left enabled, matching the selection handler,
            // which enables it for any selected item there.
            if (!SolvaTraContext.Is2003())
                args.Control.Enabled = false;
        }

        /// <summary>
        /// Visibility predicate for the 2007 context menu button. It returns false when uploads are
        /// disabled by machine setting; otherwise the button is shown only for an item that has
        /// attachments.
        /// </summary>
        private static bool ContextMenuButtonPredicate(object item)
        {
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableAttachmentsUpload))
                return OutlookHelper.IsOutlookItemHasAttachments(item);

            return false;
        }

        /// <summary>
        /// GetEnabled returns the explorer context's cached CurrentItemHasAttachments, with null
        /// read as false. Every other property, in practice GetVisible, is decided by
        /// BarsUtils.CheckMinevioFeaturesVisibility.
        /// </summary>
        private static object OnUploadAttachmentButtonPropertyCallback(RibbonCallbackArgs args)
        {
            if (args.Property == RibbonPropertiesCallback.GetEnabled)
                return OutlookHelper.GetExplorerContext(args.Control).CurrentItemHasAttachments ?? false;
            return BarsUtils.CheckMinevioFeaturesVisibility(args);
        }

        #endregion

        #region Inspector

        private void GenerateInspectorControls()
        {
            // 2003 gets two inspector command bar buttons. Their creation callbacks read the bool
            // in the window tuple: upload is visible when it is true and attach when it is false,
            // so each inspector shows exactly one of them.
            if (SolvaTraContext.Is2003())
            {
                OutlookContext.Context.BarsManager.AddCommandBarButtonToInspector(
                    null,
                    OStrings.O_Attachment_Upload_Inspector_BarButton,
                    OStrings.O_Attachment_Upload_Inspector_BarToolTip,
                    (a) => UploadInspectorAttachments(a),
                    OnUploadCreated,
                    MsoButtonStyle.msoButtonIconAndCaption,
                    CachedResources.Bars_UploadAttachments_16);

                OutlookContext.Context.BarsManager.AddCommandBarButtonToInspector(
                    null,
                    OStrings.O_Attachment_AttachFromMinevio_Inspector_BarButton,
                    OStrings.O_Attachment_AttachFromMinevio_Inspector_BarToolTip,
                    (a) => AttachFileFromMinevio(true),
                    OnAttachCreated,
                    MsoButtonStyle.msoButtonIconAndCaption,
                    CachedResources.Bars_AttachFromMinevio_16);

                if (!ConfigManager.IsSettingTrue(MachineSetting.DisableAttachmentsDownform))
                {
                    // The painter gets the same caption, icon and action as the attach command bar
                    // button. It is wired to the inspector open and close events only when the
                    // downform setting allows attaching.
                    _inspectorPainter = new Inspector2003CommandBarPainter(
                            OStrings.O_Attachment_AttachFromMinevio_Inspector_BarButton,
                            CachedResources.Bars_AttachFromMinevio_16,
                            (ptr) => AttachFileFromMinevio(true));

                    OutlookContext.Context.OutlookEvents.NewInspector += OnNewInspector2003;
                    OutlookContext.Context.OutlookEvents.InspectorClose += OnInspectorClose2003;
                }
            }
            else
            {
                // On versions after 2003, the upload button goes into the read actions group. Only
                // GetEnabled is registered for it, and it is answered by a callback that caches
                // its result per inspector.
                var uploadToMinevioButton = OutlookContext.Context.BarsManager.InspectorActionsReadGroup.AddButtonChild(
                    OStrings.O_Attachment_Upload_Inspector_BarButton,
                    OStrings.O_Attachment_Upload_Inspector_BarToolTip,
                    true,
                    CachedResources.Bars_UploadAttachments_32,
                    (a) => UploadInspectorAttachments(a),
                    OnInspectorUploadAttachmentGetCallback);

                uploadToMinevioButton.AddPropertyCallback(RibbonPropertiesCallback.GetEnabled);
                _minevioFeaturesButtons.Add(uploadToMinevioButton);

                // The compose ribbon gets a group holding the attach button. The group's
                // visibility comes from CheckMinevioFeaturesVisibility and is re-evaluated when
                // providers change, because the group is added to the shared list.
                var group = OutlookContext.Context.BarsManager.InspectorRibbonCompose.AddGroupChild(
                    OStrings.O_Attachment_AttachFromMinevio_Inspector_GroupTitle,
                    CachedResources.Bars_AttachFromMinevio_16,
                    getVisibleCallback: BarsUtils.CheckMinevioFeaturesVisibility);
                group.SetProperty(RibbonProperties.Tag, "GroupNames");

                group.AddButtonChild(
                    OStrings.O_Attachment_AttachFromMinevio_Inspector_BarButton,
                    OStrings.O_Attachment_AttachFromMinevio_Inspector_BarToolTip,
                    true,
                    CachedResources.Bars_AttachFromMinevio_32,
                    (a) => AttachFileFromMinevio(true));
                group.AddPropertyCallback(RibbonPropertiesCallback.GetVisible);
                _minevioFeaturesButtons.Add(group);
            }
        }

        private static void OnUploadCreated(CommandBarCreatedArgs args)
        {
            // args.Window is expected to be an inspector, mail item and bool tuple; any other
            // shape makes the cast throw InvalidCastException. Item3 decides visibility here, and
            // the reverse of it in OnAttachCreated.
            var data = (Tuple<IInspector, IMailItem, bool>) args.Window;
            args.Control.Visible = data.Item3;
        }

        private static void OnAttachCreated(CommandBarCreatedArgs args)
        {
            var data = (Tuple<IInspector, IMailItem, bool>) args.Window;
            args.Control.Visible = !data.Item3;
        }

        private void OnNewInspector2003(IntPtr inspectorHandle, IInspector inspector)
        {
            // Only Word-editor inspectors on 2003 are handled. Each one is registered with the
            // painter before the one-time cleanup runs.
            if (SolvaTraContext.Is2003() && inspector.EditorType == OlEditorType.olEditorWord)
            {
                _inspectorPainter.AddInspector(inspectorHandle, inspector);

                // The cleanup runs only while the EmbeddSignatureRemoved setting is not true. The
                // finally block sets it, so later inspectors skip this whether the deletion
                // succeeded, found nothing, or threw.
                if (!ConfigManager.IsSettingTrue(SettingName.EmbeddSignatureRemoved, false))
                {
                    try
                    {
                        _log.Debug("Deleting old word 2003 inspector command bar...");
                        using (var inspectorCommandBars = ComReleaser.Create(inspector.CommandBars))
                        {
                            // Office command bar collections are one-based, so n runs from 1
                            // through Count inclusive.
                            for (var n = 1; n <= inspectorCommandBars.ComObject.Count; n++)
                            {
                                using (var commandBar = ComReleaser.Create(inspectorCommandBars.ComObject[n]))
                                {
                                    if (!commandBar.HasComObject)
                                        continue;

                                    // Only the command bar named "E-mail" is searched, for a
                                    // button with the tag "AddFromProvider".
                                    if (commandBar.ComObject.Name == "E-mail")
                                    {
                                        using (var minevioRemoveOnSendControl = ComReleaser.Create(
                                                commandBar.ComObject.FindControl(MsoControlType.msoControlButton, Type.Missing, "AddFromProvider", Type.Missing, Type.Missing)))
                                        {
                                            if (minevioRemoveOnSendControl.HasComObject)
                                            {
                                                // Passing false for the Temporary argument removes
                                                // the control permanently rather than only for this
                                                // session.
                                                minevioRemoveOnSendControl.ComObject.Delete(false);
                                                _log.Info("old word 2003 inspector command bar was deleted");
                                            }
                                        }
                                        // The loop stops at the first "E-mail" bar whether or not
                                        // the button was found on it.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error("Error in deleting old word 2003 inspector command bar", e);
                    }
                    finally
                    {
                        ConfigManager.SetSetting(SettingName.EmbeddSignatureRemoved, true.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        private void OnInspectorClose2003(IntPtr inspectorHandle, IInspector inspector)
        {
            // This handler is subscribed only after _inspectorPainter is created, so the painter
            // exists whenever it runs.
            _inspectorPainter.RemoveInspector(inspectorHandle);
        }

        private static object OnInspectorUploadAttachmentGetCallback(RibbonCallbackArgs args)
        {
            // When uploads are disabled by machine setting, the button is disabled without
            // touching the item.
            if (ConfigManager.IsSettingTrue(MachineSetting.DisableAttachmentsUpload))
                return false;

            var inspectorContext = OutlookHelper.GetInspectorContext(args.Control);
            // HasAttachment is cached in the inspector context; null means it has not been
            // computed yet. The first call reads the inspector's CurrentItem, releases both COM
            // objects, and stores the result; later calls return the stored value.
            if (inspectorContext.HasAttachment == null)
            {
                using (var ins = ComReleaser.Create(args.Control.Context as IInspector))
                using (var itemReleaser = ComReleaser.Create(ins.ComObject.CurrentItem))
                    inspectorContext.HasAttachment = OutlookHelper.IsOutlookItemHasAttachments(itemReleaser.ComObject);
            }
            return inspectorContext.HasAttachment.Value;
        }

        #endregion

        #region ContextMenu

        private static void GenerateContextMenu()
        {
            // With DisableAttachmentsUpform set, no context menu entry is added at all. On 2003
            // none is added in any case.
            if (ConfigManager.IsSettingTrue(MachineSetting.DisableAttachmentsUpform))
                return;

            if (SolvaTraContext.Is2010OrAbove())
            {
                // On 2010 and later, a ribbon context menu button is added. Its GetVisible is
                // answered by UploadAttachmentsRibbonContextMenuGetCallback, and its action
                // uploads from the clicked selection.
                OutlookContext.Context.BarsManager.MailItemContextMenu.AddButtonChild(
                    OStrings.O_Attachment_Upload_ContextMenu_Button,
                    OStrings.O_Attachment_Upload_ContextMenu_ToolTip,
                    false,
                    CachedResources.Bars_UploadAttachments_16,
                    (a) => UploadContextMenuAttachments(a),
                    UploadAttachmentsRibbonContextMenuGetCallback)
                    .AddPropertyCallback(RibbonPropertiesCallback.GetVisible);
            }
            else if (!SolvaTraContext.Is2003())
            {
                OutlookContext.Context.ContextMenuManager.AddContextMenuButton(
                    OStrings.O_Attachment_Upload_ContextMenu_Button,
                    OpenUploadAttachments,
                    ContextMenuButtonPredicate,
                    CachedResources.Bars_UploadAttachments_16);
            }
        }

        /// <summary>
        /// Decides visibility from the first selected item only, using the one-based COM index 1.
        /// It returns false outright when uploads are disabled by machine setting.
        /// </summary>
        private static object UploadAttachmentsRibbonContextMenuGetCallback(RibbonCallbackArgs args)
        {
            if (ConfigManager.IsSettingTrue(MachineSetting.DisableAttachmentsUpload))
                return false;

            using (var sel = ComReleaser.Create((ISelection) args.Control.Context))
            using (var exp = ComReleaser.Create((IExplorer)sel.ComObject.Parent))
            using (var item = ComReleaser.Create(sel.ComObject[1]))
            {
                var expContext = OutlookContext.Context.GetExplorerContext(exp.ComObject.GetWindowHandleId());
                return OutlookHelper.IsOutlookItemHasAttachments(item.ComObject);
            }
        }

        #endregion

        /// <summary>
        /// canBeEnabled needs a selected item, meaning a non-null entry id, and either Outlook 2003
        /// or ItemHasAttachments equal to true. For example, on 2007 with an entry id and
        /// ItemHasAttachments null the result is false; on 2003 the same input gives true.
        /// </summary>
        private void OnItemSelectedEvent(object sender, ItemSelectedEventArgs e)
        {
            var expContext = OutlookContext.Context.GetExplorerContext(e.SenderExplorerId);
            var canBeEnabled = e.ItemEntryId != null &&
                ( SolvaTraContext.Is2003() || (e.ItemHasAttachments ?? false));

            // Nothing is refreshed unless the stored flag changes. On 2010 and later, Invalidate
            // makes Office call GetEnabled again, which reads CurrentItemHasAttachments. Earlier
            // versions set Enabled directly on that explorer's command bar button.
            if (expContext.AttachmentsBarsEnabled != canBeEnabled)
            {
                expContext.AttachmentsBarsEnabled = canBeEnabled;
                if (SolvaTraContext.Is2010OrAbove())
                {
                    _uploadToMinevioButtonExp.Invalidate();
                }
                else
                {
                    var commandBarControl = OutlookContext.Context.BarsManager.GetCommandBarControl(UploadAttachmentsTag, e.SenderExplorerId);
                    if (commandBarControl != null)
                        commandBarControl.Enabled = canBeEnabled;
                }
            }
        }

        private void OnMinevioProvidersChanged(object sender, MinevioProvidersChangedEventArgs e)
        {
            // Every registered ribbon item is invalidated so its visibility callbacks run again
            // against the new provider set.
            foreach (var irci in _minevioFeaturesButtons)
                irci.Invalidate();

            // Command bars have no callbacks, so before 2010 each explorer's upload button has its
            // visibility set directly from the DisableAttachmentsUpload machine setting.
            if (SolvaTraContext.IsBefore2010())
                foreach (var explorer in OutlookContext.Context.ExplorerContexts)
                {
                    var uploadControl = OutlookContext.Context.BarsManager.GetCommandBarControl(UploadAttachmentsTag, explorer.ExplorerHandle);
                    if (uploadControl != null)
                        uploadControl.Visible = !ConfigManager.IsSettingTrue(MachineSetting.DisableAttachmentsUpload);
                }
        }

        /// <summary>
        /// The inspector flag chooses between the active inspector's item and the inline response
        /// item. The calls shown here all pass true. The flow runs only if CheckDefaultProvider
        /// succeeds for the owner window, and any exception is logged.
        /// </summary>
        private static void AttachFileFromMinevio(bool inspector)
        {
            // This is null except for a Word-mail inspector on 2003. A null owner makes the
            // dialogs center on the active Outlook window and show without an owner.
            var windowWrapper = GetActiveInspectorDialogOwner();
            if (ConnectivityHelper.CheckDefaultProvider(windowWrapper))
                using (NDC.Push("AttachFileFromMinevio"))
                using (var odc = new ODC("AttachFileFromMinevio"))
                    try
                    {
                        _log.Info("Open attach from minevio...");

                        using (var mailItem = inspector
                            ? (ComReleaser<object>)OutlookHelper.GetCurrentInspectorItem()
                            : (ComReleaser<object>)OutlookHelper.GetCurrentInlineResponseItem())
                        using (var form = new OpenForm(false))
                        {
                            form.Icon = CachedResources.Icon_AttachFromMinevio;
                            form.Text = OStrings.O_Attachment_AttachFromMinevio_Title;
                            form.ButtonText = OStrings.O_Attachment_AttachFromMinevio_Button;
                            CommonUiUtils.CenterFormByWindow(form, windowWrapper != null ? windowWrapper.Handle : OutlookHelper.GetActiveWindowHandle());

                            // The picker is modal. Cancelling skips the download and leaves odc
                            // unsuccessful.
                            if (form.ShowDialog(windowWrapper) == DialogResult.OK)
                            {
                                var provider = OutlookContext.Context.ProvidersManager.GetProviderById(form.SelectedDocument.ProviderId);
                                _log.InfoFormat("Download file from minevio... [{0}]", form.SelectedDocument);
                                // DownloadFile blocks until the download callback closes the wait
                                // form. It returns null when the download failed or was cancelled,
                                // and in the failed case the error has already been shown.
                                var downloadedFilePath = DownloadFile(provider, form.SelectedDocument, windowWrapper);
                                if (!downloadedFilePath.IsNullOrEmpty())
                                {
                                    _log.InfoFormat("Attach downloaded file to outlook item... [{0}]", downloadedFilePath);
                                    try
                                    {
                                        AttachFileToItem(mailItem.ComObject, downloadedFilePath);
                                    }
                                    catch (COMException ce)
                                    {
                                        // A COMException from Attachments.Add is reported as the
                                        // attachment-size error, with the provider name as its
                                        // argument.
                                        MessageBox.ShowError(
                                            OStrings.Attachment_ErrorAttachmentSize,
                                            new Dictionary<int, string> {{ 0, GStrings.G_Ok }}, 
                                            provider.ProviderName);
                                        _log.Warn("Failed to attach file from minevio", ce);
                                    }
                                }
                                // This is set whenever the user confirmed in the picker, even if
                                // the download returned no path or attaching failed.
                                odc.Successful = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to attach file from minevio", ex);
                    }
            else
                _log.Info("No provider available. Can't open attach from minevio.");
        }

        /// <summary>
        /// The download writes to a temp subdirectory file named after the document. The callback
        /// stores the path unless the operation was cancelled, shows an error when an exception is
        /// passed, and always closes the wait form through InvokeForm. ShowDialog therefore blocks
        /// until the callback runs, and filePath, captured by the lambda, is read only after that.
        /// </summary>
        private static string DownloadFile(IMinevioServiceProvider provider, MinevioMiniDocumentMetadata fileData, IWin32Window windowWrapper)
        {
            string filePath = null;
            // The same handle goes to the wait form and to the download, so that IsCanceled can be
            // checked in the callback.
            IOperationHandle operationHandle = new OperationHandle();

            using (WaitForm waitForm = new WaitForm(
                    OStrings.O_Attachment_AttachFromMinevio_Wait_Label,
                    CommonUiUtils.GetProductName(),
                    operationHandle))
            {
                provider.FileService.DownloadDocument(
                    fileData.DocumentId,
                    TempFileHandler.GetTempFileInSubDirectory(fileData.FileName),
                    operationFlags: operationHandle,
                    callback: (path, exception) =>
                    {
                        if (!operationHandle.IsCanceled)
                        {
                            if (exception != null)
                            {
                                _log.Error("Error downloading file for attaching", exception);
                                MessageBox.ShowError(
                                    OStrings.Attachment_ErrorDownloading,
                                    new Dictionary<int, string> {{ 0, GStrings.G_Ok }}, 
                                    provider.ProviderName);
                            }
                            else
                            {
                                filePath = path;
                            }
                        }
                        OutlookContext.Context.InvokeForm(waitForm.Close);
                    });

                CommonUiUtils.CenterFormByWindow(waitForm, windowWrapper != null ? windowWrapper.Handle : OutlookHelper.GetActiveWindowHandle());
                waitForm.ShowDialog(windowWrapper);
            }

            return filePath;
        }

        // This method doesn't check if filePath exists, you should do it before calling this.
        private static void AttachFileToItem(object item, string filePath)
        {
            using (var attachments = OutlookHelper.GetOutlookItemAttachments(item))
                if (attachments.HasComObject)
                    attachments.ComObject.Add(filePath, OlAttachmentType.olByValue, 1);
        }

        /// <summary>
        /// args is ignored. The ribbon button, the command bar button and the automation event all
        /// end up here, acting on the explorer's current item. When there is no item nothing
        /// happens, and any exception is logged.
        /// </summary>
        private static void UploadExplorerAttachments(EventArgs args)
        {
            try
            {
                using (var item = (ComReleaser<object>) OutlookHelper.GetCurrentExplorerItem())
                    if (item.HasComObject)
                        OpenUploadAttachments(item.ComObject);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to upload explorer attachments", ex);
            }
        }

        /// <summary>
        /// Unlike the explorer path there is no HasComObject check here; OpenUploadAttachments
        /// returns without doing anything for a null item.
        /// </summary>
        private static void UploadInspectorAttachments(EventArgs args)
        {
            try
            {
                using (var item = (ComReleaser<object>) OutlookHelper.GetCurrentInspectorItem())
                    OpenUploadAttachments(item.ComObject);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to upload inspector attachments", ex);
            }
        }

        private static void UploadContextMenuAttachments(RibbonActionArgs args)
        {
            try
            {
                // Only the first item of the context menu selection is uploaded.
                using (var selection = ComReleaser.Create((ISelection)args.Control.Context))
                using (var item = ComReleaser.Create(selection.ComObject[1]))
                    OpenUploadAttachments(item.ComObject);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to upload context menu attachments", ex);
            }
        }

        /// <summary>
        /// The form is shown modeless, so this method returns while the upload continues. The temp
        /// files are cleaned up by OnUploadAttachmentsFormClosed.
        /// </summary>
        private static void OpenUploadAttachments(object item)
        {
            if (item != null)
            using (NDC.Push("OpenUploadAttachments"))
            using (var odc = new ODC("OpenUploadAttachments"))
                try
                {
                    var files = GetAttachmentPaths(item);

                    // The no-attachments message also appears when every attachment failed to
                    // save, because GetAttachmentPaths skips those failures and so returns an
                    // empty list.
                    if (files != null && files.Count > 0)
                    {
                        // A null owner is passed here, unlike the attach flow, which uses the Word
                        // inspector window when there is one.
                        if (ConnectivityHelper.CheckDefaultProvider(null))
                        {
                            _log.InfoFormat("Open upload attachments form... [Count: {0}]", files.Count);
                            var form = new UploadAttachmentsForm();
                            form.SetAttachments(files);
                            form.Closed += OnUploadAttachmentsFormClosed;
                            CommonUiUtils.CenterFormByWindow(form, OutlookHelper.GetActiveWindowHandle());
                            form.Show();
                            odc.Successful = true;
                        }
                        else
                        {
                            _log.Info("No provider available. Can't upload attachments..");
                        }
                    }
                    else
                    {
                        MessageBox.ShowInformation(OStrings.O_Attachment_Upload_NoAttachmentsToUploadMessage_Info,
                            new Dictionary<int, string> {{ 0, GStrings.G_Ok }});
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Error", ex);
                }
        }

        private static void OnUploadAttachmentsFormClosed(object sender, EventArgs eventArgs)
        {
            // The handler is detached and the form disposed first; after that each temp path in
            // Attachments is deleted.
            var form = (UploadAttachmentsForm) sender;
            form.Closed -= OnUploadAttachmentsFormClosed;
            form.Dispose();

            _log.DebugFormat("Upload attachments form closed, delete attachments temp files... [Count: {0}]", form.Attachments.Count);
            // delete after file write to minevio is completed
            foreach (var file in form.Attachments)
            {
                try
                {
                    // Item2 is the path that was uploaded: either the saved attachment or its zip.
                    // A failed delete is logged and the loop goes on to the rest.
                    File.Delete(file.Item2);
                }
                catch(Exception ex)
                {
                    _log.WarnFormatEx("Failed to delete temp attachment file", ex, file);
                }
            }
        }

        /// <summary>
        /// Returns one (display name, file path) pair per attachment that was saved successfully.
        /// An attachment that throws is logged with its one-based index and its name, which is null
        /// if it failed before the name was read, and is then skipped, so the list can be shorter
        /// than Count.
        /// </summary>
        private static List<Tuple<string, string>> GetAttachmentPaths(object item)
        {
            var ret = new List<Tuple<string, string>>();
            using (var attachments = OutlookHelper.GetOutlookItemAttachments(item))
            {
                if (attachments.HasComObject)
                {
                    for (var i = 1; i <= attachments.ComObject.Count; i++)
                    {
                        string fileName = null;
                        try
                        {
                            using (var attachment = ComReleaser.Create(attachments.ComObject[i]))
                            {
                                fileName = attachment.ComObject.FileName;
                                // A name longer than 150 characters is shortened to its first 150
                                // characters, then "_", then GetHashCode() % 1000, then the
                                // extension. For example a 200-character "….pdf" becomes 150
                                // characters plus "_-567.pdf" when the hash is -1234567, since %
                                // keeps the sign.
                                if (fileName.Length > 150)
                                {
                                    _log.Warn(fileName);
                                    fileName = string.Format("{0}_{1}{2}", fileName.Substring(0, 150), fileName.GetHashCode() % 1000, Path.GetExtension(fileName));
                                }

                                var fileSaveLocation = TempFileHandler.GetTempFilePathWithFileName(fileName);
                                attachment.ComObject.SaveAsFile(fileSaveLocation);

                                // For the extensions in _unsupportedExtensions, the path to upload
                                // becomes the zip returned by ZipSingleFile, while the display
                                // name stays the attachment's file name.
                                if (_unsupportedExtensions.Contains(Path.GetExtension(fileSaveLocation)))
                                {
                                    var zippedName = CommonUtils.ZipSingleFile(fileSaveLocation);
                                    ret.Add(Tuple.Create(fileName, zippedName));
                                }
                                else
                                {
                                    ret.Add(Tuple.Create(fileName, fileSaveLocation));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormatEx("Failed to save item attachment to file, ignoring [{0}] [{1}]", ex, i, fileName);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Only a Word-mail inspector on 2003 yields an owner wrapper built from its window handle;
        /// every other case returns null.
        /// </summary>
        private static IWin32Window GetActiveInspectorDialogOwner()
        {
            IWin32Window windowWrapper = null;
            // 2010+ can have inline response, it's auto owned by outlook
            if (SolvaTraContext.Is2003())
            {
                var activeInspector = OutlookHelper.GetActiveInspector();
                 // In word 2003 inspector verify the window, _context.Window won't work
                if (activeInspector.HasComObject && activeInspector.ComObject.IsWordMail())
                    windowWrapper = new WindowWrapper(activeInspector.ComObject.GetWindowHandleId());
            }

            return windowWrapper;
        }

        #region Events

        private static void OnAutomationUploadAttachmentEvent(object sender, AutomationUploadAttachmentEventArgs e)
        {
            // Automation uploads work like the explorer button: they upload the current explorer
            // item, and the event arguments are not used.
            UploadExplorerAttachments(null);
        }
        #endregion
    }
}
