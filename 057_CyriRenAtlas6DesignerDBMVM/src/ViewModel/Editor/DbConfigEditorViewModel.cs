/*
 * Hosts the database-configuration editor. It loads a separate copy of the project properties from
 * the project file, builds four child view models on that copy, and exposes save, close and filter
 * commands to the view. Other components reach it through the default messenger: it answers
 * label-list queries, and on save it asks them for rebuilt entity, enum and inherited-type lists
 * before writing the file. Filter text is debounced by a 400 ms timer and then pushed, trimmed, to
 * the tree, fields and labels view models on the dispatcher thread. Tab changes arrive through
 * OnEvent and switch which child view model is active.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Timers;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.Interfaces;
using CyriRen.Atlas6.Designer.DB.MVM.Utils;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
  public class DbConfigEditorViewModel : ViewModelBase, IWindowSupport
  {
    public enum ProjectTabEnum
    {
      TreeList,
      FieldsList,
      LabelsList
    }

    /// <summary>
    /// Static, so the dispatcher passed to the most recent constructor call is the one every
    /// instance and caller sees.
    /// </summary>
    public static Dispatcher ApplicationDispatcher
    {
      get { return _applicationDispatcher; }
    }

    internal bool IsRunningUnitTest
    {
      // True when no dispatcher was supplied or when the test-runner check made in the constructor
      // reported a test run.
      get { return _applicationDispatcher == null || _isRunningUnitTest; }
    }

    public DbConfigEditorViewModel(Dispatcher applicationDispatcher, ProjectProperties projectProperties)
    {
      _applicationDispatcher = applicationDispatcher;
      _isRunningUnitTest = Utils.IsInUnitTestRunner.TestInUnitTestRunner();
      _origProjectProperties = projectProperties;
      // The editor works on a copy, so unsaved edits never reach the caller's object; only Save
      // copies the three lists back to it.
      _projectProperties = CloneProjectProperties(projectProperties);

      ProjectExplorerVm = new ProjectExplorerViewModel(_projectProperties);
      PropertiesExplorerVm = new PropertiesExplorerViewModel();
      FieldsListVm = new FieldsListViewModel();
      LabelsListVm = new LabelsListViewModel();

      SaveCommand = new RelayCommand(() => Save());
      SaveAndCloseCommand = new RelayCommand(SaveAndClose);
      CancelCommand = new RelayCommand(() => { Messenger.Default.Send(false, Constants.MessageToken.CloseActiveDocument); });
      ClearAllLabelsCommand = new RelayCommand(OnClearAllLabels);
      ClearFilterCommand = new RelayCommand(() => { FilterText = null; });

      // Any sender of QueryLabelsList gets its callback run with the contents of the labels
      // location, or with an empty list when loading fails.
      Messenger.Default.Register<NotificationMessageAction<IList<Label>>>(this, Constants.MessageToken.QueryLabelsList,
                                                                          callback => callback.Execute(LoadLabelsList()));

      // Debounce timer for filter typing; it starts disabled and is only enabled by
      // OnFilterTextChanged.
      _timer = new Timer(400);
      _timer.Elapsed += TimerOnElapsed;
    }

    /// <summary>
    /// Builds the copy by reading the project file again rather than copying fields. Load messages
    /// are discarded, and the file name is reassigned from the source object.
    /// </summary>
    private ProjectProperties CloneProjectProperties(ProjectProperties fromObj)
    {
      IList<string> messages;
      ProjectProperties projectProperties = FileIO.LoadProjectProperties(fromObj.AtlasProjectFileName, out messages);
      projectProperties.AtlasProjectFileName = fromObj.AtlasProjectFileName;
      return projectProperties;
    }

    /// <summary>
    /// Children are cleaned up before base.Cleanup, which unregisters this instance from the
    /// messenger, including the label-query handler.
    /// </summary>
    public override void Cleanup()
    {
      ProjectExplorerVm.Cleanup();
      PropertiesExplorerVm.Cleanup();
      FieldsListVm.Cleanup();
      LabelsListVm.Cleanup();

      base.Cleanup();
    }

    /// <summary>
    /// Never returns null: a thrown exception is shown in an error box and, like a null result,
    /// yields an empty list.
    /// </summary>
    private IList<Label> LoadLabelsList()
    {
      IList<Label> allLabels = null;
      try
      {
        allLabels = Utils.DataAccess.LoadLabels(_projectProperties.LabelsLocation);
      }
      catch (Exception ex)
      {
        WpfMessageBoxHelper.Show(ex.Message, null, MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null, false);
      }
      if (allLabels == null) allLabels = new List<Label>();
      return allLabels;
    }

    /// <summary>
    /// Returns true only when the file was written; on any exception the message is shown and the
    /// original properties keep their previous lists.
    /// </summary>
    private bool Save()
    {
      bool result = false;
      try
      {
        //load entities
        Messenger.Default.Send(new NotificationMessageAction<IList<EntityDefinition>>(string.Empty,
                                                                                      entityDefinitionList =>
                                                                                      _projectProperties.
                                                                                        EntityDefinitionList =
                                                                                        entityDefinitionList),
                                                                                        Constants.MessageToken.BuildEntityDefinitionList);

        //load enum
        Messenger.Default.Send(new NotificationMessageAction<IList<EnumDefinition>>(string.Empty,
                                                                                    enumDefinitionList =>
                                                                                    _projectProperties.
                                                                                      EnumDefinitionList =
                                                                                      enumDefinitionList),
                               Constants.MessageToken.BuildEnumDefinitionList);

        //load inherited types
        Messenger.Default.Send(new NotificationMessageAction<IList<InheritedType>>(string.Empty,
                                                                                   inheritedTypeList =>
                                                                                   _projectProperties.InheritedTypeList =
                                                                                     inheritedTypeList),
                               Constants.MessageToken.BuildInheritedTypeList);

        FileIO.SaveProjectProperties(_projectProperties);
        // The original object receives the lists only after the write succeeded, so the caller
        // sees saved data.
        _origProjectProperties.EntityDefinitionList = _projectProperties.EntityDefinitionList;
        _origProjectProperties.EnumDefinitionList = _projectProperties.EnumDefinitionList;
        _origProjectProperties.InheritedTypeList = _projectProperties.InheritedTypeList;
        result = true;
      }
      catch (Exception ex)
      {
        WpfMessageBoxHelper.Show(ex.Message, "Error", MessageBoxButtonEnum.OK, MessageBoxImageEnum.None, null, false);
      }
      return result;
    }

    private void SaveAndClose()
    {
      // The document closes only after a successful save; on failure it stays open with the error
      // shown.
      if (Save())
      {
        Messenger.Default.Send(true, Constants.MessageToken.CloseActiveDocument);
      }
    }

    /// <summary>
    /// Labels are cleared through the tree view model; the labels list is reloaded only when it is
    /// the current tab, as recorded by HandleTabsSelectionChanged.
    /// </summary>
    private void OnClearAllLabels()
    {
      ProjectExplorerVm.ClearAllLabels();
      //reload list if current tab
      if (_curTab == ProjectTabEnum.LabelsList)
      {
        LabelsListVm.RefreshItems();
      }
    }


    /// <summary>
    /// Each change stops the timer, which restarts its 400 ms countdown when re-enabled, and that
    /// happens only if the text differs from the last applied filter. Example: typing "a", "ab",
    /// "abc" 100 ms apart applies just "abc", 400 ms after the last key.
    /// </summary>
    private void OnFilterTextChanged()
    {
      _timer.Enabled = false;

      string filterText = _filterText;
      if (_lastFilterText != filterText)
      {
        _timer.Enabled = true;
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread. Disabling first keeps the auto-resetting timer from firing
    /// again, and an unchanged text skips the work.
    /// </summary>
    private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
    {
      _timer.Enabled = false;
      if (_lastFilterText == _filterText)
        return;

      SetFilteredList(_filterText.ToLower());
    }

    private void SetFilteredList(string filterText)
    {
      // Invoke moves the work to the UI thread because the child view models change observable
      // collections bound to the view; the timer thread waits until it finishes.
      ApplicationDispatcher.Invoke(() =>
        {
          // Errors from any child are sent as a warning message instead of escaping onto the timer
          // thread.
          try
          {
            if (filterText != null)
              filterText = filterText.Trim();
            _lastFilterText = filterText;

            ProjectExplorerVm.SetFilterText(filterText);
            FieldsListVm.SetFilterText(filterText);
            LabelsListVm.SetFilterText(filterText);
          }
          catch (Exception ex)
          {
            Messenger.Default.Send(new NotificationMessage<Exception>(ex, "Error while filtering list"),
                                   Constants.MessageToken.ShowWarning);
          }
        });
    }

    /// <summary>
    /// Closes the open property tab and records the new tab for OnClearAllLabels. It then
    /// deactivates the old child before activating the new one, so the old tab's selection is
    /// released before the new tab's is reapplied.
    /// </summary>
    private void HandleTabsSelectionChanged(ProjectTabEnum newTab, ProjectTabEnum oldTab)
    {
      if (newTab == oldTab)
        return;

      Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseDisplayedPropertyTab);
      _curTab = newTab;
      switch (oldTab)
      {
        case ProjectTabEnum.TreeList:
          ProjectExplorerVm.TabDeactivated();
          break;

        case ProjectTabEnum.FieldsList:
          FieldsListVm.TabDeactivated();
          break;

        case ProjectTabEnum.LabelsList:
          LabelsListVm.TabDeactivated();
          break;
      }
      switch (newTab)
      {
        case ProjectTabEnum.TreeList:
          ProjectExplorerVm.TabActivated();
          break;

        case ProjectTabEnum.FieldsList:
          FieldsListVm.TabActivated();
          break;

        case ProjectTabEnum.LabelsList:
          LabelsListVm.TabActivated();
          break;
      }
    }

    #region public properties

    public ProjectExplorerViewModel ProjectExplorerVm
    {
      get { return _projectExplorerVm; }
      set
      {
        if (_projectExplorerVm != value)
        {
          _projectExplorerVm = value;
          RaisePropertyChanged(() => ProjectExplorerVm);
        }
      }
    }

    public PropertiesExplorerViewModel PropertiesExplorerVm
    {
      get { return _propertiesExplorerVm; }
      set
      {
        if (_propertiesExplorerVm != value)
        {
          _propertiesExplorerVm = value;
          RaisePropertyChanged(() => PropertiesExplorerVm);
        }
      }
    }

    public FieldsListViewModel FieldsListVm
    {
      get { return _flatListVm; }
      set
      {
        if (_flatListVm != value)
        {
          _flatListVm = value;
          RaisePropertyChanged(() => FieldsListVm);
        }
      }
    }

    public LabelsListViewModel LabelsListVm
    {
      get { return _labelsListVm; }
      set
      {
        if (_labelsListVm != value)
        {
          _labelsListVm = value;
          RaisePropertyChanged(() => LabelsListVm);
        }
      }
    }

    public string FilterText
    {
      get { return _filterText; }
      set
      {
        if (_filterText != value)
        {
          // Null becomes an empty string; leading whitespace is removed (an empty char array means
          // whitespace) and the text is lowercased, so "  Foo " is stored as "foo ".
          _filterText = value == null
                          ? ""
                          : value.TrimStart(new char[] {}).
                              ToLower();
          RaisePropertyChanged(() => FilterText);
          // Called after the change notification; this starts the debounce.
          OnFilterTextChanged();
        }
      }
    }

    public RelayCommand SaveCommand { get; set; }

    public RelayCommand SaveAndCloseCommand { get; set; }

    public RelayCommand CancelCommand { get; private set; }
    public RelayCommand ClearAllLabelsCommand { get; set; }

    public RelayCommand ClearFilterCommand { get; private set; }


    #endregion

    /// <summary>
    /// The editor never vetoes closing.
    /// </summary>
    public bool RequestClose()
    {
      return true;
    }

    public void OnEvent(WindowEventsEnum e, object sender, params object[] paramList)
    {
      if (e == WindowEventsEnum.SelectionChanged)
      {
        // The view passes the new tab first and the old tab second.
        HandleTabsSelectionChanged((ProjectTabEnum) paramList[0], (ProjectTabEnum) paramList[1]);
      }
    }

    #region private fields

    private readonly ProjectProperties _origProjectProperties;
    private readonly ProjectProperties _projectProperties;

    private static Dispatcher _applicationDispatcher;
    private static bool _isRunningUnitTest;

    /// <summary>
    /// Starts as TreeList and is changed only by HandleTabsSelectionChanged.
    /// </summary>
    private ProjectTabEnum _curTab = ProjectTabEnum.TreeList;

    private Timer _timer;
    private string _filterText;
    private string _lastFilterText;

    private ProjectExplorerViewModel _projectExplorerVm;
    private PropertiesExplorerViewModel _propertiesExplorerVm;
    private FieldsListViewModel _flatListVm;
    private LabelsListViewModel _labelsListVm;

    #endregion
  }
}
