/*
 * Runs a periodic vacuum of the per-store indexing databases. A timer checks whether more than
 * five days have passed since the last recorded run and whether indexing has finished; if so it
 * queues one idle work item per store, each vacuuming that store's mail, attachment, contact and
 * appointment databases in turn. The item queued for the last store saves the current UTC time as
 * the new last run.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using IndexingEngine;
using IndexingHelpers;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using System.Runtime.CompilerServices;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace IndexVacuum
{
  internal sealed class VacuumScheduler : IDisposable
  {
    #region Static members

    private static readonly ILog _logger;

    #endregion

    #region Fields

    private readonly IndexingManager _indexingManager;
    private readonly Timer _vacuumTimer;

    #endregion

    #region Init/Term

    [MethodImpl(MethodImplOptions.NoInlining)]
    static VacuumScheduler()
    {
      _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public VacuumScheduler(IndexingManager indexingManager)
    {
      ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");

      _indexingManager = indexingManager;
      _logger.Info("Init vacuum timer...");
      // First check after 10 minutes, then every hour; the five-day rule lives in the callback,
      // not in the timer.
      _vacuumTimer = new Timer(VacuumTimerCallback, null, TimeSpan.FromMinutes(10), TimeSpan.FromHours(1));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
      _logger.Info("Dispose...");
      _vacuumTimer.Dispose();
    }

    #endregion

    #region Private methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VacuumTimerCallback(object source)
    {
      try
      {
        DateTime lastRun;
        // A missing or unparsable setting counts as never run, so the first eligible check
        // vacuums.
        if (!DateTime.TryParse(ConfigManager.GetSetting(SettingName.LastIndexVacuum), out lastRun))
        {
          lastRun = DateTime.MinValue;
        }

        // A last run 4 days ago skips this check; one 6 days ago goes on to the indexing status
        // test.
        if (DateTime.UtcNow - lastRun > TimeSpan.FromDays(5))
        {
          if (IndexingDBHandler.GetIndexingProgress().Status == IndexingProgressStatus.Finished)
          {
            _logger.InfoFormat("Queue indexing DBs Vacuum on idle... [Stores: {0}]", _indexingManager.Cache().StoresData.Length);

            // With no stores nothing is queued and the last run is not saved, so the check repeats
            // every hour.
            for (var idx = 0; idx < _indexingManager.Cache().StoresData.Length; idx++)
            {
              // Both values are copied into per-iteration locals because the lambda would
              // otherwise capture the shared loop variable and see its final value.
              var isLast = idx == _indexingManager.Cache().StoresData.Length - 1;
              var scope = _indexingManager.Cache().StoresData[idx];
              IdleWorkManager.QueueUserWorkItem(() =>
                {
                  // VacuumStore catches its own exceptions, so a failing store still lets the last
                  // item save the run time.
                  VacuumStore(scope.StoreId);

                  if (isLast)
                  {
                    _logger.Info("All stores vacuum done, save last run time");
                    ConfigManager.SetSetting(SettingName.LastIndexVacuum, DateTime.UtcNow.ToString());
                  }
                });
            }
          }
          else
          {
            _logger.Info("Indexing not finished, skip.");
          }
        }
        else
        {
          _logger.DebugFormat("Too early, skip. [LastRun: {0}]", lastRun);
        }
      }
      catch (Exception e)
      {
        _logger.Error("Error in index vacum tick", e);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VacuumStore(string storeId)
    {
      using (NDC.Push("Vacuum"))
      {
        using (var odc = new ODC("Vacuum", storeId))
        {
          try
          {
            _logger.InfoFormat("Execute indexing DB vacuum... [{0}]", storeId);

            // An exception in one database stops the remaining ones for this store and is logged
            // below.
            VacuumIndexDB(storeId, IndexItemType.Mail);
            VacuumIndexDB(storeId, IndexItemType.Attachment);
            VacuumIndexDB(storeId, IndexItemType.Contact);
            VacuumIndexDB(storeId, IndexItemType.Appointment);

            odc.Successful = true;
          }
          catch (Exception e)
          {
            _logger.Error("Error in indexing DBs vacuum", e);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VacuumIndexDB(string storeId, IndexItemType itemType)
    {
      using (var odc = new ODC("VacuumIndexDB", storeId))
      {
        odc.AddOperationData(itemType);

        var dbPath = IndexingHelper.GetIndexPath(storeId, itemType);
        // A missing database file is skipped and leaves this operation unmarked as successful.
        if (File.Exists(dbPath))
        {
          // Size in megabytes is bytes divided by 1024 twice, so 52,428,800 bytes shows as 50.00
          // MB.
          _logger.InfoFormat("Start index DB vacuum... [{0}] [{1}] [Size: {2:N} MB]", storeId, itemType, new FileInfo(dbPath).Length / 1024.0 / 1024.0);

          // Exceptions from the vacuum propagate to VacuumStore, skipping the size log and success
          // flag.
          _indexingManager.DbHandler().VacuumDb(storeId, itemType);

          _logger.InfoFormat("Index DB vacuum done [Size: {0:N} MB]", new FileInfo(dbPath).Length / 1024.0 / 1024.0);

          odc.Successful = true;
        }
      }
    }

    #endregion
  }
}
