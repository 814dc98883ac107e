using System.Collections.ObjectModel;
using System.ComponentModel;

using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
    public class ActionTaskViewModel : BatchTaskDesigner.TaskViewModel
    {
        private readonly ObservableCollection<ActionTaskVariableViewModel> _variables = new ObservableCollection<ActionTaskVariableViewModel>();

        internal ActionTaskViewModel(ActionTask task, BatchTaskDesigner.IBatchTaskModelSelection taskSelection)
            : base(task, taskSelection)
        {
            LoadVariables();
        }

        internal ActionTaskViewModel(ActionTask task)
            : base(task)
        {
            LoadVariables();
        }

        internal ActionTaskViewModel(ActionTask task, bool defaultIsExpanded, BatchTaskDesigner.IBatchTaskModelSelection taskSelection)
            : base(task, defaultIsExpanded, taskSelection)
        {
            LoadVariables();
        }

        public ActionTask ActionTask
        {
            get { return (ActionTask)Task; }
        }

        /// <summary>
        /// The variables of the action's template with the values the task gives them.
        /// </summary>
        public ObservableCollection<ActionTaskVariableViewModel> Variables
        {
            get { return _variables; }
        }

        /// <summary>
        /// Takes the action, its title and variables from a preset; values of variables the preset
        /// has too are kept.
        /// </summary>
        public void LoadFrom(ActionTaskTemplateViewModel template)
        {
            ActionTask.CopySettingsFrom(template.TaskTemplate);
            LoadVariables();
            NotifyPropertyChanged("Title");
        }

        /// <summary>
        /// A view model of a copy of the task.
        /// </summary>
        public ActionTaskViewModel Clone()
        {
            return new ActionTaskViewModel((ActionTask)ActionTask.Clone());
        }

        private void LoadVariables()
        {
            _variables.Clear();
            foreach (ActionVariable variable in ActionTask.TaskTemplate.Variables)
            {
                _variables.Add(new ActionTaskVariableViewModel(ActionTask, variable));
            }
        }
    }

    /// <summary>
    /// One preset action a batch task can run.
    /// </summary>
    public class ActionTaskTemplateViewModel
    {
        public ActionTaskTemplateViewModel(ActionTaskTemplate template)
        {
            TaskTemplate = template;
        }

        public ActionTaskTemplate TaskTemplate { get; private set; }

        public string Title
        {
            get { return TaskTemplate.Title; }
        }
    }

    /// <summary>
    /// One variable of an action task; its value is kept in the task's variable values.
    /// </summary>
    public class ActionTaskVariableViewModel : INotifyPropertyChanged
    {
        private readonly ActionTask _task;
        private readonly ActionVariable _variable;

        public ActionTaskVariableViewModel(ActionTask task, ActionVariable variable)
        {
            _task = task;
            _variable = variable;
        }

        public string Name
        {
            get { return _variable.Name; }
        }

        public string Value
        {
            get
            {
                string value;
                return _task.VariableValues.TryGetValue(_variable.Name, out value) ? value : _variable.Value;
            }
            set
            {
                _task.VariableValues[_variable.Name] = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
