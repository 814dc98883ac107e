/*
 * View model for editing one field's upload settings: value type, uniqueness, per-value editors,
 * auto-increment date, metadata, table-method lookup and reference-field snippet selection.
 * Uniqueness and value type are changed through the UploadQueryTemplate and then re-announced. The
 * value editors mirror Field.UploadProperties.Values. They are rebuilt whenever that collection
 * changes, through a handler added in the constructor and removed in Cleanup. The nested
 * SampleBuilder turns a key string into a preconfigured instance built over sample fields.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.Text.RegularExpressions;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public class EditUploadFieldNode : EditFieldNodeBase, IEditReferenceQueryCallback, ISnippetsLibraryManagerCallback
    {
        #region fields
        private int _activeTabIndex;
        private readonly ObservableCollection<UploadValueEditor> _valueEditors = new ObservableCollection<UploadValueEditor>();
        #endregion

        #region constructor

        /// <summary>
        /// Field must be non-null with UploadProperties set, because the constructor reads its
        /// MetaData and Values. Atlas may be null, as it is for samples, and Help is then left
        /// unset. Atlas and Field are assigned before the editors that use them are created.
        /// </summary>
        public EditUploadFieldNode(NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, IAtlasController atlas, NewField field, PickValueDelegate pickAction, Action<ShowDialogParameter> showPopupAction, Navigation navigation)
        {
            UploadQuery = uploadQuery;
            UploadTemplate = uploadTemplate;
            Atlas = atlas;
            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.UploadFieldProperties);
            }
            Field = field;
            PickAction = pickAction;
            ShowPopupAction = showPopupAction;
            Navigation = navigation;
            TableMethodsLookupPopup = new PopupViewModel();
            MetaDataEditor = new MetaDataEditorViewModel(Atlas, Field.UploadProperties.MetaData);
            // CollectionChangedEventManager is the WPF weak-event manager, so the Values
            // collection does not keep this node alive through the handler.
            CollectionChangedEventManager.AddHandler(Field.UploadProperties.Values, OnValuesCollectionChanged);
            // Builds the first set of editors here, because the handler only fires on later
            // changes.
            BuildValuesEditors();
            ReferenceFieldEditor = new EditReferenceQueryViewModel(atlas, field, this);
        }

        /// <summary>
        /// Taken from the template's query, not from the UploadQuery passed in.
        /// </summary>
        public string ConnectionName
        {
            get
            {
                return UploadTemplate.Query.ConnectionName;
            }
        }

        #endregion

        #region properties
        public UploadQueryTemplate UploadTemplate { get; set; }

        /// <summary>
        /// Detaches the Values handler. After this, changes to the values no longer rebuild the
        /// editors.
        /// </summary>
        public override void Cleanup()
        {
            CollectionChangedEventManager.RemoveHandler(Field.UploadProperties.Values, OnValuesCollectionChanged);
        }

        #region private
        private void OnValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildValuesEditors();
        }

        /// <summary>
        /// Throws away every editor and creates one per value, so state on the old editors, such as
        /// an open lookup popup, is lost. PrimaryValueEditor is re-announced because the first item
        /// may now be a different object.
        /// </summary>
        private void BuildValuesEditors()
        {
            ValueEditors.Clear();
            foreach (var vm in Field.UploadProperties.Values)
            {
                ValueEditors.Add(new UploadValueEditor(Field, vm, Atlas, PickAction, LookupFieldValue));
            }
            RaisePropertyChanged(() => PrimaryValueEditor);
        }
        /// <summary>
        /// Hands this node's controller, upload query, field and connection to the shared static
        /// lookup, which opens the popup on the given editor.
        /// </summary>
        private void LookupFieldValue(UploadValueEditor valueEditor)
        {
            var field = Field;
            UploadValueEditor.LookupValue(Atlas, UploadQuery, field, valueEditor, ConnectionName);
        }
        #endregion

        private NewUploadQuery UploadQuery { get; set; }
        public IAtlasController Atlas { get; set; }

        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public NewField Field { get; set; }

        public bool IsUnique
        {
            get
            {
                return Field.UploadProperties.IsUnique;
            }
            // Goes through the template rather than writing UploadProperties directly; the getter
            // reads back what the template stored.
            set
            {
                UploadTemplate.SetUniqueField(Field, value);
                RaisePropertyChanged(() => IsUnique);
            }
        }
        public UploadValueType UploadValueType
        {
            get
            {
                return Field.UploadProperties.ValueType;
            }
            // Like IsUnique, the change is made by the template and then re-announced.
            set
            {
                UploadTemplate.SetFieldValueType(Field.UploadProperties, value);
                RaisePropertyChanged(() => UploadValueType);
            }
        }
        private PickValueDelegate PickAction { get; set; }

        public Action<ShowDialogParameter> ShowPopupAction { get; set; }

        private Navigation Navigation { get; set; }

        /// <summary>
        /// Recomputed on every read. The template receives a factory that builds the parent fields
        /// of a data source through Atlas.
        /// </summary>
        public List<NewField> ParentFields
        {
            get
            {
                return UploadTemplate.GetParentFields(dataSource => UploadQueryTemplate.CreateParentFields(Atlas, dataSource), Field).ToList();
            }
        }
        public List<NewField> ChildFields
        {
            get
            {
                return UploadTemplate.GetChildFields(Field).ToList();
            }
        }

        public override string Label
        {
            get
            {
                return Field.DisplayLabel;
            }
        }
        /// <summary>
        /// Each read returns a new builder, used as Sample["key"].
        /// </summary>
        public static SampleBuilder Sample
        {
            get
            {
                return new SampleBuilder();
            }
        }

        public class SampleBuilder
        {
            /// <summary>
            /// The key is split on '_'. The first part names the setup; later parts are flags. For
            /// example, "multicolumns(3)_numseq" sets the MultiColumns type with NumColumns 3 and
            /// turns on IsNumberSequence. An unknown word reaches default and throws, and every
            /// exception is rethrown wrapped with "Exception in sample:".
            /// </summary>
            public EditUploadFieldNode this[string value]
            {
                get
                {
                    try
                    {
                        var result = CreateSample();
                        var parts = value.Split('_');
                        // Both alternatives fill the "control" group. The second also captures the
                        // digits of "multicolumns(n)" in "num", which the multicolumns case
                        // parses.
                        var match = Regex.Match(parts[0], @"(?<control>value|datevalue|datemulti|incremental|parent|child|ref)|(?<control>multicolumns)\((?<num>\d+)\)");
                        // Samples are built with a null UploadQuery, so the template used here is
                        // UploadTemplate.
                        var template = result.UploadQuery != null ? result.UploadQuery.Template1 : result.UploadTemplate;
                        var properties = result.Field.UploadProperties;
                        switch (match.Groups["control"].Value)
                        {
                            case "value":
                                template.SetFieldValueType(properties, UploadValueType.Value);
                                properties.Value.Value = "Value";
                                break;
                            case "datemulti":
                                // Both date cases make the last upload field a MultiColumns field
                                // with 4 columns, then make this field a DateTime Value. Only
                                // "datemulti" also registers it as the auto-increment date column.
                                template.SetFieldValueType(result.UploadTemplate.UploadFields.Last().UploadProperties, UploadValueType.MultiColumns);
                                result.UploadTemplate.NumColumns = 4;
                                template.SetFieldValueType(properties, UploadValueType.Value);
                                result.Field.Type = "DateTime";
                                result.UploadTemplate.AutoIncrementDateColumn = result.Field;
                                properties.IsAutoIncrementDate = true;
                                properties.Value.Value = "Date With AutoIncrement";
                                break;
                            case "datevalue":
                                template.SetFieldValueType(result.UploadTemplate.UploadFields.Last().UploadProperties, UploadValueType.MultiColumns);
                                result.UploadTemplate.NumColumns = 4;
                                template.SetFieldValueType(properties, UploadValueType.Value);
                                result.Field.Type = "DateTime";
                                properties.IsAutoIncrementDate = false;
                                properties.Value.Value = "Date Without AutoIncrement";
                                break;
                            case "incremental":
                                template.SetFieldValueType(properties, UploadValueType.Incremental);
                                properties.Value.Value = "=Increment";
                                break;
                            case "parent":
                                template.SetFieldValueType(properties, UploadValueType.ParentField);
                                break;
                            case "child":
                                template.SetFieldValueType(properties, UploadValueType.ChildField);
                                break;
                            case "multicolumns":
                                template.SetFieldValueType(properties, UploadValueType.MultiColumns);
                                result.UploadTemplate.NumColumns = int.Parse(match.Groups["num"].Value);
                                break;
                            case "ref":
                                template.SetFieldValueType(properties, UploadValueType.ReferenceField);
                                break;
                            default:
                                throw new Exception("Unsupported type: " + match.Groups["control"].Value);
                        }
                        // "numseq" must be a whole part after the split, as in "value_numseq".
                        if (parts.Contains("numseq"))
                        {
                            properties.IsNumberSequence = true;
                        }
                        return result;
                    }
                    catch (Exception e)
                    {

                        throw new Exception("Exception in sample: " + e.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Builds a one-column template in which every sample field gets fresh
        /// UploadFieldProperties, then wraps the first field with no controller, upload query, pick
        /// or popup action, or navigation.
        /// </summary>
        private static EditUploadFieldNode CreateSample()
        {
            NewDataSource dataSource;
            List<NewField> fields;
            NewField.CreateSamples(out dataSource, out fields);

            var template = new UploadQueryTemplate(new NewQuery());
            template.SetNumColumns(1);

            foreach (var field in fields)
            {
                field.UploadProperties = new UploadFieldProperties();
                template.UploadFields.Add(field);
            }

            return new EditUploadFieldNode(null, template, null, fields[0], null, null, null);
        }

        public ObservableCollection<UploadValueEditor> ValueEditors
        {
            get
            {
                return _valueEditors;
            }
        }

        public UploadValueEditor PrimaryValueEditor
        {
            get
            {
                // Null when the field has no values.
                return ValueEditors.FirstOrDefault();
            }
        }
        /// <summary>
        /// Each read creates a new command, and it has no CanExecute check; failures are reported
        /// through Atlas.
        /// </summary>
        public RelayCommand IncreaseNumColumnsCommand
        {
            get
            {
                return new RelayCommand(
                     () =>
                     {
                         try
                         {
                             UploadTemplate.NumColumns++;
                         }
                         catch (Exception ex)
                         {
                             Atlas.ShowErrorMessage("Failed to increase number of columns", ex);
                         }
                     });
            }
        }
        public RelayCommand DecreaseNumColumnsCommand
        {
            get
            {
                return new RelayCommand(
                     () =>
                     {
                         try
                         {
                             UploadTemplate.NumColumns--;
                         }
                         catch (Exception ex)
                         {
                             Atlas.ShowErrorMessage("Failed to Decrease number of columns", ex);
                         }
                     },
                     () => UploadTemplate.NumColumns > 1);
            }
        }
        /// <summary>
        /// Loads the entity of the field's data source, sorts its method names alphabetically, and
        /// shows them in a selector popup. Picking a method writes it to XppMethodName.
        /// </summary>
        public RelayCommand LookupTableMethods
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            Entity tableMetaData;
                            using (new BusyCursor())
                            {
                                // The busy cursor covers only the metadata fetch.
                                tableMetaData = Atlas.EntityByName(ConnectionName, Field.DataSource.Name);
                            }
                            if (tableMetaData == null)
                            {
                                throw new Exception("No entity found for column. Cannot retrieve method names.");
                            }
                            var methods = tableMetaData.Methods
                                .OrderBy(methodName => methodName)
                                .Select(methodName => new ValueItem { Value = methodName }).ToList();
                            // The current method, matched ignoring case, is moved to the top and
                            // preselected. For example, "init" matches "Init".
                            var selectedItem = methods.FirstOrDefault(item => item.Value.Equals(Field.UploadProperties.XppMethodName, StringComparison.InvariantCultureIgnoreCase));
                            if (selectedItem != null)
                            {
                                methods.Remove(selectedItem);
                                methods.Insert(0, selectedItem);
                                selectedItem.SetIsSelected(true);
                            }
                            var vm = new ValueSelectorViewModel(Atlas, methods, method =>
                            {
                                // A null selection clears the method name to an empty string.
                                // Either way, the popup closes.
                                Field.UploadProperties.XppMethodName = method == null ? string.Empty : method.Value;
                                TableMethodsLookupPopup.IsOpen = false;
                            });
                            TableMethodsLookupPopup.Content = vm;
                            TableMethodsLookupPopup.IsOpen = true;
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to lookup table methods", ex);
                        }
                    });
            }
        }
        public PopupViewModel TableMethodsLookupPopup { get; set; }
        public EditReferenceQueryViewModel ReferenceFieldEditor { get; set; }
        /// <summary>
        /// Clears forward history, then pushes and activates a selector pane limited to Table
        /// snippets with management turned off. On a pick, it pops back to the first page and
        /// activates it before passing the snippet on.
        /// </summary>
        public void PickReferenceFieldSnippet(Action<AtlasSnippet> snippetSelected)
        {
            Navigation.ClearForwardHistory();

            var snippetSelector = new SnippetsLibrarySelectorViewModel(Atlas,
                snippet => true, this,
                snippet =>
                {
                    var topLevelVm = Navigation.Pages.FirstOrDefault();
                    Navigation.PopUntilContent(topLevelVm);
                    Navigation.SetActive(topLevelVm, true);
                    snippetSelected(snippet);
                });
            snippetSelector.IsSnippetsManagementEnabled = false;
            snippetSelector.SupportedSnippetTypes = new[] { SnippetPresentationType.Table };
            snippetSelector.LoadSnippets();
            var snippetSelectorPane = new SnippetsLibrarySelectorPaneViewModel(snippetSelector);
            snippetSelectorPane.BackCommand = Navigation.PreviousCommand;
            Navigation.Push(snippetSelectorPane);
            Navigation.SetActive(snippetSelectorPane, true);
        }
        public void ShowPopup(ShowDialogParameter parameter)
        {
            // Forwards to the action given to the constructor.
            ShowPopupAction(parameter);
        }
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set
            {
                Set(() => ActiveTabIndex, ref _activeTabIndex, value);
            }
        }
        public bool IsAutoIncrementDate
        {
            // Reports true only while the template has multiple columns, whatever flag is stored
            // on the field.
            get { return UploadTemplate.HasMultiColumns && Field.UploadProperties.IsAutoIncrementDate; }
            set
            {
                Field.UploadProperties.IsAutoIncrementDate = value;
                // Setting true makes this field the template's auto-increment date column; setting
                // false sets that column to null.
                UploadTemplate.AutoIncrementDateColumn = value ? Field : null;
                RaisePropertyChanged(() => IsAutoIncrementDate);
            }
        }
        public override bool IsMissing => Field.IsMissing;

        /// <summary>
        /// Empty when the field is present. Otherwise fills MISSING_FIELD_ERROR_TEMPLATE with the
        /// field name and its data source name.
        /// </summary>
        public override string ErrorMessage
        {
            get
            {
                var field = Field;
                if (!IsMissing)
                {
                    return string.Empty;
                }
                return string.Format(MISSING_FIELD_ERROR_TEMPLATE, field.Name, field.DataSource.Name);
            }
        }
        #endregion
    }
}
