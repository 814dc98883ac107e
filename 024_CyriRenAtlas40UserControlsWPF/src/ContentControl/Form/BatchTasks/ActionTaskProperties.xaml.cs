/*
 * Code-behind for a window that edits an action task. The constructor fills a preset list from the
 * factory's supported templates and wraps a new ActionTask, seeded from the caller's task, in an
 * ActionTaskViewModel. It binds the window to itself so the XAML reaches Action and
 * SelectedVariable. Choosing a preset loads its template into Action, Apply raises
 * OnChangesApplied, and Escape closes the window; load and apply errors are logged and shown under
 * the localized title.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BatchTaskDesigner;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.BatchTasks
{
    /// <summary>
    /// Interaction logic for ActionTaskProperties.xaml
    /// </summary>
    public partial class ActionTaskProperties : frmBase, System.ComponentModel.INotifyPropertyChanged
    {
        public static string STR_TITLE_ID;
        public static string STR_PRESET_ID;
        public static string STR_APPLY_ID;

        public static string STR_TITLE;
        public static string STR_PRESET;
        public static string STR_APPLY;

        readonly IActionTaskFactory _actionsFactory;
        readonly ActionTaskViewModel _action;

        ActionTaskVariableViewModel _selectedVariable;

        /// <summary>
        /// Runs once per type. The English literals are replaced by the labels GetLabels returns
        /// for the IDs, and the dictionary indexer throws if any ID is missing, which makes the
        /// type fail to initialize.
        /// </summary>
        static ActionTaskProperties()
        {
            STR_TITLE_ID = "@LBL56";
            STR_PRESET_ID = "@LBL151";
            STR_APPLY_ID = "@LBL109";

            STR_TITLE = "Action Task";
            STR_PRESET = "Presets";
            STR_APPLY = "Apply";

            Dictionary<string, string> localidLables = AtlasLabelResource.GetLabels(new List<string>() {
                STR_TITLE_ID,
                STR_PRESET_ID,
                STR_APPLY_ID});
            STR_TITLE = localidLables[STR_TITLE_ID];
            STR_PRESET = localidLables[STR_PRESET_ID];
            STR_APPLY = localidLables[STR_APPLY_ID];

        }

        public ActionTaskViewModel Action
        {
            get { return _action; }
        }

        public ActionTaskProperties()
            : this(null, null, null) { }

        public ActionTaskProperties(ActionTask actionTask, AtlasUserControlBase host, IActionTaskFactory actionsFactory)
            : base(host)
        {
            _actionsFactory = actionsFactory;
            InitializeComponent();

            Location();
            // The _supportedTasks field initializer runs before this body, so Initialize fills a
            // live collection that then becomes the menu's ItemsSource.
            Initialize(_actionsFactory, _supportedTasks);
            miPresets.ItemsSource = _supportedTasks;

            // Action edits a new ActionTask that takes its settings from actionTask through
            // CopySettingsFrom, not the caller's instance itself.
            var current = new ActionTask();
            current.CopySettingsFrom(actionTask);

            // The factory result is cast, so it must produce an ActionTaskViewModel for an
            // ActionTask or this throws InvalidCastException.
            _action = (ActionTaskViewModel)BatchTaskViewModelFactory.Create(current);
            this.DataContext = this;

            miPresets.DisplayMemberPath = "Title";

        }

        public ActionTaskVariableViewModel SelectedVariable
        {
            get
            {
                return _selectedVariable;
            }

            set
            {
                _selectedVariable = value;
                NotifyPropertyChanged("SelectedVariable");
            }
        }

        private readonly ObservableCollection<ActionTaskTemplateViewModel> _supportedTasks = new ObservableCollection<ActionTaskTemplateViewModel>();

        /// <summary>
        /// Clearing first means a repeated call replaces the presets instead of duplicating them; a
        /// null factory leaves the list empty.
        /// </summary>
        static void Initialize(IActionTaskFactory actionsFactory, ObservableCollection<ActionTaskTemplateViewModel> supportedTasks)
        {
            supportedTasks.Clear();
            if (actionsFactory == null)
            {
                return;
            }
            List<ActionTaskTemplate> actionTemplates = actionsFactory.GetSupportedTasks();
            foreach (var actionTemplate in actionTemplates)
            {
                supportedTasks.Add(new ActionTaskTemplateViewModel(actionTemplate));
            }
        }


        /// <summary>
        /// Selects the list row whose item is the focused element's DataContext, so focusing an
        /// editor inside a row makes that variable the selection.
        /// </summary>
        private void Event_VariableGridFocused(object sender, RoutedEventArgs e)
        {
            lstActionVariables.SelectedItem = ((FrameworkElement)sender).DataContext;
        }

        private void Event_LoadAction(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender's DataContext must be a preset template view model; any other type
                // throws and lands in the catch, as does a failure inside LoadFrom.
                var taskTempate = (ActionTaskTemplateViewModel)((FrameworkElement)sender).DataContext;
                Action.LoadFrom(taskTempate);
                e.Handled = true;
            }
            catch (Exception err)
            {
                ReportException("Load action failed", err);
            }
        }


        static void ReportException(string message, Exception exception)
        {
            AtlasEventLog.Write(message, exception);
            MessageBox.Show(exception.Message, STR_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand);
        } 

        #region "OnChangesApplied"
        public event EventHandler<EventArgs<ActionTask>> OnChangesApplied;

        private void Event_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
        #endregion


        private void Event_Apply(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no subscribers Apply does nothing, and in either case the window stays
                // open.
                if (Action != null && OnChangesApplied != null)
                {
                    // Handlers receive the ActionTask of a clone of Action, not the view model the
                    // window keeps editing.
                    OnChangesApplied(this, new EventArgs<ActionTask>(Action.Clone().ActionTask));
                }
            }
            catch (Exception err)
            {
                ReportException("Apply changes failed", err);
            }
        }

        #region "OnPropertyChanged"
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged( string prop )
        {
            if( PropertyChanged != null )
            PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( prop ) );
        }
        #endregion
    }

}
