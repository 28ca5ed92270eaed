using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common
{
    /// <summary>
    /// One named worker thread running queued actions in order. The queue holds at most queueSize
    /// actions; a caller queuing into a full queue waits for a free slot.
    /// </summary>
    public sealed class SolvaTraSingleThread
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _name;
        private readonly BlockingCollection<Action> _queue;
        private readonly object _idleSyncBlock = new object();
        private int _pendingCount;
        private Thread _thread;

        public SolvaTraSingleThread(string name, int queueSize)
        {
            _name = name;
            _queue = new BlockingCollection<Action>(Math.Max(1, queueSize));
        }

        public void Start()
        {
            _thread = new Thread(Run) { Name = _name, IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Lets the queued actions finish, then ends the thread.
        /// </summary>
        public void Stop()
        {
            if (!_queue.IsAddingCompleted)
            {
                _queue.CompleteAdding();
            }

            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
        }

        /// <summary>
        /// Queues the action and returns the milliseconds spent waiting for a free queue slot.
        /// </summary>
        public int InvokeAsync(Action action)
        {
            var watch = Stopwatch.StartNew();
            lock (_idleSyncBlock)
            {
                _pendingCount++;
            }

            try
            {
                _queue.Add(action);
            }
            catch
            {
                OnActionDone();
                throw;
            }

            return (int)watch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Runs the action on the worker thread and returns when it is done, rethrowing its
        /// exception.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                InvokeAsync(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (error != null)
            {
                throw new InvalidOperationException("Action failed on thread " + _name, error);
            }
        }

        /// <summary>
        /// Waits until every action queued so far has run.
        /// </summary>
        public void WaitForWorkToFinish()
        {
            lock (_idleSyncBlock)
            {
                while (_pendingCount > 0 && _thread != null && _thread.IsAlive && Thread.CurrentThread != _thread)
                {
                    Monitor.Wait(_idleSyncBlock, 1000);
                }
            }
        }

        private void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    _log.ErrorFormatEx("Action failed on thread [{0}]", ex, _name);
                }
                finally
                {
                    OnActionDone();
                }
            }
        }

        private void OnActionDone()
        {
            lock (_idleSyncBlock)
            {
                _pendingCount--;
                Monitor.PulseAll(_idleSyncBlock);
            }
        }
    }
}
