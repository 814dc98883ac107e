/*
 * Drives the designer's main window through commands and Messenger tokens, keeping the current
 * ProjectProperties and the loaded label list that other views reach only by messages. Opening a
 * file or finishing the new-project wizard sets that project and broadcasts its lists to their
 * views, while saving goes the other way and asks those views for their current lists by callback
 * before writing. Save As and Preferences need a current project, and Save, Build and Publish also
 * need its file name. Log and output text arrive as messages and collect in LogsList and Output,
 * and exceptions are turned into log lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
            // New builds nothing here; it sends this view-model under CreateNewProjectView, and
            // the finished project comes back later through the CloseNewProjectView registration
            // below.
            NewCommand = new RelayCommand(() => 
                Messenger.Default.Send(this, Constants.MessageToken.CreateNewProjectView));
            // The open dialog is asked for with a callback; the file name it hands back drives the
            // load.
            OpenCommand = new RelayCommand(() => Messenger.Default.Send(
                new NotificationMessageAction<string>(null, 
                filename =>
                    {
                        // The field is overwritten before the null check, so a null load also
                        // leaves no current project.
                        _projectProperties = DataAccess.LoadProjectProperties(filename);
                        if (_projectProperties != null)
                        {
                            // Storing the name is what satisfies the file-name checks on Save,
                            // Build and Publish, and Save then writes back to the file just
                            // opened.
                            _projectProperties.AtlasProjectFileName = filename;
                            // Each list goes out on its own token so each receiving view loads
                            // only its part: enums first, then inherited types, then entities.
                            Messenger.Default.Send(_projectProperties.EnumDefinitionList,
                                Constants.MessageToken.LoadEnumList);
                            Messenger.Default.Send(_projectProperties.InheritedTypeList,
                                Constants.MessageToken.LoadInheritedTypeList);
                            Messenger.Default.Send(_projectProperties.EntityDefinitionList,
                                Constants.MessageToken.LoadEntityList);
                            LogsList.Add(_projectProperties.AtlasProjectFileName + " loaded");

                            // Labels are reloaded only when a location is set; otherwise
                            // _labelsList keeps whatever it held before.
                            if (!string.IsNullOrEmpty(_projectProperties.LabelsLocation))
                                _labelsList = DataAccess.LoadLabels(_projectProperties.LabelsLocation);
                        }
                    }), Constants.MessageToken.CreateOpenAtlasProjectFileDialog));
            // Save As overwrites the project's file name before saving, so a later Save writes to
            // the new file; unlike Save it needs a project but no existing file name.
            SaveAsCommand = new RelayCommand(
                () => Messenger.Default.Send(new NotificationMessageAction<string>(null,
                    filename =>
                    {
                        _projectProperties.AtlasProjectFileName = filename;
                        SaveProject(_projectProperties);
                    }), Constants.MessageToken.CreateSaveFileDialog), () => _projectProperties != null);
            SaveCommand = new RelayCommand(() => SaveProject(_projectProperties), 
                () => _projectProperties != null && !string.IsNullOrEmpty(_projectProperties.AtlasProjectFileName));
            ExitCommand = new RelayCommand(() => Messenger.Default.Send(string.Empty, Constants.MessageToken.ExitApplicationCommand));
            PreferencesCommand = new RelayCommand(() => Messenger.Default.Send(_projectProperties, Constants.MessageToken.CreatePreferencesView),
                () => _projectProperties != null);
            BuildCommand = new RelayCommand(() => ProjectBuild(),
                () => _projectProperties != null && !string.IsNullOrEmpty(_projectProperties.AtlasProjectFileName));
            PublishCommand = new RelayCommand(() => Messenger.Default.Send(_projectProperties, Constants.MessageToken.CreatePublishView),
                () => _projectProperties != null &&  !string.IsNullOrEmpty(_projectProperties.AtlasProjectFileName));

            // The wizard's finished project becomes the current one; only its entity list is
            // broadcast here, not its enum or inherited-type lists.
            Messenger.Default.Register<ProjectProperties>(this,
                Constants.MessageToken.CloseNewProjectView, projectProperties =>
                {
                    // This is the project properties generated when the user completes 
                    // the new project wizard. Pass this along to the entity view controller
                    // to generate a clean view.
                    _projectProperties = projectProperties;
                    Messenger.Default.Send(projectProperties.EntityDefinitionList, Constants.MessageToken.LoadEntityList);

                    if (!string.IsNullOrEmpty(_projectProperties.LabelsLocation))
                        _labelsList = DataAccess.LoadLabels(_projectProperties.LabelsLocation);
                });

            // After the preferences dialog closes, labels are reloaded from the held project's
            // LabelsLocation.
            Messenger.Default.Register<ProjectProperties>(this,
                Constants.MessageToken.ClosePreferencesView, projectProperties => 
                {
                    if (!string.IsNullOrEmpty(_projectProperties.LabelsLocation))
                        _labelsList = DataAccess.LoadLabels(_projectProperties.LabelsLocation);
                });

            Messenger.Default.Register<List<string>>(this, 
                Constants.MessageToken.AppendToLogs, msgList =>
                {
                    // Each message is appended in the order it appears in the list.
                    foreach (var msg in msgList)
                    {
                        LogsList.Add(msg);
                    }
                });
            Messenger.Default.Register<string>(this,
                Constants.MessageToken.AppendToOutput, msg =>
                {
                    // Each message is prefixed with a newline, so while Output is null, "A" then
                    // "B" gives a newline, "A", a newline, "B".
                    Output += System.Environment.NewLine + msg;
                });

            // An exception becomes one log line through AppendToLogs, using its stack trace when
            // the message is empty.
            Messenger.Default.Register<Exception>(this,
                Constants.MessageToken.Exception, ex => 
                { Messenger.Default.Send(new List<string> { string.IsNullOrEmpty(ex.Message) ? ex.StackTrace : ex.Message}, Constants.MessageToken.AppendToLogs); });

            // Callers get the held label list itself through their callback, an empty list until
            // labels are first loaded.
            Messenger.Default.Register<NotificationMessageAction<IList<Label>>>(this, 
                Constants.MessageToken.GetLabelList, callback => callback.Execute(_labelsList));

            Messenger.Default.Register<NotificationMessageAction<int>>(this,
                Constants.MessageToken.NextEnumNumSequence, callback =>
                {
                    // The current value is handed out before the increment, so each request gets a
                    // distinct number: with 5 stored, the caller gets 5 and 6 is kept.
                    callback.Execute(_projectProperties.EnumNumberSequence);
                    _projectProperties.EnumNumberSequence = _projectProperties.EnumNumberSequence + 1;
                });

            Messenger.Default.Register<NotificationMessageAction<int>>(this,
                Constants.MessageToken.NextInheritedTypeNumSequence, callback =>
                {
                    // Same hand-out-then-increment scheme as the enum sequence, on a separate
                    // counter.
                    callback.Execute(_projectProperties.InheritedTypeNumberSequence);
                    _projectProperties.InheritedTypeNumberSequence = _projectProperties.InheritedTypeNumberSequence + 1;
                });
        }

        /// <summary>
        /// Starts as an empty list so label requests made before any project is loaded still get a
        /// list.
        /// </summary>
        private IList<Label> _labelsList = new List<Label>();
        private readonly ObservableCollection<string> _logsList = new ObservableCollection<string>();
 
        /// <summary>
        /// Runs the build under a wait cursor and logs a timestamped start line; the completion
        /// line is written only if DataAccess.ProjectBuild returns, and any exception goes to the
        /// Exception token so it lands in the logs instead of escaping the command.
        /// </summary>
        object ProjectBuild()
        {
            using (new WaitCursor(this))
            {
                try
                {
                    LogsList.Add(string.Format("Build '{0}' started {1}.", _projectProperties.AtlasProjectFileName, DateTime.Now));
                    DataAccess.ProjectBuild(_projectProperties != null ? _projectProperties.GeneratedCodeLocation : string.Empty);
                    LogsList.Add(string.Format("Build '{0}' completed {1}.", _projectProperties.AtlasProjectFileName, DateTime.Now));
                }
                catch (Exception ex)
                {
                    Messenger.Default.Send(ex, Constants.MessageToken.Exception);
                }
            }

            // The command ignores this return value.
            return new object();
        }

        public RelayCommand NewCommand { get; private set; }
        public RelayCommand OpenCommand { get; private set; }
        public RelayCommand SaveAsCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand ExitCommand { get; private set; }
        public RelayCommand PreferencesCommand { get; private set; }
        public RelayCommand BuildCommand { get; private set; }
        public RelayCommand PublishCommand { get; private set; }

        /// <summary>
        /// The same collection is kept for the view-model's lifetime, so bindings to it stay
        /// attached while entries are added.
        /// </summary>
        public ObservableCollection<string> LogsList
        {
            get
            {
                return _logsList;
            }
        }
        
        public const string OutputPropertyName = "Output";
        private string _output;

        /// <summary>
        /// Change notification is raised only when the text actually differs.
        /// </summary>
        public string Output
        {
            get
            {
                return _output;
            }
            set
            {
                if (_output != value)
                {
                    _output = value;
                    RaisePropertyChanged(OutputPropertyName);
                }
            }
        }

        private ProjectProperties _projectProperties;
        /// <summary>
        /// Before writing, each of the three lists is requested with a callback that stores the
        /// list a view hands back into projectProperties.
        /// </summary>
        private void SaveProject(ProjectProperties projectProperties)
        {
            Messenger.Default.Send(new NotificationMessageAction<IList<EntityDefinition>>(string.Empty,
                entityDefinitionList => projectProperties.EntityDefinitionList = entityDefinitionList), Constants.MessageToken.GetEntityDefinitionList);

            Messenger.Default.Send(new NotificationMessageAction<IList<EnumDefinition>>(string.Empty,
                enumDefinitionList => projectProperties.EnumDefinitionList = enumDefinitionList), Constants.MessageToken.GetEnumList);

            Messenger.Default.Send(new NotificationMessageAction<IList<InheritedType>>(string.Empty,
                inheritedTypeList => projectProperties.InheritedTypeList = inheritedTypeList), Constants.MessageToken.GetInheritedTypeList);

            // Writes the properties with whatever lists the callbacks have set, then logs the file
            // name.
            DataAccess.SaveProjectProperties(projectProperties);
            LogsList.Add(projectProperties.AtlasProjectFileName + " saved");
        }
    }
}
