using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.AIBase.BatchTasks
{
    /// <summary>
    /// Holds the actions that batch action tasks can be dispatched to, matched by action name.
    /// </summary>
    public class ActionTaskPatterns
    {
        internal class PatternAction
        {
            private readonly string _actionName;

            private readonly ActionDelegate _action;

            public string ActionName
            {
                get { return _actionName; }
            }

            public ActionDelegate Action
            {
                get { return _action; }
            }

            public PatternAction(string actionName, ActionDelegate action)
            {
                this._actionName = actionName;
                _action = action;
            }

            /// <summary>
            /// Returns true only when the name matches, even if the action then fails or throws, so
            /// the caller stops at the first match either way.
            /// </summary>
            public bool MatchRun(ActionTask task, out bool runResult)
            {
                bool foundAction = false;
                runResult = false;
                if (task != null)
                {
                    string taskActionName = task.ActionName;
                    if (!string.IsNullOrEmpty(taskActionName))
                    {
                        try
                        {
                            // Exact, case-sensitive ordinal comparison; a null registered name
                            // throws here and is caught below as a failure.
                            if (ActionName.Equals(taskActionName))
                            {
                                foundAction = true;
                                runResult = Action(task);
                            }
                            else
                            {
                                runResult = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            runResult = false;
                            task.TaskStatus.StatusMessage = ex.Message;
                        }
                    }
                }
                return foundAction;
            }
        }
        
        public delegate bool ActionDelegate(ActionTask task);

        /// <summary>
        /// Ordered list of actions that can be carried out
        /// </summary>
        private readonly List<PatternAction> _patternActions = new List<PatternAction>();


        /// <summary>
        /// Runs the action tasks by dispatching to managed action methods. The list of 
        /// supported actions is registered through AddPatternAction and 
        /// is extensible through the AddInBase class, giving the ability to add product-specific actions
        /// </summary>
        /// <param name="actionTask">Action Task</param>
        /// <param name="addIn">AddIn performing the task</param>
        /// <returns>True on success, false on error.</returns>
        public bool RunActionTask(ActionTask actionTask, AddInBase addIn)
        {
            bool runResult = false;
            bool actionFound = false;
            try
            {
                // Actions are tried in registration order, so the earliest registered action with
                // a given name wins and later duplicates never run.
                foreach (PatternAction patternAction in _patternActions)
                {
                    if (patternAction.MatchRun(actionTask, out runResult))
                    {
                        actionFound = true;
                        break;
                    }
                }

                // Also reached for a null task or an empty action name, since no action matches
                // then.
                if (!actionFound)
                {
                    // A null actionTask reaches this line and throws, which the handler below
                    // logs.
                    actionTask.TaskStatus.StatusMessage = "Action not supported.";
                    runResult = false;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Run action task failed", ex);
                runResult = false;
            }

            return runResult;
        }

        /// <summary>
        /// Duplicate names are accepted; only the first one registered is ever used.
        /// </summary>
        public void AddPatternAction(string actionName, ActionDelegate action)
        {
            _patternActions.Add(new PatternAction(actionName, action));
        }
    }
}
