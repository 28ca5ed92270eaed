/*
 * Collects named startup actions until ExecuteInitialization is called, then runs them in
 * registration order through OutlookContext.Context.InvokeFormAsync, letting pending UI messages
 * be processed after each one. The lock on m_initActions guards the started flag, so the list is
 * fixed once execution starts. Later AddInitOnOutlookAction calls dispatch their action directly
 * instead of queueing it. A failing action is logged and does not stop the rest, and
 * IsInitializationComplete turns true only after the whole list has been walked.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common
{
    /// <summary>
    /// Handle the execution of the initialization of Outlook extension
    /// </summary>
    public static class OutlookInitializeExecuter
    {
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set once, under the lock, by ExecuteInitialization. From then on, nothing is added to
        /// the list.
        /// </summary>
        private static bool m_isExecutionStarted;
        /// <summary>
        /// Set after the last queued action has run, whether or not every action succeeded. It
        /// backs IsInitializationComplete.
        /// </summary>
        private static bool m_isFirstStartStateExecuted;
        /// <summary>
        /// Queued actions with their names, kept in insertion order; duplicate names are allowed.
        /// The list also serves as the lock object.
        /// </summary>
        private static readonly List<KeyValuePair<string, Action>> m_initActions = new List<KeyValuePair<string, Action>>();


        /// <summary>
        /// Gets a value indicating whether is initialization complete.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if is initialization complete; otherwise, <c>false</c>.
        /// </value>
        public static bool IsInitializationComplete
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_isFirstStartStateExecuted; }
        }

        /// <summary>
        /// Adds the init on outlook action.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="action">The action.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AddInitOnOutlookAction(string name, Action action)
        {
            ArgChecker.AssertArgNotNullOrEmpty(name, "name");
            ArgChecker.AssertArgNotNull(action, "action");

            // The flag is read without the lock. After start, the action is dispatched on its own
            // and never enters the list or the logged loop. If start happens between this check
            // and the lock, AddInitializeActionImpl throws InvalidOperationException instead.
            if (m_isExecutionStarted)
                OutlookContext.Context.InvokeFormAsync(action);
            else
            {
                AddInitializeActionImpl(m_initActions, name, action);
            }
        }

        /// <summary>
        /// Executes the initialization.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ExecuteInitialization()
        {
            lock (m_initActions)
            {
                if (m_isExecutionStarted)
                {
                    // A second call throws rather than running the queued actions again.
                    throw new InvalidOperationException("Second call to ExecuteInitialization");
                }
                m_isExecutionStarted = true;
            }

            // Only posts the run. This method returns before any queued action executes.
            OutlookContext.Context.InvokeFormAsync(ExecuteInitializationImpl);
        }

        #region private members

        /// <summary>
        /// Adds the initialize action impl.
        /// </summary>
        /// <param name="initActionsList">The init action.</param>
        /// <param name="name">The name.</param>
        /// <param name="action">The action.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AddInitializeActionImpl(IList<KeyValuePair<string, Action>> initActionsList, string name,
                                                    Action action)
        {
            lock (m_initActions)
            {
                if (m_isExecutionStarted)
                {
                    throw new InvalidOperationException(
                        "No add of init action allowed when init run already started");
                }
                initActionsList.Add(new KeyValuePair<string, Action>(name, action));
            }
        }

        /// <summary>
        /// Executes the initialization impl.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ExecuteInitializationImpl()
        {
            using (NDC.Push("ExecOutlookInit"))
            using (var initOdc = new ODC("ExecOutlookInit"))
            {
                LOG.InfoFormat("Start Outlook Initialization... [Count: {0}]", m_initActions.Count);

                // The list is iterated without the lock. It cannot change here, because adds are
                // rejected once the started flag is set.
                foreach (var initActionItem in m_initActions)
                {
                    using (var actionOdc = new ODC("InitAction", initActionItem.Key))
                    {
                        // The scope is marked successful only when the action returns normally. A
                        // thrown exception is logged with the action's name and the loop moves on
                        // to the next action.
                        try
                        {
                            LOG.InfoFormat("Init outlook action... [{0}]", initActionItem.Key);
                            initActionItem.Value();
                            actionOdc.Successful = true;
                        }
                        catch (Exception ex)
                        {
                            LOG.ErrorFormatEx("Exception in init outlook action [{0}]", ex, initActionItem.Key);
                        }
                    }

                    // Let outlook UI complete request before next actions

                    Application.DoEvents();
                }

                m_isFirstStartStateExecuted = true;
                initOdc.Successful = true;
            }
        }

        #endregion
    }
}
