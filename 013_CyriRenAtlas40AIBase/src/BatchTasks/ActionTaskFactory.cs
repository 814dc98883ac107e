namespace CyriRen.Atlas40.AIBase.BatchTasks
{
    using System.Collections.Generic;

    using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

    /// <summary>
    /// Action task factory
    /// </summary>
    public class ActionTaskFactory : IActionTaskFactory
    {
        /// <summary>
        /// List of supported template
        /// </summary>
        private readonly List<ActionTaskTemplate> _supportedActions;

        /// <summary>
        /// Initializes a new instance of the ActionTaskFactory class.
        /// </summary>
        public ActionTaskFactory()
        {
            this._supportedActions = new List<ActionTaskTemplate>();
        }

        /// <summary>
        /// Adds the supported action.
        /// </summary>
        /// <param name="action">The action.</param>
        public void AddSupportedAction(ActionTaskTemplate action)
        {
            // Nulls and duplicates are accepted without checks.
            this._supportedActions.Add(action);
        }

        /// <summary>
        /// Gets the supported tasks.
        /// </summary>
        /// <returns>List of supported tasks</returns>
        public List<ActionTaskTemplate> GetSupportedTasks()
        {
            // Returns a copy, so callers that add to or remove from the result leave the registry
            // unchanged.
            return new List<ActionTaskTemplate>(this._supportedActions);
        }

        /// <summary>
        /// Finds the template.
        /// </summary>
        /// <param name="actionTask">The action task.</param>
        /// <returns>Template that matches</returns>
        public ActionTaskTemplate FindTemplate(ActionTask actionTask)
        {
            // A null task or an empty action name skips the search and gets the unknown-task
            // template.
            if (actionTask != null && !string.IsNullOrEmpty(actionTask.ActionName))
            {
                string action = actionTask.ActionName;
                // The first template added with a matching name wins, so a later duplicate
                // registration never takes effect.
                foreach (ActionTaskTemplate template in this.GetSupportedTasks())
                {
                    // Comparison is case-sensitive and ordinal. A template with a null ActionName,
                    // or a null entry in the list, throws here.
                    if (template.ActionName.Equals(action))
                    {
                        return template;
                    }
                }
            }

            return ActionTaskTemplate.UnknownTaskTemplate;
        }
    }
}
