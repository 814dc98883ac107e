/*
 * Backs a modal editor for one document parameter at a time. It copies the parameter's name and
 * value into its own editable properties, lists the titles of queries and tasks that use the
 * parameter, and steps forward or back through a shared parameter list. Saving writes the edited
 * value back to the parameter, hands it to the callback to store, renames it through the callback
 * when the name differs, and then runs the optional on-save action. The list passed in is the one
 * the caller displays, so the IsEditing flag set here marks the row being edited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters
{
    public class EditParameterViewModel : ViewModelBase
    {
        private string _name;
        private object _value;

        private readonly ObservableCollection<string> _usedByTitles = new ObservableCollection<string>();

        public EditParameterViewModel(IEditParameterCallback callback, ParameterViewModel parameter, Action onSaveCallback, IList<ParameterViewModel> parameters)
        {
            Callback = callback;
            OnSaveCallback = onSaveCallback;
            Parameters = parameters;
            LoadParameter(parameter);
        }

        /// <summary>
        /// Clears old usages and every IsEditing flag before switching, so at most one parameter in
        /// the list stays flagged. The edit fields start from the parameter's current name and
        /// value.
        /// </summary>
        private void LoadParameter(ParameterViewModel parameter)
        {
            UsedByTitles.Clear();

            ResetEditingFlags(Parameters);
            Parameter = parameter;
            Parameter.IsEditing = true;
            Name = parameter.Name;
            Value = parameter.Value;

            FindUsages();
        }

        /// <summary>
        /// The pane also calls this when the popup closes, which clears every flag.
        /// </summary>
        public static void ResetEditingFlags(IList<ParameterViewModel> parameters)
        {
            foreach (var parameter in parameters)
            {
                parameter.IsEditing = false;
            }
        }

        private IEditParameterCallback Callback { get; set; }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The index arithmetic relies on the can-execute check below. The command is
                    // disabled on the last item, so IndexOf + 1 stays in range.
                    var next = Parameters[Parameters.IndexOf(Parameter) + 1];
                    LoadParameter(next);

                }, () => Parameters.LastOrDefault() != Parameter);
            }
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Mirror of NextCommand. It is disabled on the first item, so IndexOf - 1 is
                    // not negative.
                    var next = Parameters[Parameters.IndexOf(Parameter) - 1];
                    LoadParameter(next);

                }, () => Parameters.FirstOrDefault() != Parameter);
            }
        }

        public ParameterViewModel Parameter { get; set; }
        private Action OnSaveCallback { get; set; }
        private IList<ParameterViewModel> Parameters { get; set; }

        public static EditParameterViewModel Sample
        {
            get
            {
                try
                {
                    // Design-time instance built with a null callback, so FindUsages returns
                    // before touching the add-in.
                    var parameter = new ParameterViewModel(new DocumentParameter() { Name = "MyParam", Value = "100" }, null);

                    return new EditParameterViewModel(null, parameter, null,
                        new List<ParameterViewModel>() { parameter });
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set { Set(() => Name, ref _name, value); }
        }

        public object Value
        {
            get { return _value; }
            set { Set(() => Value, ref _value, value); }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                // Save is enabled when the name is unchanged, or when the callback accepts the new
                // name. For the pane, that means a name that is non-empty, differs ignoring case,
                // and matches no existing name exactly.
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Writing Parameter.Value goes through ParameterViewModel's setter, which
                        // already saves through its parent when the value changed and a parent is
                        // set. The callback save below runs in every case.
                        Parameter.Value = Value;

                        Callback.SaveParameter(Parameter);

                        // Runs only when the edited name differs from the parameter's current one.
                        // The rename itself is left to the callback.
                        if (IsNameChanged)
                        {
                            Callback.OnRenameParameter(Parameter, Name);
                        }

                        // The pane passes the popup's close action here, so a successful save
                        // closes the editor.
                        if (OnSaveCallback != null)
                        {
                            OnSaveCallback();
                        }
                    }
                    catch (Exception e)
                    {
                        Callback.Atlas.ShowErrorMessage("Failed to save parameter", e);
                    }

                }, () => IsNameChanged == false || Callback.CanRenameParameter(Parameter, Name));
            }
        }

        private bool IsNameChanged
        {
            // The comparison is case-sensitive, so editing 'Rate' to 'rate' counts as a change.
            // The pane's CanRenameParameter then rejects it, which disables Save.
            get { return Parameter.Name.Equals(Name) == false; }
        }

        public ObservableCollection<string> UsedByTitles
        {
            get { return _usedByTitles; }
        }

        private void FindUsages()
        {
            // The design-time sample has no callback, so no usages are looked up.
            if (Callback == null)
            {
                return;
            }

            var queryManager = Callback.Atlas.AtlasAddIn.DocumentQueryManager;
            // Searches by the underlying document parameter's stored name, not by the edited Name.
            var parameterName = Parameter.Parameter.Name;

            // Null usages are dropped. Client queries show their content-control title, upload
            // queries and batch tasks show their title, and anything else shows its ToString.
            var usedByTitles = FindReferenceUsage.FindUsages(queryManager, parameterName)
                .Where(item => item != null)
                .Select(item => item is ClientQuery 
                    ? ((ClientQuery)item).ContentControlTitle 
                    : item is UploadQuery 
                        ? ((UploadQuery)item).Title 
                        : item is BatchTask 
                            ? ((BatchTask)item).Title 
                            : item.ToString());

            UsedByTitles.Clear();
            UsedByTitles.AddRange(usedByTitles);
        }
    }
}
