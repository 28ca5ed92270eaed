/*
 * Periodically compacts the per-store indexing databases once indexing has finished. A timer
 * checks every hour whether more than five days have passed since the last recorded vacuum, and if
 * so queues one idle-time work item per store; each item vacuums that store's mail, attachment,
 * contact and appointment databases in turn. The work item for the last store in the list writes
 * the current UTC time back to the settings, which starts the next five-day wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
namespace SolvaTra.Outlook.Components.Indexing
{
	internal sealed class IndexingVacuumHandler : IDisposable
	{
		private readonly IndexingManager _indexingManager;
		private readonly Timer _vacuumTimer;

		private static readonly SolvaTra.Common.Logging.ILog log =
			SolvaTra.Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IndexingVacuumHandler(IndexingManager indexingManager)
		{
			ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");

			_indexingManager = indexingManager;

			log.Info("Init vacuum timer...");
			// The first tick comes ten minutes after construction and later ticks come hourly;
			// most ticks stop at the five-day check.
			_vacuumTimer = new Timer(
				_vacuumTimer_TimerCallback,
				null,
				TimeSpan.FromMinutes(10),
				TimeSpan.FromHours(1));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			log.Info("Dispose...");
			_vacuumTimer.Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void _vacuumTimer_TimerCallback(object source)
		{
			try
			{
				DateTime lastRun;
				// A missing or unparsable setting becomes MinValue, so the first tick that finds
				// indexing finished always vacuums. For example, a last run 6 days ago passes the
				// check, while one 4 days ago logs "Too early".
				if (!DateTime.TryParse(ConfigManager.GetSetting(SettingName.IndexingLastVacuumTime), out lastRun))
					lastRun = DateTime.MinValue;
				if (DateTime.UtcNow - lastRun > TimeSpan.FromDays(5))
				{
					var progress = IndexingDBHandler.GetIndexingProgress();
					// Any status other than Finished skips this tick, and the check repeats an
					// hour later.
					if (progress.Status == IndexingProgressStatus.Finished)
					{
						log.InfoFormat("Queue indexing DBs Vacuum on idle... [Stores: {0}]", _indexingManager.OutlookCache.StoresData.Length);
						for (int i = 0; i < _indexingManager.OutlookCache.StoresData.Length; i++)
						{
							// Both values are declared inside the loop, so each lambda captures
							// its own store and flag instead of the shared counter i. With three
							// stores, only the item queued at i=2 saves the run time. With no
							// stores nothing is queued, the time is never saved, and later ticks
							// check again.
							var scope = _indexingManager.OutlookCache.StoresData[i];
							var isLast = i == _indexingManager.OutlookCache.StoresData.Length - 1;
							IdleWorkManager.QueueUserWorkItem(() =>
							{
								// Queue vacuum of infividual store
								VacuumIndexingDbs(scope.StoreId);

								// If last one, update last vacuum time
								if (isLast)
								{
									log.Info("All stores vacuum done, save last run time");
									ConfigManager.SetSetting(SettingName.IndexingLastVacuumTime, DateTime.UtcNow.ToString());
								}
							});
						}
					}
					else
					{
						log.Info("Indexing not finished, skip.");
					}
				}
				else
				{
					log.DebugFormat("Too early, skip. [LastRun: {0}]", lastRun);
				}
			}
			catch (Exception ex)
			{
				log.Error("Error in index vacum tick", ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void VacuumIndexingDbs(string outlookScopeId)
		{
			using (var nc = NDC.Push("Vacuum"))
			using (var Cb = new SolvaTra.Common.Logging.ODC("Vacuum", outlookScopeId))
			{
				try
				{
					log.InfoFormat("Execute indexing DB vacuum... [{0}]", outlookScopeId);
					// The types run in this order; an exception in one skips the rest for this
					// store, is logged, and leaves the operation unsuccessful.
					VacuumIndexDB(outlookScopeId, IndexItemType.Mail);
					VacuumIndexDB(outlookScopeId, IndexItemType.Attachment);
					VacuumIndexDB(outlookScopeId, IndexItemType.Contact);
					VacuumIndexDB(outlookScopeId, IndexItemType.Appointment);
					Cb.Successful = true;
				}
				catch (Exception ex)
				{
					log.Error("Error in indexing DBs vacuum", ex);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void VacuumIndexDB(string outlookScopeId, IndexItemType indexType)
		{
			using (var Cb = new SolvaTra.Common.Logging.ODC("VacuumIndexDB", outlookScopeId))
			{
				Cb.AddOperationData(indexType);

				var indexDbPath = IndexingUtils.GetIndexingDbFilePath(outlookScopeId, indexType);
				// A store without a database of this type is skipped, and the operation stays
				// marked unsuccessful.
				if (File.Exists(indexDbPath))
				{
					// Size in MB is bytes / 1024 / 1024, so 52,428,800 bytes logs as 50.00. It is
					// logged before and after the vacuum to show the space reclaimed.
					log.InfoFormat("Start index DB vacuum... [{0}] [{1}] [Size: {2:N} MB]",
						outlookScopeId, indexType, (new FileInfo(indexDbPath).Length / 1024d / 1024d));

					_indexingManager.IndexingDBHandler.VacuumDb(outlookScopeId, indexType);

					log.InfoFormat("Index DB vacuum done [Size: {0:N} MB]", (new FileInfo(indexDbPath).Length / 1024d / 1024d));
					Cb.Successful = true;
				}
			}
		}
	}
}
