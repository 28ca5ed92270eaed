/*
 * Adds the streams view entry point to Outlook explorers and keeps its visibility in step with the
 * disable-streams setting. Initialize registers the streams region and creates either one ribbon
 * button (2010 and later) or a command bar button per explorer (older versions). It then
 * subscribes to the setting-changed event, and Dispose removes that subscription. Both button
 * kinds route their clicks to OpenStreamsView, which only raises a ShowStreamEventArgs for that
 * explorer; showing the region is left to whoever handles that event. Visibility is always read
 * live from the setting rather than cached.
 */
using System;
using System.Reflection;
using CommonUI;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using Office.Common.Ribbon;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Minevio;
using EltaRel.Properties;

namespace EltaRel.Components.Streams
{
    /// <summary>
    /// The entry point of the streams view: a "Streams" button in the Minevio group (a command bar
    /// button before 2010) that shows the default provider's streams in the region over the
    /// message list. The button is hidden while the user has switched streams off in the options.
    /// </summary>
    internal sealed class StreamsComponent : ComponentBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This tag identifies the button among command bar controls. The same value is used when
        /// creating it and when looking it up per explorer after a setting change.
        /// </summary>
        private const string StreamsCommandBarTag = "jstreamsviewbutton";

        /// <summary>
        /// Set only on 2010 and later. Null means the command bar path is in use, which
        /// OnDisableStreamsFeatureSettingChanged relies on to choose how to refresh.
        /// </summary>
        private IRibbonControlItem _button;

        public override string Name
        {
            get { return "StreamsComponent"; }
        }

        public override void Initialize()
        {
            // The streams region shares the place over the message list with the other views.
            OutlookContext.Context.CustomRegionsManager.AddCustomRegion<StreamsRegion>(CustomExplorerRegionLocation.TableView, true);

            // Exactly one of the two branches runs, and later code tells them apart by whether
            // _button is null.
            if (SolvaTraContext.Is2010OrAbove())
            {
                // The 2013 icon is used on 2013 and later; 2010 gets the older 32-pixel one.
                _button = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild(
                    OStrings.Streams_StreamsCaption, OStrings.Streams_StreamsTooltip, true,
                    SolvaTraContext.Is2013OrAbove() ? CachedResources.Bars_Streams2013_32 : CachedResources.Bars_Streams_32,
                    OnRibbonButtonClick, OnRibbonButtonCallback);
                // Registering the Visible callback makes the ribbon ask OnRibbonButtonCallback
                // whether to show the button, and ask again after Invalidate.
                _button.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            }
            else
            {
                // OnCommandBarButtonCreated sets the initial visibility each time this button is
                // created for an explorer.
                OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(
                    StreamsCommandBarTag, OStrings.Streams_StreamsCaption, OStrings.Streams_StreamsTooltip,
                    OnCommandBarButtonClick, OnCommandBarButtonCreated, MsoButtonStyle.msoButtonIconAndCaption,
                    CachedResources.Bars_Streams_16);
            }

            // The subscription is made after the button exists, so a change event always has
            // something to refresh.
            SolvaTraContext.Context.GetEventHolder<DisableStreamsFeatureSettingChangedEventArgs>().Event += OnDisableStreamsFeatureSettingChanged;
        }

        public override void Dispose()
        {
            SolvaTraContext.Context.GetEventHolder<DisableStreamsFeatureSettingChangedEventArgs>().Event -= OnDisableStreamsFeatureSettingChanged;
        }

        /// <summary>
        /// The setting is read on each call with false as its default, so a missing setting keeps
        /// streams visible.
        /// </summary>
        private static bool IsStreamsVisible()
        {
            return !ConfigManager.IsSettingTrue(SettingName.DisableStreamsFeature, false);
        }

        /// <summary>
        /// The result is boxed as the ribbon property value. Only Visible is registered, so this is
        /// always a visibility answer.
        /// </summary>
        private static object OnRibbonButtonCallback(RibbonCallbackArgs args)
        {
            return IsStreamsVisible();
        }

        private void OnRibbonButtonClick(RibbonActionArgs args)
        {
            OpenStreamsView(OutlookHelper.GetExplorerContext(args.Control).ExplorerHandle);
        }

        private static void OnCommandBarButtonCreated(CommandBarCreatedArgs args)
        {
            args.Control.Visible = IsStreamsVisible();
        }

        private void OnCommandBarButtonClick(CommandBarClickArgs args)
        {
            OpenStreamsView(args.WindowHanlde);
        }

        /// <summary>
        /// Does nothing when CheckDefaultProvider returns false. Otherwise the event carries the
        /// explorer handle, so the view opens in the explorer that was clicked.
        /// </summary>
        private void OpenStreamsView(IntPtr explorerHandle)
        {
            if (ConnectivityHelper.CheckDefaultProvider())
            {
                string providerId = SolvaTraContext.Context.ProvidersManager.GetDefaultProvider().UniqueId;
                _log.InfoFormat("Open streams view... [0x{0}] [{1}]", explorerHandle.ToString("x"), providerId);
                // The event is raised asynchronously, so the click handler returns at once.
                SolvaTraContext.Context.InvokeAsync(this, new ShowStreamEventArgs(explorerHandle, providerId));
            }
        }

        private void OnDisableStreamsFeatureSettingChanged(object sender, DisableStreamsFeatureSettingChangedEventArgs e)
        {
            // On the ribbon, one Invalidate makes the Visible callback run again, so no
            // per-explorer work is needed.
            if (_button != null)
            {
                _button.Invalidate();
                return;
            }

            // Command bar controls exist per explorer, so each open explorer's control is looked
            // up by tag. Explorers without one are skipped.
            foreach (var explorerContext in OutlookContext.Context.ExplorerContexts)
            {
                var control = OutlookContext.Context.BarsManager.GetCommandBarControl(StreamsCommandBarTag, explorerContext.ExplorerHandle);
                if (control != null)
                {
                    control.Visible = IsStreamsVisible();
                }
            }
        }
    }
}
