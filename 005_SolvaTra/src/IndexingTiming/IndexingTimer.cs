using System;

namespace IndexingTiming
{
	/// <summary>
	/// Measures elapsed indexing time.
	/// </summary>
	internal sealed class IndexingTimer
    {
		#region IndexingProgress Attribute

		/// <summary>
		/// Restarted on every construction; elapsed time covers only the current run, and earlier
		/// runs enter through the prior total time.
		/// </summary>
		private readonly System.Diagnostics.Stopwatch stopwatch;
		private readonly SolvaTra.Outlook.Components.Indexing.Entities.IndexingProgress progress;
		private int priorTotalTime;

		#endregion
		#region Constructors

		/// <summary>
		/// Initiates a new Stopwatch object
		/// </summary>
		public IndexingTimer(SolvaTra.Outlook.Components.Indexing.Entities.IndexingProgress progress)
		{
			this.progress = progress;
            // Taken from the progress before the stopwatch starts, so totals add this run's time
            // to what earlier runs saved.
            this.SetPriorTotalTime(progress.TotalTime);

			stopwatch = System.Diagnostics.Stopwatch.StartNew();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns IndexingProgress
		/// </summary>
		public SolvaTra.Outlook.Components.Indexing.Entities.IndexingProgress GetProgress()
		{
			return this.progress;
		}

		/// <summary>
		/// Items indexed
		/// </summary>
		public int IndexedItems { get; set; } = 0;

		/// <summary>
		/// Saved time (from previous indexing)
		/// </summary>
        public int GetPriorTotalTime()
        {
            return this.priorTotalTime;
        }

		/// <summary>
		/// Sets the saved time (from previous indexing)
		/// </summary>
        public void SetPriorTotalTime(int totalTime)
        {
            this.priorTotalTime = totalTime;
        }

		/// <summary>
		/// Sleeped time
		/// </summary>
		public int SleepTime { get; set; } = 0;

		/// <summary>
		/// Waited time
		/// </summary>
		public int WaitTime { get; set; } = 0;

        /// <summary>
        /// Gets the elapsed time since the timer was created
        /// </summary>
        public long GetElapsedMilliseconds()
        {
            return stopwatch.ElapsedMilliseconds;
        }

		/// <summary>
		/// Gets the effective duration, i.e.
		/// elapsed time - SleepTime - WaitTime
		/// </summary>
		public long GetActiveTime()
		{
			// Sleep and wait are counted in milliseconds by the callers; if they report more than
			// has elapsed, the result goes negative.
			return this.GetElapsedMilliseconds() - this.SleepTime - this.WaitTime;
		}

		/// <summary>
		/// Gets the milliseconds spent per indexed item, not counting SleepTime
		/// </summary>
		public double GetMsPerItem()
		{
            // Wait time stays in this figure. With no indexed items the division gives infinity or
            // NaN rather than throwing.
            return (double)(GetElapsedMilliseconds() - this.SleepTime) / (double)IndexedItems;
		}

		/// <summary>
		/// Gets the sum of the saved time and the elapsed time
		/// </summary>
		public long GetTotalElapsed()
		{
            // Covers elapsed time since construction plus the saved time, pauses included.
            return this.GetPriorTotalTime() + stopwatch.ElapsedMilliseconds;
		}

		#endregion

		#region Public Events

		public void RecordIndexedItem()
		{
            IndexedItems++;
			// The local count covers this run only; the progress count carries the running total
			// across runs.
			this.progress.IndexedItems++;

		}

		public void AddWaitTime(int time)
		{
			WaitTime += time;
			this.progress.WaitTime += time;
		}

		public void AddSleepTime(int time)
		{
			SleepTime += time;
			this.progress.SleepTime += time;
		}

		public string FormatStatus() {
			// Layout is total-indexed|elapsed-sleep-wait, e.g. "120-45|9300-2000-150"; readers of
			// this string depend on that order.
			return string.Format("{0}-{1}|{2}-{3}-{4}",
					this.progress.TotalItems,
					this.progress.IndexedItems,
					this.GetTotalElapsed(),
					this.progress.SleepTime,
					this.progress.WaitTime
				);
		}

		public void UpdateProgressTotals()
		{
            // The cast to int overflows once a run's elapsed time passes about 24.8 days.
            this.progress.TotalTime = this.GetPriorTotalTime() + (int)stopwatch.ElapsedMilliseconds;
            // Adding 1 ms prevents division by zero at a total of 0; e.g. 45 items over 8999 ms
            // gives 45 / 9.0 = 5 items per second.
            this.progress.ItemsPerSec = this.progress.IndexedItems / ((this.progress.TotalTime + 1) / (double)1000);
		}

		#endregion

	}
}
