/*
 * Edits the calculation formula for one report column and keeps a field tree in step with it.
 * Formula text is scanned with a regular expression for field references such as "%Orders.Amount"
 * or "asc(@Name)". Each reference resolves to a FieldViewModel that is marked used and listed
 * under "Include fields", and the unused visible fields stay under "Available fields".
 * LoadViewModel fills the data sources, visible fields and formula from a Query, and UpdateQuery
 * writes them back into a Query as a ReportColumn calculation. The commands create, import,
 * export, save, delete and reselect calculations, and they rely on the attached View for dialogs,
 * for error display and for the data connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using ViewModelBase = CyriRen.Atlas40.UserControlsWPF.Common.ViewModel.ViewModelBase;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel
{
    public class ColumnFormulaViewModel : ViewModelBase
    {
        /// <summary>
        /// These keys are the named groups of the formula regex. UpdateSelectedFieldsFromFormula
        /// reads match.Groups with them, so renaming a group in the pattern means changing the key
        /// here too.
        /// </summary>
        public const string FieldNameKey = "FieldName";
        public const string TableNameKey = "TableName";
        public const string SortKey = "Sort";
        private const string RegexTablePattern = @"\b[_0-9a-zA-Z]+\b";
        private const string RegexFieldPattern = @"\b[_0-9a-zA-Z]+\b";
        private const string RegexFormulaPattern = @"((?<Op>[@%])(?:(?<TableName>{0})\.)?(?<FieldName>{1}(?:\[(?<ArrayIndex>\d+)\])?))";
        private const string RegexPattern = @"(?<Sort>\basc\b|\bdesc\b)\(((?<Op>[@%])(?:(?<TableName>{0})\.)?(?<FieldName>{1}(?:\[(?<ArrayIndex>\d+)\])?))\)|((?<Op>[@%])(?:(?<TableName>{0})\.)?(?<FieldName>{1}(?:\[(?<ArrayIndex>\d+)\])?))";

        private readonly DataConnection _dataConnection;

        /// <summary>
        /// An instance field initializer runs after all static initialization has finished, so
        /// RegexMatchPattern is already formatted when this regex is built.
        /// </summary>
        private readonly Regex _regex = new Regex(RegexMatchPattern, RegexOptions.Compiled);

        /// <summary>
        /// Label resource ids, resolved to display text in the static constructor.
        /// </summary>
        private static readonly string StrIncludeFieldsId;
        private static readonly string StrAvailableFieldsId;

        private static readonly string StrFieldValueId;
        private static readonly string StrFieldLabelId;
        private static readonly string StrFieldLabelValueId;

        public static readonly string StrValueId;
        public static readonly string StrLabelId;

        public static readonly string StrConcatenateId;
        public static readonly string StrViewId;

        public static readonly string StrNewId;
        public static readonly string StrImportId;
        public static readonly string StrExportId;
        public static readonly string StrSaveId;

        public static readonly string StrPrivateId;
        public static readonly string StrSharedId;

        public static readonly string StrDeleteId;
        public static readonly string StrShowSystemNamesId;
        public static readonly string StrFieldsId;

        /// <summary>
        /// The English defaults stay in effect for any label the static constructor fails to
        /// assign.
        /// </summary>
        public static string StrIncludeFields = "Include fields";
        public static string StrAvailableFields = "Available fields";

        public static string StrConcatenate = "Concatenate";

        public static string StrView = "View";

        public static string StrNew = "New";
        public static string StrImport = "Open...";
        public static string StrExport = "Export...";
        public static string StrSaveLocal = "Save (local)";
        public static string StrSaveShared = "Save (shared)";

        public static string StrPrivate = "Private";
        public static string StrShared = "Shared";

        public static string StrDelete = "Delete";

        public static string StrShowSystemNames = "Show system names";
        public static string StrSelectFields = "Fields...";

        public static string StrFieldValue = "Fields data";
        public static string StrFieldLabel = "Fields label";
        public static string StrFieldLabelValue = "Both";

        public static string StrValue = "Field";
        public static string StrLabel = "Label";

        private static string StrNewCommandException = "Unable to run command: New";
        private static string StrInsertLabelException = "Unable to run command: Insert field label";
        private static string StrInsertValueException = "Unable to run command: Insert field value";
        private static string InsertLabelValueException = "Unable to run command: Insert field label and value";
        private static string StrImportDifferentTableException = "Cannot load from a different table ({0}).\r\nExpected {1}";
        private static string StrImportException = "Unable to import calculation";
        private static string StrExportException = "Unable to export calculation";
        private static string StrSaveLocalException = "Save to local failed.";
        private static string StrSaveSharedException = "Save to shared failed.";
        private static string StrDeleteException = "Failed to delete calculation.";
        private static string StrSelectFieldsException = "Select fields failed.";
        private static string StrLoadSavedQueryException = "Failed to load query";
        private static string StrMissingParentDataSourceException = "'{0}' expects missing parent datasource '{1}'";

        private static string StrLabelPattern = "@{0}";
        private static string StrValuePattern = "%{0}";
        private static string StrLabelValuePattern = "@{0} %{0}";

        /// <summary>
        /// Replaces the English defaults with the labels looked up by id, once per process before
        /// the first instance is created.
        /// </summary>
        static ColumnFormulaViewModel()
        {
            StrIncludeFieldsId = "@LBL294";//Selected fields
            StrAvailableFieldsId = "@LBL126";//Available

            StrFieldValueId = "@LBL310";//fields data
            StrFieldLabelId = "@LBL130";//fields label
            StrFieldLabelValueId = "@LBL20";//both

            StrValueId = "@LBL50";
            StrLabelId = "@LBL111";

            StrConcatenateId = "@LBL8";

            StrViewId = "@LBL36";

            StrNewId = "@LBL39";
            StrImportId = "@LBL86";
            StrExportId = "@LBL113";
            StrSaveId = "@LBL70";

            StrPrivateId = "@LBL23";
            StrSharedId = "@LBL245";

            StrDeleteId = "@LBL61";

            StrShowSystemNamesId = "@LBL226";//Show system names
            StrFieldsId = "@LBL26";//Fields...

            // The assignments run in sequence, so if a lookup throws partway through, the labels
            // assigned before it keep their looked-up text and the rest keep their English
            // defaults.
            try
            {
                var labelIds = new List<string>() { StrIncludeFieldsId, StrAvailableFieldsId, StrFieldValueId, StrFieldLabelId, StrFieldLabelValueId,
                                                    StrValueId, StrLabelId, StrConcatenateId, StrViewId, StrNewId, StrImportId, StrExportId, StrSaveId,
                                                    StrPrivateId, StrSharedId, StrDeleteId, StrShowSystemNamesId, StrFieldsId};

                var labels = AtlasLabelResource.GetLabels(labelIds);

                StrIncludeFields = labels[StrIncludeFieldsId];
                StrAvailableFields = labels[StrAvailableFieldsId];
                StrFieldValue = labels[StrFieldValueId];
                StrFieldLabel = labels[StrFieldLabelId];
                StrFieldLabelValue = labels[StrFieldLabelValueId];
                StrValue = labels[StrValueId];
                StrLabel = labels[StrLabelId];
                StrConcatenate = labels[StrConcatenateId];
                StrView = labels[StrViewId];
                StrNew = labels[StrNewId];
                StrImport = labels[StrImportId];
                StrExport = labels[StrExportId];
                StrPrivate = labels[StrPrivateId];
                StrShared = labels[StrSharedId];
                StrDelete = labels[StrDeleteId];
                StrShowSystemNames = labels[StrShowSystemNamesId];
                StrSelectFields = labels[StrFieldsId];

                // The Save label has no field of its own. It is combined with the Private and
                // Shared labels, so that "Save", "Private" and "Shared" give "Save (Private)" and
                // "Save (Shared)".
                var save = labels[StrSaveId];

                StrSaveLocal = string.Format("{0} ({1})", save, StrPrivate);
                StrSaveShared = string.Format("{0} ({1})", save, StrShared);
            }
            catch (Exception exception)
            {
                // A failed lookup is only logged. Construction goes on with the default texts.
                AtlasEventLog.Write(string.Format("Failed to retrieve column formula view labels: {0}", exception.Message), exception);
            }
        }

        /// <summary>
        /// The connection passed in here is used only by DeleteCommand. Every other command gets
        /// its connection from the View through GetDataConnection.
        /// </summary>
        public ColumnFormulaViewModel(DataConnection dataConnection)
        {
            _dataConnection = dataConnection;

            // The wrapper is created here because a field initializer cannot refer to the instance
            // field _dataSources. It is a live read-only view, so later Add and Clear calls on
            // _dataSources show through DataSources.
            _readonlyDataSource = new ReadOnlyCollection<DataSourceViewModel>(_dataSources);

            // Commands must exist before the view binds to them. BuildBindingSource then shows the
            // two empty root nodes, since no data source is loaded yet.
            InitCommands();

            BuildBindingSource();
        }

        /// <summary>
        /// These are created per instance after the static constructor has run, so their captions
        /// use the looked-up labels.
        /// </summary>
        private readonly LabelNodeViewModel _selectedFieldsNode = new LabelNodeViewModel(StrIncludeFields);
        private readonly LabelNodeViewModel _availableFieldsNode = new LabelNodeViewModel(StrAvailableFields);

        /// <summary>
        /// Tree roots for the view: the selected-fields node, whose children are the fields
        /// referenced by the formula, then the available-fields node, whose children are the data
        /// sources, each holding its visible fields that are not used.
        /// </summary>
        private readonly ObservableCollection<NodeViewModel> _bindingSource = new ObservableCollection<NodeViewModel>();

        public ObservableCollection<NodeViewModel> BindingSource
        {
            get { return _bindingSource; }
        }
    
        /// <summary>
        /// This must run after IsUsed flags change. The available branch filters on IsUsed, so a
        /// stale flag would show a field in both branches or in neither.
        /// </summary>
        public void BuildBindingSource()
        {
            BindingSource.Clear();
            BindingSource.Add(_selectedFieldsNode);
            BuildSelectedFields();

            BindingSource.Add(_availableFieldsNode);
            BuildAvailableFields();
        }

        private void BuildAvailableFields()
        {
            _availableFieldsNode.ClearChildren();
            _availableFieldsNode.AddChildrenRange(DataSources);

            foreach (var dataSource in DataSources)
            {
                dataSource.ClearChildren();
                // IsUsed is set only by AddSelectedField and cleared only by RemoveSelectedField,
                // so this shows exactly the visible fields the formula does not reference.
                dataSource.AddChildrenRange(dataSource.VisibleFields.Where(field => !field.IsUsed));
            }
        }

        private void BuildSelectedFields()
        {
            _selectedFieldsNode.ClearChildren();
            _selectedFieldsNode.AddChildrenRange(_selectedFields);
        }

        private readonly ObservableCollection<SavedQueryViewModel> _presetCalculations = new ObservableCollection<SavedQueryViewModel>();
        public ObservableCollection<SavedQueryViewModel> PresetCalculations
        {
            get { return _presetCalculations; }
        }

        /// <summary>
        /// Reloads the saved calculations for the primary data source's table and tries to keep the
        /// previous selection by matching titles.
        /// </summary>
        public void BuildPresetCalculations()
        {
            string lastSelection = SavedCalculationName;
            PresetCalculations.Clear();

            var primaryDataSource = GetPrimaryDataSource();
            if (primaryDataSource != null)
            {
                var calculations = ColumnFormulaHelper.GetSavedCalculations(primaryDataSource.DataSource.Name, GetDataConnection()).ToList();
                CommonHelper.AddRange(PresetCalculations, calculations);
            }

            // Selecting a match reloads that calculation's query through the SavedCalculation
            // setter. If no title matches, the selection becomes null and SavedCalculationName is
            // cleared.
            SavedCalculation = PresetCalculations.Where(item => item.Title.Equals(lastSelection)).FirstOrDefault();
        }

        /// <summary>
        /// Duplicates are ignored, so a field referenced twice in the formula is listed once, at
        /// the position of its first reference.
        /// </summary>
        private void AddSelectedField(FieldViewModel fieldViewModel)
        {
            if (fieldViewModel != null && !_selectedFields.Contains(fieldViewModel))
            {
                fieldViewModel.IsUsed = true;
                _selectedFields.Add(fieldViewModel);
            }
        }

        /// <summary>
        /// The sort order is reset together with IsUsed, so a field dropped from the formula does
        /// not keep an asc or desc from an earlier parse.
        /// </summary>
        private void RemoveSelectedField(FieldViewModel field)
        {
            if (field != null)
            {
                field.IsUsed = false;
                field.SortOrder = SortOrder.NoSort;
                _selectedFields.Remove(field);
            }
        }

        private void ClearSelectedFields()
        {
            // The list is copied first because RemoveSelectedField removes from _selectedFields,
            // and changing a List while enumerating it throws.
            foreach (var field in _selectedFields.ToList())
            {
                RemoveSelectedField(field);
            }
        }

        private SavedQueryViewModel _savedCalculation;
        /// <summary>
        /// Selecting a non-null calculation loads its query into the editor. Selecting null only
        /// clears the name and leaves the current formula and fields as they are.
        /// </summary>
        public SavedQueryViewModel SavedCalculation
        {
            get { return _savedCalculation; }
            set
            {
                // Loading calls LoadViewModel, which itself sets SavedCalculation to null. The
                // flag makes that nested assignment return at once, so the calculation being
                // loaded stays selected. Assigning the current value again is also a no-op.
                if (_settingCalculation || value == _savedCalculation)
                {
                    return;
                }

                _settingCalculation = true;

                _savedCalculation = value;
                RaisePropertyChanged("SavedCalculation");

                if (_savedCalculation != null)
                {
                    Query query = _savedCalculation.Query;
                    string calculationName = _savedCalculation.Title;
                    LoadSavedCalculationQuery(query, calculationName);
                }
                else
                {
                    SavedCalculationName = string.Empty;
                }

                _settingCalculation = false;
            }
        }

        /// <summary>
        /// Reentrancy guard for the SavedCalculation setter. It is true only while that setter is
        /// running.
        /// </summary>
        bool _settingCalculation;

        /// <summary>
        /// LoadViewModel clears SavedCalculationName, so the name is set afterwards to restore it.
        /// A null query changes nothing, and failures are reported through the view rather than
        /// thrown.
        /// </summary>
        public void LoadSavedCalculationQuery(Query query, string calculationName)
        {
            try
            {
                if (query == null)
                {
                    return;
                }

                LoadViewModel(query);

                SavedCalculationName = calculationName;
            }
            catch (Exception e)
            {
                ReportException(StrLoadSavedQueryException + Environment.NewLine + e.Message, e);
            }
        }

        private string _savedCalculationName;
        public string SavedCalculationName
        {
            get { return _savedCalculationName; }
            set
            {
                _savedCalculationName = value;
                RaisePropertyChanged("SavedCalculationName");
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private readonly List<DataSourceViewModel> _dataSources = new List<DataSourceViewModel>();
        private readonly ReadOnlyCollection<DataSourceViewModel> _readonlyDataSource;

        public ReadOnlyCollection<DataSourceViewModel> DataSources
        {
            get { return _readonlyDataSource; }
        }

        /// <summary>
        /// The order is the order of first reference in the formula. UpdateQuery copies it into the
        /// calculation column's Fields.
        /// </summary>
        private readonly List<FieldViewModel> _selectedFields = new List<FieldViewModel>();
        public List<FieldViewModel> SelectedFields
        {
            get { return _selectedFields; }
        }

        private string _formula;
        public string Formula
        {
            // The getter never returns null, so the regex Matches call in
            // UpdateSelectedFieldsFromFormula always gets a string.
            get { return _formula ?? string.Empty; }
            set
            {
                // The order matters: the text is stored, the selected fields and their IsUsed
                // flags are re-derived from it, and only then is the tree rebuilt from those
                // flags.
                SetFormulaText(value);
                UpdateSelectedFieldsFromFormula();
                BuildBindingSource();
            }
        }

        private void SetFormulaText(string value)
        {
            _formula = value;
            RaisePropertyChanged("Formula");
        }

        private NodeViewModel _bindingSelection;
        public NodeViewModel BindingSelection
        {
            get { return _bindingSelection; }
            set
            {
                _bindingSelection = value;
                RaisePropertyChanged("BindingSelection");
                // BindingSelectedField is derived from this value, so its change is raised as
                // well. That lets bindings on it, such as the insert commands' enabled state,
                // refresh.
                RaisePropertyChanged("BindingSelectedField");
            }
        }

        private bool _isShowSystemNames;
        public bool IsShowSystemNames
        {
            get { return _isShowSystemNames; }
            set
            {
                _isShowSystemNames = value;
                RaisePropertyChanged("IsShowSystemNames");
            }
        }

        /// <summary>
        /// Fills the {0} and {1} slots of RegexPattern with the table and field name patterns. This
        /// is a static initializer, so it runs before any instance builds _regex.
        /// </summary>
        protected static string RegexMatchPattern = string.Format(RegexPattern, RegexTablePattern, RegexFieldPattern);

        /// <summary>
        /// Re-derives the selected fields from the formula. Every earlier selection is cleared
        /// first, then each reference that resolves to a known field is added in match order.
        /// </summary>
        private void UpdateSelectedFieldsFromFormula()
        {
            MatchCollection matches = _regex.Matches(Formula);

            ClearSelectedFields();

            foreach (Match match in matches)
            {
                DataSourceViewModel ds;
                Group tableGroup = match.Groups[TableNameKey];
                if (tableGroup.Success)
                {
                    string tableName = tableGroup.Value;
                    // Data sources are matched through MatchName. A table name that matches none
                    // leaves ds null, and the reference is skipped.
                    ds = DataSources.Where(dataSource => dataSource.MatchName(tableName)).FirstOrDefault();
                }
                else // No table specified, use primary table
                {
                    // Unqualified references such as "%Amount" resolve against the first data
                    // source. This requires at least one loaded data source, because First throws
                    // on an empty list.
                    ds = GetPrimaryDataSource();
                }

                if (ds != null)
                {
                    string fieldName = match.Groups[FieldNameKey].Value;
                    // FieldName includes any "[n]" suffix, so FindFieldByName receives a name such
                    // as "Amount[2]". A name it cannot resolve is skipped.
                    FieldViewModel field = ds.FindFieldByName(fieldName);
                    if (field != null)
                    {
                        Group sortGroup = match.Groups[SortKey];
                        // The sort is applied even when the field is already selected, so the last
                        // wrapped reference wins. For "asc(%A) desc(%A)" the result is Descending,
                        // while "asc(%A) %A" stays Ascending because the bare reference sets
                        // nothing.
                        if (sortGroup.Success)
                        {
                            switch (sortGroup.Value)
                            {
                                case "asc":
                                    field.SortOrder = SortOrder.Ascending;
                                    break;
                                case "desc":
                                    field.SortOrder = SortOrder.Descending;
                                    break;
                                default:
                                    field.SortOrder = SortOrder.NoSort;
                                    break;
                            }
                        }
                        AddSelectedField(field);
                    }
                }
            }
        }

        /// <summary>
        /// The primary data source is the first loaded one. First throws InvalidOperationException
        /// when none are loaded.
        /// </summary>
        private DataSourceViewModel GetPrimaryDataSource()
        {
            return _dataSources.First();
        }

        /// <summary>
        /// Builds a new query that includes the visible-field list. Export and both save commands
        /// use it, while the public UpdateQuery(query) leaves visible fields out.
        /// </summary>
        private Query GenerateCalculationQuery()
        {
            var query = new QueryImpl();
            UpdateQuery(query, true);
            return query;
        }

        /// <summary>
        /// Flattens every data source's visible fields into their underlying output fields, in data
        /// source order.
        /// </summary>
        private List<FieldOutputField> GetAllVisibleFields()
        {
            return DataSources.SelectMany(ds => ds.VisibleFields, (ds, visible) => visible.Field).ToList();
        }

        private List<DataSource> GetDataSources()
        {
            return DataSources.Select(ds => ds.DataSource).ToList();
        }

        IColumnFormulaView _view;
        public IColumnFormulaView View
        {
            get { return _view; }
            set { _view = value; }
        }

        /// <summary>
        /// Null when the tree selection is a data source or label node rather than a field. This is
        /// what disables the insert commands.
        /// </summary>
        public FieldViewModel BindingSelectedField
        {
            get { return BindingSelection as FieldViewModel; }
        }

        public RelayCommand InsertFieldLabelCommand { get; set; }
        public RelayCommand InsertFieldValueCommand { get; set; }
        public RelayCommand InsertFieldLabelValueCommand { get; set; }

        public RelayCommand SelectFieldsCommand { get; set; }
        public RelayCommand NewCommand { get; set; }
        public RelayCommand ImportCommand { get; set; }
        public RelayCommand ExportCommand { get; set; }
        public RelayCommand SaveLocalCommand { get; set; }
        public RelayCommand SaveSharedCommand { get; set; }
        public RelayCommand DeleteCommand { get; set; }

        /// <summary>
        /// Each command reports its exceptions through ReportException instead of throwing. Most
        /// require a View and no busy state before they can run.
        /// </summary>
        private void InitCommands()
        {
            NewCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        // The selection and name are cleared before the data sources are rebuilt,
                        // so the editor no longer refers to the earlier saved calculation.
                        SavedCalculation = null;
                        SavedCalculationName = string.Empty;

                        // The primary data source is captured before ClearDataSources. It is then
                        // the only source added back, which drops every secondary source.
                        var primaryDataSource = GetPrimaryDataSource();
                        ColumnFormulaHelper.CleanDataSource(primaryDataSource.DataSource);

                        ClearDataSources();
                        AddDataSource(primaryDataSource);

                        Formula = string.Empty;
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrNewCommandException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => !IsBusy && GetDataConnection() != null);

            // Inserts a label reference for the selected field, for example "@Amount", at the
            // view's cursor position.
            InsertFieldLabelCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        View.InsertFormulaText(string.Format(StrLabelPattern, BindingSelectedField.ColumnKey));
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrInsertLabelException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => !IsBusy && View != null && BindingSelectedField != null);

            InsertFieldValueCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        View.InsertFormulaText(string.Format(StrValuePattern, BindingSelectedField.ColumnKey));
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrInsertValueException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => !IsBusy && View != null && BindingSelectedField != null);

            InsertFieldLabelValueCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        View.InsertFormulaText(string.Format(StrLabelValuePattern, BindingSelectedField.ColumnKey));
                    }
                    catch (Exception exception)
                    {
                        ReportException(InsertLabelValueException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => !IsBusy && View != null && BindingSelectedField != null);

            // Opens a calculation file and loads it only when its primary table name equals the
            // current one. A mismatch shows the error and leaves the editor unchanged.
            ImportCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        FileInfo file = View.ShowOpenFileDialog(ColumnFormulaHelper.SavedCalculationFilter);
                        if (file != null)
                        {
                            Query calculation = ColumnFormulaHelper.LoadCalculation(file);

                            if (!calculation.PrimaryDataSource.Name.Equals(GetPrimaryDataSource().DataSource.Name))
                            {
                                View.ShowErrorMessage(string.Format(StrImportDifferentTableException, calculation.PrimaryDataSource.Name, GetPrimaryDataSource().DataSource.Name));
                            }
                            else
                            {
                                SavedCalculation = null;
                                // The selection is cleared first, and the file name minus its
                                // extension becomes the calculation name, so "Margin.xml" loads as
                                // "Margin".
                                LoadSavedCalculationQuery(calculation, Path.GetFileNameWithoutExtension(file.Name));
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrImportException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => View != null && !IsBusy);

            ExportCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        FileInfo file = View.ShowSaveFileDialog(ColumnFormulaHelper.SavedCalculationFilter);
                        if (file != null)
                        {
                            // Writes a newly built query, including visible fields, to the chosen
                            // path. The editor state is not changed.
                            ColumnFormulaHelper.ExportCalculation(GenerateCalculationQuery(), file.FullName);
                        }
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrExportException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => View != null && !IsBusy);

            // Saves the current editor state under SavedCalculationName. It is enabled only when
            // that name is not empty. SaveSharedCommand is the same except for the true flag given
            // to SavedQueryViewModel.
            SaveLocalCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        Query query = GenerateCalculationQuery();
                        var calculation = new SavedQueryViewModel(SavedCalculationName, null, false, query);
                        ColumnFormulaHelper.SaveCalculation(calculation, GetDataConnection());
                        // Selecting the new calculation reloads the editor from the query just
                        // generated. The list rebuild then reselects the entry with the same
                        // title.
                        SavedCalculation = calculation;
                        BuildPresetCalculations();
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrSaveLocalException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => View != null && !IsBusy && !string.IsNullOrEmpty(SavedCalculationName));

            SaveSharedCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        Query query = GenerateCalculationQuery();
                        var calculation = new SavedQueryViewModel(SavedCalculationName, null, true, query);
                        ColumnFormulaHelper.SaveCalculation(calculation, GetDataConnection());
                        SavedCalculation = calculation;
                        BuildPresetCalculations();
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrSaveSharedException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => View != null && !IsBusy && !string.IsNullOrEmpty(SavedCalculationName));

            DeleteCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        // This is the only place that uses the connection given to the
                        // constructor. After deleting, the selection is cleared and the list is
                        // reloaded.
                        ColumnFormulaHelper.DeleteCalculation(SavedCalculation, _dataConnection);
                        SavedCalculation = null;
                        BuildPresetCalculations();
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrDeleteException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => View != null && !IsBusy && SavedCalculation != null);

            // Opens the field selector with the current connection, data sources and visible
            // fields. Its callback reloads the view model with the chosen data sources and fields
            // and reparses the current formula against them.
            SelectFieldsCommand = new RelayCommand(
                () =>
                {
                    try
                    {
                        View.ShowFieldSelector(GetDataConnection().ConnectionName, GetDataSources(), GetAllVisibleFields(),
                                               (dataSources, fieldList) => LoadViewModel(GetDataConnection(), dataSources, fieldList, Formula));
                    }
                    catch (Exception exception)
                    {
                        ReportException(StrSelectFieldsException + Environment.NewLine + exception.Message, exception);
                    }
                },
                () => !IsBusy && View != null);
        }

        /// <summary>
        /// Shows the message on the View and writes it, with the exception, to the event log.
        /// </summary>
        private void ReportException(string message, Exception e)
        {
            View.ShowErrorMessage(message);
            AtlasEventLog.Write(message, e);
        }

        /// <summary>
        /// Entry point when the host supplies a query. It loads the query and, if the query has no
        /// formula, starts one with a value reference to a default field, then refreshes the saved
        /// calculation list.
        /// </summary>
        public void QueryUpdated(Query query)
        {
            LoadViewModel(query);

            if (string.IsNullOrEmpty(Formula))
            {
                var primaryDataSource = GetPrimaryDataSource();
                // Prefers the primary source's first visible field and otherwise its first
                // available field. A field with column key "Amount" gives the formula "%Amount".
                FieldViewModel field = primaryDataSource.VisibleFields.FirstOrDefault() ?? primaryDataSource.AvailableFields.FirstOrDefault();
                if (field != null)
                {
                    Formula = string.Format(StrValuePattern, field.ColumnKey);
                }
            }

            BuildPresetCalculations();
        }

        public void UpdateQuery(Query query)
        {
            UpdateQuery(query, false);
        }

        /// <summary>
        /// Writes the editor state into the query: it adds missing data sources, links children to
        /// their parents, adds output fields for the selected fields, and sets the calculation
        /// text, its column's fields, the query type and the column-calculation attribute.
        /// </summary>
        public void UpdateQuery(Query query, bool isSaveVisibleFields)
        {
            foreach (var dataSource in DataSources)
            {
                string dataSourceKey = dataSource.DataSource.Key;

                // Data sources are matched by key, and one already in the query is reused as it is
                // rather than replaced by this view model's instance.
                DataSource ds = query.GetDataSource(dataSourceKey);
                if (ds == null)
                {
                    ds = dataSource.DataSource;
                    query.AddDataSource(ds);
                }

                // A child is linked only if its parent is already in the query. Data sources are
                // processed in list order, so a parent must either be in the query beforehand or
                // come before its child in DataSources, or the exception below is thrown.
                if (!string.IsNullOrEmpty(ds.ParentFieldDataSourceKey))
                {
                    DataSource parentDs = query.GetDataSource(ds.ParentFieldDataSourceKey);
                    if (parentDs != null)
                    {
                        if (!parentDs.ChildDataSources.ContainsKey(ds.Key))
                        {
                            parentDs.ChildDataSources.Add(ds.Key, ds);
                        }
                    }
                    else
                    {
                        throw new ApplicationException(string.Format(StrMissingParentDataSourceException, ds.Key, ds.ParentFieldDataSourceKey));
                    }
                }
            }

            // When this is true, the visible-field list is stored in the query so that a later
            // LoadViewModel can restore the same tree.
            if (isSaveVisibleFields)
            {
                IEnumerable<FieldOutputField> visibleFieldList = DataSources.SelectMany(ds => ds.VisibleFields).Select(field => field.Field);
                ColumnFormulaHelper.SetVisibleFields(query, visibleFieldList);
            }
            // Every selected field belongs to one of DataSources, all of which were put into the
            // query above, so the lookup by DataSourceKey finds them. An existing output field
            // with the same key is left untouched.
            foreach (var field in SelectedFields)
            {
                DataSource ds = query.GetDataSource(field.DataSourceKey);
                if (!ds.OutputFields.ContainsKey(field.Key))
                {
                    ds.OutputFields.Add(field.Key, field.Field);
                }
            }

            ColumnFormulaHelper.SetCalculation(query, Formula);
            Column calculationColumn = ColumnFormulaHelper.GetCalculationColumn(query);

            // The column's field list is replaced, not merged, so fields that are no longer in the
            // formula are dropped from it.
            calculationColumn.Fields.Clear();
            foreach (var field in _selectedFields)
            {
                calculationColumn.Fields.Add(field.Field);
            }

            //Set Query type
            query.QueryType = QueryType.ReportColumn;
            // The query is marked as a report-column calculation through both its type and the "1"
            // attribute.
            query.Attributes[AtlasQueryAttributeName.IsColumnCalculation] = "1";
        }

        /// <summary>
        /// Reads data sources, visible fields and the calculation text from the query. A query with
        /// no calculation column loads with an empty formula.
        /// </summary>
        private void LoadViewModel(Query query)
        {
            SavedCalculation = null;
            SavedCalculationName = string.Empty;

            DataConnection connection = GetDataConnection();
            // When the view supplies no connection, a non-null query is not loaded, and the
            // current editor state stays apart from the cleared selection and name.
            if (query != null && connection == null)
            {
                return;
            }

            var dataSourceList = ColumnFormulaHelper.GetQueryDataSources(query);
            var visibleFields = ColumnFormulaHelper.GetVisibleFields(query);

            Column calculationColumn = ColumnFormulaHelper.GetCalculationColumn(query);
            string formula = "";
            if (calculationColumn != null)
            {
                 formula = calculationColumn.Calculation;
            }

            LoadViewModel(connection, dataSourceList, visibleFields, formula);
        }

        /// <summary>
        /// The order matters: data sources are replaced first, visible fields are then attached to
        /// them, and the formula is assigned last so its references resolve against the new fields.
        /// </summary>
        private void LoadViewModel(DataConnection connection, IEnumerable<DataSource> dataSourceList, List<FieldOutputField> visibleFields, string formula)
        {
            LoadDataSources(dataSourceList, connection.ConnectionName);

            // An empty visible-field list means the defaults from each data source's AOT load are
            // used. Otherwise each listed field must belong to a loaded data source, because a key
            // that matches none yields null from GetDataSourceByKey.
            if (visibleFields.Count == 0)
            {
                foreach (var ds in DataSources.ToList())
                {
                    ds.LoadDefaultFieldsFromAot(connection.ConnectionName);
                }
            }
            else
            {
                foreach (var visibleField in visibleFields)
                {
                    DataSourceViewModel dataSource = GetDataSourceByKey(visibleField.DataSourceKey);
                    FieldViewModel field = dataSource.FindField(visibleField);
                    dataSource.VisibleFields.Add(field);
                }
            }

            // Assigning Formula reparses it, which rebuilds the selected fields and the tree.
            Formula = formula;
            BuildBindingSource();
        }

        /// <summary>
        /// Selected fields are released before the data sources are dropped, so the old fields lose
        /// their IsUsed flags and sort orders.
        /// </summary>
        private void LoadDataSources(IEnumerable<DataSource> dataSourceList, string connectionName)
        {
            ClearSelectedFields();
            ClearDataSources();

            foreach (var ds in dataSourceList)
            {
                var model = new DataSourceViewModel(ds);
                // Each data source loads its AOT definition for the connection before it is added,
                // so its fields can be found by later name and key lookups.
                model.LoadAot(connectionName);
                AddDataSource(model);
            }
        }

        private void AddDataSource(DataSourceViewModel dataSourceViewModel)
        {
            _dataSources.Add(dataSourceViewModel);
        }

        private void ClearDataSources()
        {
            _dataSources.Clear();
        }

        /// <summary>
        /// The connection comes from the view. Without a View this returns null, which disables
        /// NewCommand and makes LoadViewModel skip non-null queries.
        /// </summary>
        public DataConnection GetDataConnection()
        {
            if (View != null)
            {
                return View.GetDataConnection();
            }
            return null;
        }

        /// <summary>
        /// Exact key match against the loaded data sources. Returns null when none matches.
        /// </summary>
        private DataSourceViewModel GetDataSourceByKey(string key)
        {
            return DataSources.Where(ds => ds.DataSource.Key.Equals(key)).FirstOrDefault();
        }
    }
}
