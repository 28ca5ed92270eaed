/*
 * Tracks one indexing run's own counters and elapsed time while adding every increment to a shared
 * overall IndexingProgress. The overall total time is built from the time stored at construction
 * plus this run's stopwatch. Sleep and wait totals are kept separately so they can be taken out of
 * the elapsed time.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SolvaTra.Outlook.Components.Indexing.Entities
{
	internal sealed class CurrentIndexingProgress
	{
		private readonly IndexingProgress _totalProgress;

		private readonly Stopwatch _stopwatch;



		[MethodImpl(MethodImplOptions.NoInlining)]
		public CurrentIndexingProgress(IndexingProgress totalProgress)
		{
			_totalProgress = totalProgress;
			// Captured once: Update later writes StartTotalTime plus elapsed back to TotalTime, so
			// re-reading TotalTime there would add the run time twice.
			StartTotalTime = totalProgress.TotalTime;
			_stopwatch = Stopwatch.StartNew();
		}



		public IndexingProgress TotalProgress
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _totalProgress; }
		}

		public int IndexedItems { 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; }

		public int StartTotalTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		public int SleepTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public int WaitTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		public long IndexTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _stopwatch.ElapsedMilliseconds; }
		}

		public long ActualIndexTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return IndexTime - SleepTime - WaitTime; }
		}

		public double ActualItemIndexTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return (IndexTime - SleepTime)/(double)IndexedItems; }
		}

		public long TotalIndexTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return StartTotalTime + _stopwatch.ElapsedMilliseconds; }
		}



		[MethodImpl(MethodImplOptions.NoInlining)]
		public void IncrementIndexedCount()
		{
			IndexedItems++;
			_totalProgress.IndexedItems++;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddWaitTime(int waitTime)
		{
			WaitTime += waitTime;
			_totalProgress.WaitTime += waitTime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddSleepTime(int sleepTime)
		{
			SleepTime += sleepTime;
			_totalProgress.SleepTime += sleepTime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetIndexDataStr()
		{
			// Produces "total-indexed|time-sleep-wait", e.g. "1000-250|60000-500-200".
			return string.Format("{0}-{1}|{2}-{3}-{4}", _totalProgress.TotalItems, _totalProgress.IndexedItems, TotalIndexTime, _totalProgress.SleepTime, _totalProgress.WaitTime);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Update()
		{
			_totalProgress.TotalTime = StartTotalTime + (int)_stopwatch.ElapsedMilliseconds;
			// The +1 keeps the divisor above zero at the start; 500 items with TotalTime 9999
			// gives 500 / 10.0 = 50 per second.
			_totalProgress.ItemsPerSec = _totalProgress.IndexedItems/((_totalProgress.TotalTime + 1)/1000.0);
		}
	}
}
