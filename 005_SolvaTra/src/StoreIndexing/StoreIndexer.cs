using System;
using System.Collections.Generic;
using System.Linq;

using SolvatraRedLib;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using System.Reflection;
using PstParsing;
using PstWorkers;
using IndexingHelpers;

namespace StoreIndexing
{
    internal sealed class StoreIndexer : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<PstRuthlessWorker> _pstRuthlessWorkers = new List<PstRuthlessWorker>();

        public StoreIndexer(RDOSession session, PstParseOptions parseOptions)
        {
            ArgChecker.AssertArgNotNull(session, "rdoSession");
            ArgChecker.AssertArgNotNull(parseOptions, "parseOptions");
            using (ComReleaser<RDOStores> comReleaser = ComReleaser.Create<RDOStores>(((IRDOSession)session).Stores))
            {
                Log.InfoFormat("PST Indexing has {0} profiles", ((iRDOStores)comReleaser.ComObject).Count);
                for (int i = 1; i <= ((iRDOStores)comReleaser.ComObject).Count; i++)
                {
                    try
                    {
                        using (ComReleaser<RDOStore> storesReleaser = ComReleaser.Create<RDOStore>(((iRDOStores)comReleaser.ComObject).get__Item(i)))
                        {
                            Log.InfoFormat("Store Name = {0}", ((IRDOStore)storesReleaser.ComObject).Name);
                            CreateWorkerForStore(storesReleaser.ComObject,parseOptions);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error while Parsing PST Store", ex);
                    }
                }               
            }
        }


        public void Dispose()
        {
            Log.Info("~Pst ruthlessWorker has finished successfully");
            foreach (PstRuthlessWorker ruthlessWorker in _pstRuthlessWorkers)
            {
                ruthlessWorker.Dispose();
            }
        }

        private void CreateWorkerForStore(RDOStore pstStore, PstParseOptions parseOptions)
        {
            if (PstHelpers.IsPstStore(pstStore))
            {
                Log.InfoFormat("Creating ruthless worker for store name = {0}", ((IRDOStore)pstStore).Name);
                PstRuthlessWorker ruthlessWorker = new PstRuthlessWorker(parseOptions, pstStore);
                _pstRuthlessWorkers.Add(ruthlessWorker);
            }
            else
            {
                Log.InfoFormat("Skipping store name = {0} as its type = {1}", ((IRDOStore)pstStore).Name, ((IRDOStore)pstStore).StoreKind);
            }
        }
    }
}
