using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace CommonUI
{
    /// <summary>
    /// Runs an action on a worker thread while a modal wait form shows; returns what it threw, or null.
    /// </summary>
    public static class WaitFormHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Exception RunWithWaitForm(string text, Action action)
        {
            return Run(text, action, null, 0);
        }

        /// <summary>
        /// As RunWithWaitForm, with a Cancel button that cancels the handle and closes the form at once
        /// (the action keeps running until it sees IsCanceled). The form shows only if the action
        /// runs longer than showDelayMs.
        /// </summary>
        public static Exception RunWithCancelableWaitForm(string text, Action action, IOperationHandle operationHandle, int showDelayMs = 0)
        {
            return Run(text, action, operationHandle, showDelayMs);
        }

        private static Exception Run(string text, Action action, IOperationHandle operationHandle, int showDelayMs)
        {
            Exception error = null;
            var done = new ManualResetEvent(false);
            WaitForm form = null;
            var worker = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    _log.Warn("Action under wait form failed", ex);
                    error = ex;
                }
                finally
                {
                    done.Set();
                    var shown = form;
                    if (shown != null && !shown.IsDisposed && shown.IsHandleCreated)
                    {
                        try
                        {
                            shown.BeginInvoke(new MethodInvoker(shown.Close));
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
            }) { IsBackground = true, Name = "WaitForm" };
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();

            if (done.WaitOne(Math.Max(0, showDelayMs)))
            {
                return error;
            }

            using (form = new WaitForm(text, CommonUiUtils.GetProductName(), operationHandle))
            {
                form.Shown += (s, e) =>
                {
                    if (done.WaitOne(0))
                    {
                        form.Close();
                    }
                };
                form.ShowDialog(Form.ActiveForm);
            }
            form = null;
            if (operationHandle == null || !operationHandle.IsCanceled)
            {
                done.WaitOne();
            }
            return error;
        }
    }
}
