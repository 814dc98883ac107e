/*
 * Describes an action that a batch task can run: its name, display title and description, and an
 * ordered list of named variables. ActionVariable supplies fallbacks so Label, Description and
 * Value are usable when unset. LoadFrom copies one template into another, which ActionTask relies
 * on to keep its own template instance, and FindVariable is the lookup used to prune and format
 * variable values.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    [Serializable]
    public class ActionVariable
    {
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Label
        {
            // Falls back to Name when the label is null or empty.
            get { return !string.IsNullOrEmpty(_label) ? _label : Name; }
            set { _label = value; }
        }
        public string Description
        {
            get { return _description ?? string.Empty; }
            set { _description = value; }
        }

        public string Value
        {
            get { return _value ?? string.Empty; }
            set { _value = value; }
        }

        private string _name;
        private string _label;
        private string _description;
        private string _value;

        public ActionVariable(string name)
        {
            Name = name;
        }

        public ActionVariable(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class ActionTaskTemplate
    {
        public const string DisplayActionName = "Display";
        public const string InsertActionName = "Inserts";
        public const string RefreshActionName = "Refresh";
        private List<ActionVariable> _variables;

        public string ActionName { get; set; }

        public ActionTaskTemplate(string actionName, string title, string description, params  ActionVariable[] variables)
        {
            ActionName = actionName;
            Title = title;
            Description = description;
            BuildVariables(variables);
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public List<ActionVariable> Variables
        {
            get
            {
                // Created on first access, so Variables never returns null.
                if (_variables == null) 
                {
                    _variables = new List<ActionVariable>();
                }
                return _variables;
            }
        }

        public void AddNewField(ActionVariable entry)
        {
            Variables.Add(entry);
        }

        public void BuildVariables(IEnumerable<ActionVariable> variables)
        {
            // Clears before copying, so the source must be a different list; passing this
            // template's own Variables would leave it empty.
            Variables.Clear();
            foreach (ActionVariable variable in variables)
            {
                Variables.Add(variable);
            }
        }

        public void LoadFrom(ActionTaskTemplate taskTemplate)
        {
            ActionName = taskTemplate.ActionName;
            Title = taskTemplate.Title;
            Description = taskTemplate.Description;
            // The list is new but its ActionVariable objects are the source's own, so edits to a
            // variable show in both templates.
            BuildVariables(taskTemplate.Variables);
        }
        private static ActionTaskTemplate _unknownTask;
        public static ActionTaskTemplate UnknownTaskTemplate
        {
            get
            {
                // Built once on first access, with no variables, and then reused by every caller.
                if (_unknownTask == null) _unknownTask = new ActionTaskTemplate("Unknown", @"@LBL94", @"@LBL94");
                return _unknownTask;
            }
        }

        public ActionVariable FindVariable(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                foreach (ActionVariable variable in Variables)
                {
                    // Matches by case-sensitive ordinal equality; null entries, unnamed entries
                    // and a null or empty name all yield null rather than an error.
                    if (variable != null && !string.IsNullOrEmpty(variable.Name) &&
                        variable.Name.Equals(name))
                    {
                            return variable;
                    }
                }
            }
            return null;
        }
    }
}
