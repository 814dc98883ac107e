/*
 * Represents a batch task that runs a named action through the add-in, carrying its own copy of an
 * action template plus a map of variable values keyed by variable name. Templates are copied into
 * the task's single template instance rather than replacing it, and each copy prunes values whose
 * variable the new template lacks. UpdateTask refreshes the template from the add-in's factory,
 * RunTask hands the task to the add-in and records success or failure in the status, and
 * VariableToString formats the values for display.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    [Serializable]
    public class ActionTask : Task
    {

        /// <summary>
        /// Readonly: every template assignment loads fields into this one instance, so references
        /// handed out by TaskTemplate stay valid after updates.
        /// </summary>
        private readonly ActionTaskTemplate _taskTemplate = new ActionTaskTemplate(string.Empty, string.Empty, string.Empty, new ActionVariable[0]);

        public ActionTask(){ }
        
        public ActionTask(ActionTaskTemplate taskTemplate)
        {
            TaskTemplate = taskTemplate;
        }

        public string ActionName { get; set; }

        public Dictionary<string, string> VariableValues
        {
            get { return _variableValues; }
        }

        /// <summary>
        /// Values are kept apart from the template's variables so they survive template reloads,
        /// unless the new template drops that variable.
        /// </summary>
        private readonly Dictionary<string, string> _variableValues = new Dictionary<string, string>();

        protected override bool RunTask(BatchRunTaskParameter parameter)
        {
            bool success = true;
            try
            {
                // Any exception from the add-in is caught below, so the status ends as Failure
                // with its message and the method returns false instead of throwing.
                success = parameter.AddIn.RunActionTask(this);
                if (success) TaskStatus.TaskStatus = BatchUpload.TaskStatus.Success;
                else TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
            }
            catch(Exception ex)
            {
                TaskStatus.StatusMessage = ex.Message;
                TaskStatus.TaskStatus = BatchUpload.TaskStatus.Failure;
                success = false;
            }
            return success;
        }

        public override Task Clone()
        {
            ActionTask taskClone = new ActionTask();
            taskClone.CopySettingsFrom(this);
            CloneSubTasks(taskClone);
            return taskClone;
        }

        protected override void UpdateTask(TaskParameter taskParameter)
        {
            // Looks up the template matching this task and reloads from it, which also drops
            // values for variables it no longer defines.
            IActionTaskFactory factory = taskParameter.AddIn.GetActionTaskFactory();
            ActionTaskTemplate template = factory.FindTemplate(this);
            CopySettingsFrom(template);
        }
        public override string Title
        {
            get
            {
                // The title lives on the task's own template copy, so renaming a task leaves the
                // template it was loaded from untouched.
                return TaskTemplate.Title;
            }
            set
            {
                TaskTemplate.Title = value;
            }
        }

        public ActionTaskTemplate TaskTemplate
        {
            get { return _taskTemplate; }
            private set
            {
                // Copies the passed template's fields rather than storing it, then mirrors its
                // action name.
                _taskTemplate.LoadFrom(value);
                ActionName = _taskTemplate.ActionName;
            }
        }

        private void ResetTaskTemplate()
        {
            // Loads the shared fallback template's fields into this task's copy, so later title
            // changes do not edit the shared instance.
            TaskTemplate = ActionTaskTemplate.UnknownTaskTemplate;
        }

        public void CopySettingsFrom(ActionTask source)
        {
            if (source != null)
            {
                // Template first, because loading it prunes this task's existing values; the
                // source's values are then merged in, overwriting equal keys.
                CopySettingsFrom(source.TaskTemplate);
                CopyVariableValues(source.VariableValues);
            }
        }

        public void CopySettingsFrom(ActionTaskTemplate actionTemplate)
        {
            ActionName = actionTemplate.ActionName;
            TaskTemplate.LoadFrom(actionTemplate);
            // Pruning runs against the template just loaded, keeping only values whose name
            // FindVariable matches exactly.
            CleanVariableValues(actionTemplate);
        }

        private void CleanVariableValues(ActionTaskTemplate template)
        {
            if (template != null)
            {
                // Names are collected first and removed in a second loop because a Dictionary
                // cannot be modified while its keys are being enumerated.
                List<string> variablesToRemove = new List<string>();
                string name;
                foreach (string variableName in VariableValues.Keys)
                {
                    name = variableName;
                    if (template.FindVariable(name) == null)
                    {
                        variablesToRemove.Add(name);
                    }
                }

                foreach(string toRemove in variablesToRemove)
                {
                    name = toRemove;
                    VariableValues.Remove(name);
                }
            }
        }

        private void CopyVariableValues(Dictionary<string, string> variableCollection)
        {
            foreach (var variable in variableCollection)
            {
                VariableValues[variable.Key] = variable.Value;
            }
        }

        public static string VariableToString(ActionTask task, int length)
        {
            StringBuilder builder = new StringBuilder();
            string value;
            try
            {
                if (task != null)
                {
                    // Output follows the template's variable order; variables with no value or an
                    // empty value are skipped.
                    foreach (ActionVariable variable in task.TaskTemplate.Variables)
                    {
                        task.VariableValues.TryGetValue(variable.Name, out value);
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (value.Length > length)
                            {
                                value = value.Substring(0, length) + @"...";
                            }

                            // The separator argument is a comma only once the builder holds text.
                            // Example with length 5 and values "hello world" and "x":
                            // ('hello...','x').
                            builder.AppendFormat("{1}'{0}'", value, builder.Length > 0 ? "," : string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and whatever was built so far is still returned.
                AtlasEventLog.Write(ex);
            }

            string result = builder.ToString();
            // When no value was appended the result is an empty string, without parentheses.
            if (result.Length > 0) result = @"(" + result + @")";
            return result;
        }
    }
}
