/*
 * Wraps one stored document parameter as a row in the parameters pane. Name reads and writes the
 * underlying parameter directly, while Value is held locally and pushed to the parent pane, which
 * saves it whenever it changes. The commands forward delete, rename, edit and value-update
 * requests to the parent pane. IsInRenameMode and IsEditing are view flags for the row's display
 * state.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters
{
    public class ParameterViewModel : ViewModelBase
    {
        private object _value;
        private bool _isInRenameMode;
        private bool _isEditing;

        public ParametersPaneViewModel Parent { get; private set; }

        public DocumentParameter Parameter { get; set; }
        /// <summary>
        /// There is no local copy: setting Name changes the stored DocumentParameter object at once
        /// and then raises the notification.
        /// </summary>
        public string Name
        {
            get { return Parameter.Name; }
            set
            {
                Parameter.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public ParameterViewModel(DocumentParameter parameter, ParametersPaneViewModel parent)
        {
            // Parent is assigned before Value. When the parameter has a non-null value and a
            // parent is given, the Value assignment already reaches Parent.OnParameterValueChanged
            // and saves it.
            Parent = parent;
            Parameter = parameter;
            Value = parameter.Value;
        }

        public object Value
        {
            // A null value is replaced by an empty string on first read, so bindings never see
            // null. This assignment raises no change notification.
            get { return _value ?? (_value = string.Empty); }
            set
            {
                // Only a real change (Set returned true) reaches the parent, and only when a
                // parent exists, as for rows the pane creates.
                if (Set(() => Value, ref _value, value) && Parent != null)
                {
                    Parent.OnParameterValueChanged(this);
                }
            }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Parent.OnDeleteParameter(this);
                });
            }
        }

        public RelayCommand<string> UpdateValueCommand
        {
            get
            {
                // The string argument is ignored; the parent saves the row's current Value.
                return new RelayCommand<string>(value =>
                {
                    Parent.OnParameterValueChanged(this);
                });
            }
        }
        
        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { Set(() => IsInRenameMode, ref _isInRenameMode, value); }
        }

        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsInRenameMode = true;
                });
            }
        }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(name =>
                {
                    Parent.OnRenameParameter(this, name);
                });
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        public RelayCommand EditCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (Parent != null)
                    {
                        Parent.OnEditParameter(this);
                    }
                });
            }
        }
    }
}
