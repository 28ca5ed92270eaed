/*
 * Watches search requests for two hidden phrases and changes the branding to match.
 * InitializeAsync hooks OnSearchStarted to the search event. A matching query queues a background
 * work item that either forces a green branding with three embedded images or clears that forced
 * branding. Failures in either branding call are logged, not thrown.
 */
namespace EltaRel.Components.Easteregg
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Reflection;

	using SolvaTra.Common;
	using SolvaTra.Common.Logging;
	using SolvaTra.Common.Objects;
	using SolvaTra.Common.Utilities;
	using SolvaTra.Outlook.Common;
	using SolvaTra.Outlook.Common.Events.Search;

	internal sealed class EastereggComponent : ComponentBase
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public override string Name => "easteregg";

		public override void InitializeAsync()
		{
			OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event += OnSearchStarted;
		}

		private static void OnSearchStarted(object sender, SearchRequestEventArgs e)
		{
			// Matches case-insensitively anywhere in the query. If both phrases appear, only the
			// first is acted on, because the else branch runs only when it is absent.
			if (e.Query.IndexOf("i love solvatra", StringComparison.OrdinalIgnoreCase) > -1)
			{
				_log.Info("Set solvatra branding...");
				// Queuing the work lets the search handler return without waiting on the branding
				// change.
				CommonUtils.QueueUserWorkItemSafe(_log, SetEastereggBranding);
			}
			else if (e.Query.IndexOf("i love minevio", StringComparison.OrdinalIgnoreCase) > -1)
			{
				_log.Info("Clear solvatra branding...");
				CommonUtils.QueueUserWorkItemSafe(_log, ClearEastereggBranding);
			}
		}

		private static void SetEastereggBranding()
		{
			try
			{
				var branding = new BrandingData
				{
					BackColor = "#57821f"
				};
				Dictionary<BrandingObjectName, Image> dictionary = new Dictionary<BrandingObjectName, Image>();
				dictionary[BrandingObjectName.Logo] = Properties.CachedResources.Easter_SolvatraLogo;
				dictionary[BrandingObjectName.Icon] = Properties.CachedResources.Easter_SolvatraIcon;
				dictionary[BrandingObjectName.TeamIcon] = Properties.CachedResources.Easter_Team;

				OutlookContext.Context.BrandingManager.ForceBranding(branding, dictionary);
			}
			catch (Exception ex)
			{
				_log.Error("Failed to force easteregg branding", ex);
			}
		}

		private static void ClearEastereggBranding()
		{
			try
			{
				// Undoes whatever branding SetEastereggBranding forced.
				OutlookContext.Context.BrandingManager.ClearForceBranding();
			}
			catch (Exception ex)
			{
				_log.Error("Failed to clear easteregg branding", ex);
			}
		}
	}
}
