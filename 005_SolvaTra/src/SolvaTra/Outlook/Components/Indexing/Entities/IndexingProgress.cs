namespace SolvaTra.Outlook.Components.Indexing.Entities
{
    public sealed class IndexingProgress
    {
        private readonly IndexingProgressStatus status;

        /// <summary>
        /// Creates new IndexingProgress object
        /// </summary>
        /// <param name="status"></param>
        public IndexingProgress(IndexingProgressStatus status)
        {
            this.status = status;
        }

        /// <summary>
        /// IndexingStatus of IndexerAdapter
        /// </summary>
        public IndexingProgressStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Total items count that would by indexed.
        /// </summary>
        public int TotalItems
        {
            get;
            set;
        }

        /// <summary>
        /// Total index items, can be also used to give your progressbar on tray notification the progress.
        /// </summary>
        public int IndexedItems
        {
            get;
            set;
        }

        /// <summary>
        /// Items indexed per second, can show your progress of indexing what going in right now.
        /// </summary>
        public double ItemsPerSec
        {
            get;
            set;
        }

        public string Guid
        {
            get;
            set;
        }

        public int TotalTime { get; set; }

        public int SleepTime { get; set; }

        public int WaitTime { get; set; }

        public int ItemsPerMin
        {
            get
            {
                // Truncates toward zero, so 2.5 items per second reports 150 per minute and 0.01
                // reports 0.
                return (int)(60.0 * ItemsPerSec);
            }
        }

        public double IndexingRatio
        {
            get
            {
                // Returns 0 while the total is unknown or zero, which avoids dividing by zero and
                // leaves the ratio at 0.
                if (TotalItems <= 0)
                    return 0;

                return (double)IndexedItems / TotalItems;
            }
        }

        public int IndexingPercentage
        {
            get
            {
                // Truncates rather than rounds, so 199 of 200 items gives 0.995 and reports 99,
                // not 100.
                return (int)(100.0 * IndexingRatio);
            }
        }

        public int EstimatedTimeLeft
        {
            get
            {
                // The negated test also returns 0 for NaN, since any comparison with NaN is false.
                if (!(ItemsPerSec > 0.0))
                    return 0;

                // Measured in seconds; 900 of 1000 items at 4 items per second gives 25. It is
                // negative if IndexedItems exceeds TotalItems.
                return (int)((TotalItems - IndexedItems) / ItemsPerSec);
            }
        }

        public override string ToString()
        {
            return string.Format("IndexedItems: {0}, ItemsPerSec: {1}, Status: {2}, TotalItems: {3}", IndexedItems, 
                                 ItemsPerSec, status, TotalItems);
        }
    }
}
