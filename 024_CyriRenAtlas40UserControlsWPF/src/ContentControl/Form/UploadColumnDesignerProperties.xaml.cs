/*
 * Backs a WPF form for editing the properties of a set of upload columns, keeping edits in a
 * model's draft properties until they are applied. The static constructor resolves every label ID
 * in one AtlasLabelResource call and stores the texts in static fields. The instance constructor
 * builds the model and binds the field list, grouped by data source label, and a date field list
 * that starts with a blank entry. Lookup buttons open modal dialogs whose callbacks write the
 * chosen text into the shared LookupCriteria property. The opening method reads that property
 * after ShowDialog returns and then clears it. The Apply, Previous and Next buttons pass the
 * selected column to ApplySettings, and Previous and Next then move the selection.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public partial class UploadColumnDesignerProperties : frmBase, INotifyPropertyChanged, IUploadDesignerView
    {
        /// <summary>
        /// Table name for the data source that Lookup_Table_Clicked builds when the draft column is
        /// a number sequence, so the range lookup uses this table instead of the column's own
        /// field.
        /// </summary>
        private const string STR_DEFAULT_NUMBER_SEQUENCE_TABLE = @"NumberSequenceTable";

        /// <summary>
        /// Field in that table, typed "Int64", given to the range lookup for number-sequence
        /// columns.
        /// </summary>
        private const string STR_DEFAULT_NUMBER_SEQUENCE_FIELD = @"NumberSequence";

        /// <summary>
        /// Label resource IDs. The static constructor requests each one from AtlasLabelResource and
        /// reads the result back by the same key. STR_XPLUSPLUS_ID and STR_TABLE_METHOD_ID are
        /// joined into one display text.
        /// </summary>
        public static string
            STR_TITLE_ID                                  = @"@LBL167",
            STR_FIELD_ID                                  = @"@LBL358",
            STR_APPLY_ID                                  = @"@LBL109",
            STR_FIELD_SETTINGS_ID                         = @"@LBL350",
            STR_FIELD_TYPE_ID                             = @"@LBL59",
            STR_IS_UNIQUE_ID                              = @"@LBL359",
            STR_IS_HIDDEN_ID                              = @"@LBL187",
            STR_DEFAULT_VALUE_ID                          = @"@LBL161",
            STR_VALUE_ID                                  = @"@LBL164",
            STR_FIELD_VALIDATION_ID                       = @"@LBL76",
            STR_INSTRUCTIONS_ID                           = @"@LBL369",
            STR_SEQUENCE_NUMBER_ID                        = @"@LBL12",
            STR_RANGES_ID                                 = @"@LBL266",
            STR_MIN_ID                                    = @"@LBL107",
            STR_MAX_ID                                    = @"@LBL64",
            STR_MANDATORY_ID                              = @"@LBL96",
            STR_SKIP_ZERO_ID                              = @"@LBL91",
            STR_DISABLE_ID                                = @"@LBL234",
            STR_NUMBER_OF_COLUMNS_ID                      = @"@LBL99",
            STR_DATE_FOR_CALCULATION_OF_COLUMNS_ID        = @"@LBL134",
            STR_DATE_FIELD_ID                             = @"@LBL331",
            STR_REPRESENTS_ID                             = @"@LBL402",
            STR_CALCULATION_ID                            = @"@LBL391",
            STR_TABLE_ID                                  = @"@LBL119",
            STR_OUTPUT_ID                                 = @"@LBL411",
            STR_FILTER_ID                                 = @"@LBL408",
            STR_FILTER_CRITERIA_ID                        = @"@LBL10",

            STR_XPLUSPLUS_ID                              = @"@LBL228",
            STR_TABLE_METHOD_ID                           = @"@LBL303",
            STR_NEW_SEQUENCE_NUMBER_ID                    = @"@LBL106";

        /// <summary>
        /// Display texts, each set once by the static constructor from its matching _ID field.
        /// STR_XPLUSPLUS_TABLE_METHOD is built from two labels instead.
        /// </summary>
        public static string
            STR_TITLE,
            STR_FIELD,
            STR_APPLY,
            STR_FIELD_SETTINGS,
            STR_FIELD_TYPE,
            STR_IS_UNIQUE,
            STR_IS_HIDDEN,
            STR_DEFAULT_VALUE,
            STR_VALUE,
            STR_FIELD_VALIDATION,
            STR_INSTRUCTIONS,
            STR_SEQUENCE_NUMBER,
            STR_RANGES,
            STR_MIN,
            STR_MAX,
            STR_MANDATORY,
            STR_SKIP_ZERO,
            STR_DISABLE,
            STR_NUMBER_OF_COLUMNS,
            STR_DATE_FOR_CALCULATION_OF_COLUMNS,
            STR_DATE_FIELD,
            STR_REPRESENTS,
            STR_REFPICK,
            STR_TABLE_LOOKUP,
            STR_PROPERTY_VALUE,
            STR_XPLUSPLUS_TABLE_METHOD,
            STR_NEW_SEQUENCE_NUMBER;

        /// <summary>
        /// These are declared below the ID fields, but static field initializers run before the
        /// static constructor body. So they already hold their values when lblIDs is built.
        /// </summary>
        public static readonly string
            STR_REFPICK_ID                                = @"@LBL285",
            STR_TABLE_LOOKUP_ID                           = @"@LBL253",
            STR_PROPERTY_VALUE_ID                         = @"@LBL101";

        /// <summary>
        /// Texts for the filter and calculation section. STR_FILTER_FIELD has no ID of its own and
        /// reuses the field label.
        /// </summary>
        public static string
            STR_FILTER_FIELD,
            STR_CALCULATION,
            STR_TABLE,
            STR_OUTPUT,
            STR_FILTER,
            STR_FILTER_CRITERIA;

        /// <summary>
        /// Runs once, before the type is first used. If the returned map lacks any requested ID,
        /// the Dictionary indexer throws KeyNotFoundException, which surfaces as a
        /// TypeInitializationException and leaves the form type unusable.
        /// </summary>
        static UploadColumnDesignerProperties()
        {
            // Every ID read from lblMap below must appear in this list, or the indexer lookup for
            // it fails.
            List<string> lblIDs = new List<string>
            {
                STR_TITLE_ID,
                STR_FIELD_ID,
                STR_APPLY_ID,
                STR_FIELD_SETTINGS_ID,
                STR_FIELD_TYPE_ID,
                STR_IS_UNIQUE_ID,
                STR_IS_HIDDEN_ID,
                STR_DEFAULT_VALUE_ID,
                STR_VALUE_ID,
                STR_FIELD_VALIDATION_ID,
                STR_INSTRUCTIONS_ID,
                STR_SEQUENCE_NUMBER_ID,
                STR_RANGES_ID,
                STR_MIN_ID,
                STR_MAX_ID,
                STR_MANDATORY_ID,
                STR_SKIP_ZERO_ID,
                STR_DISABLE_ID,
                STR_NUMBER_OF_COLUMNS_ID,
                STR_DATE_FOR_CALCULATION_OF_COLUMNS_ID,
                STR_DATE_FIELD_ID,
                STR_REPRESENTS_ID,
                STR_REFPICK_ID,
                STR_TABLE_LOOKUP_ID,
                STR_PROPERTY_VALUE_ID,
                STR_XPLUSPLUS_ID,
                STR_TABLE_METHOD_ID,
                STR_NEW_SEQUENCE_NUMBER_ID,
                STR_CALCULATION_ID,
                STR_TABLE_ID,
                STR_OUTPUT_ID,
                STR_FILTER_ID,
                STR_FILTER_CRITERIA_ID
            };

            // All labels are fetched in a single call instead of one call per ID.
            Dictionary<string, string> lblMap = AtlasLabelResource.GetLabels(lblIDs);
            STR_TITLE                                     = lblMap[STR_TITLE_ID];
            STR_FIELD                                     = lblMap[STR_FIELD_ID];
            STR_APPLY                                     = lblMap[STR_APPLY_ID];
            STR_FIELD_SETTINGS                            = lblMap[STR_FIELD_SETTINGS_ID];
            STR_FIELD_TYPE                                = lblMap[STR_FIELD_TYPE_ID];
            STR_IS_UNIQUE                                 = lblMap[STR_IS_UNIQUE_ID];
            STR_IS_HIDDEN                                 = lblMap[STR_IS_HIDDEN_ID];
            STR_DEFAULT_VALUE                             = lblMap[STR_DEFAULT_VALUE_ID];
            STR_VALUE                                     = lblMap[STR_VALUE_ID];
            STR_FIELD_VALIDATION                          = lblMap[STR_FIELD_VALIDATION_ID];
            STR_INSTRUCTIONS                              = lblMap[STR_INSTRUCTIONS_ID];
            STR_SEQUENCE_NUMBER                           = lblMap[STR_SEQUENCE_NUMBER_ID];
            STR_RANGES                                    = lblMap[STR_RANGES_ID];
            STR_MIN                                       = lblMap[STR_MIN_ID];
            STR_MAX                                       = lblMap[STR_MAX_ID];
            STR_MANDATORY                                 = lblMap[STR_MANDATORY_ID];
            STR_SKIP_ZERO                                 = lblMap[STR_SKIP_ZERO_ID];
            STR_DISABLE                                   = lblMap[STR_DISABLE_ID];
            STR_NUMBER_OF_COLUMNS                         = lblMap[STR_NUMBER_OF_COLUMNS_ID];
            STR_DATE_FOR_CALCULATION_OF_COLUMNS           = lblMap[STR_DATE_FOR_CALCULATION_OF_COLUMNS_ID];
            STR_DATE_FIELD                                = lblMap[STR_DATE_FIELD_ID];
            STR_REPRESENTS                                = lblMap[STR_REPRESENTS_ID];
            STR_REFPICK                                   = lblMap[STR_REFPICK_ID];
            STR_TABLE_LOOKUP                              = lblMap[STR_TABLE_LOOKUP_ID];
            STR_PROPERTY_VALUE                            = lblMap[STR_PROPERTY_VALUE_ID];
            // Joins the two labels with one space; for labels "A" and "B" the text is "A B".
            STR_XPLUSPLUS_TABLE_METHOD                    = string.Format("{0} {1}", lblMap[STR_XPLUSPLUS_ID], lblMap[STR_TABLE_METHOD_ID]);
            STR_NEW_SEQUENCE_NUMBER                       = lblMap[STR_NEW_SEQUENCE_NUMBER_ID];

            STR_FILTER_FIELD                              = STR_FIELD;
            STR_CALCULATION                               = lblMap[STR_CALCULATION_ID];
            STR_TABLE                                     = lblMap[STR_TABLE_ID];
            STR_OUTPUT                                    = lblMap[STR_OUTPUT_ID];
            STR_FILTER                                    = lblMap[STR_FILTER_ID];
            STR_FILTER_CRITERIA                           = lblMap[STR_FILTER_CRITERIA_ID];
        }

        /// <summary>
        /// Callback type that the constructor stores on the model as UpdateColumnPropertiesApplied;
        /// this form never invokes it.
        /// </summary>
        public delegate void UploadColumnPropertiesAppliedDelegate(int numColumns, UploadColumnNode affectedColumn);

        /// <summary>
        /// Shared slot for the lookups. A dialog callback writes the chosen value here while
        /// ShowDialog blocks, and the method that opened the dialog reads it afterwards. Most of
        /// those methods reset it to null afterwards so a later lookup does not see a stale value.
        /// </summary>
        public string LookupCriteria { get; set; }

        /// <summary>
        /// Property for the DesignerProperties object model
        /// </summary>
        public UploadColumnDesignerPropertiesModel ColumnPropertiesModel { get; set; }

        #region Constructor

        /// <summary>
        /// Wraps the model's DateColumns for the date field list.
        /// </summary>
        readonly CollectionContainer _dateColumnList = new CollectionContainer();
        /// <summary>
        /// Holds a single empty string, shown ahead of the date columns as a "no date field"
        /// choice.
        /// </summary>
        readonly CollectionContainer _dateColumnListNull = new CollectionContainer();

        /// <summary>
        /// Query handed to the range lookup in GeReference_TableLookup; LookupReference takes its
        /// query from the caller instead.
        /// </summary>
        protected Query _query;

        /// <summary>
        /// Designer property form constructor
        /// </summary>
        /// <param name="host">
        /// Host control that instantiates the designer property form (the designer workspace)
        /// </param>
        /// <param name="connectionName"></param>
        /// <param name="selectedColumns"></param>
        /// <param name="numColumns"></param>
        /// <param name="settingsAppliedDelegate">
        /// Delgate reference to the update parent method
        /// Updates modified properties from the parent form's class object model
        /// </param>
        public UploadColumnDesignerProperties(AtlasUserControlBase host, string connectionName, List<UploadColumnNode> selectedColumns, int numColumns,
            UploadColumnPropertiesAppliedDelegate settingsAppliedDelegate, Query query, List<UploadDataSourceRelation> dataSourceRelations)
            : base(host)
        {
            // The model receives this form as its view, along with the host, the connection, the
            // selected columns and the data source relations.
            ColumnPropertiesModel = new UploadColumnDesignerPropertiesModel(this, host, connectionName, selectedColumns, numColumns, dataSourceRelations);

            _query = query;
            ColumnPropertiesModel.UpdateColumnPropertiesApplied = settingsAppliedDelegate;

            // Must run before lstFields, lstDateField and the text boxes are touched, because
            // those are created from the XAML here.
            InitializeComponent();

            // ItemsSource is set before SelectedItem so that the active column is already among
            // the items when it is selected.
            lstFields.ItemsSource = ColumnPropertiesModel.SelectedColumns;
            lstFields.SelectedItem = ColumnPropertiesModel.ActiveColumn;

            // Group columns by source
            CollectionViewSource.GetDefaultView(lstFields.ItemsSource).GroupDescriptions.Add(new PropertyGroupDescription("DataSource.Label"));

            // The XAML bindings resolve against the model once it becomes the DataContext.
            DataContext = ColumnPropertiesModel;
            // The blank item comes first, so for date columns D1 and D2 the list shows "", D1, D2.
            _dateColumnListNull.Collection = new [] {string.Empty}; 
            _dateColumnList.Collection = ColumnPropertiesModel.DateColumns;
            // CompositeCollection merges both containers into one list source without copying
            // DateColumns into a new list.
            CompositeCollection compColl = new CompositeCollection {_dateColumnListNull, _dateColumnList};
            lstDateField.ItemsSource = compColl;
            lstDateField.DataContext = ColumnPropertiesModel;

            // Set the position to the top-right of the screen
            Location();
        }

        #endregion Constructor

        #region Events
        /// <summary>
        /// Event handler for click of apply properties row button (bottom of settings tree)
        /// </summary>
        private void ApplyChanges_Clicked(object sender, RoutedEventArgs e)
        {
            // Commits the draft to the selected column. With nothing selected, the cast yields
            // null and null is passed to ApplySettings.
            ColumnPropertiesModel.ApplySettings((UploadColumnNode)lstFields.SelectedItem);
        }

        private void Form_Closing(object sender, CancelEventArgs e)
        {
            // Tidying up before exit
            ColumnPropertiesModel.SelectedColumns.Clear();
        }

        #endregion Events

        #region Implementation of INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for the property name
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged(String propertyName)
        {
            // When no handler is attached the event is not raised at all.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Implementation of InotifyPropertyChanged interface

        #region Override lookup methods

        private string GetReference_Pick()
        {
            // Opens the reference editor seeded with the current default-value text and returns
            // whatever it yields. Focus() afterwards brings keyboard focus back to this form.
            string result = ReferenceHelper.PerformReferenceEdit(MainWindow, txtDefaultValue.Text, STR_DEFAULT_VALUE);
            Focus();

            return result;
        }

        private string GeReference_TableLookup(string existingFieldCriteria, FieldOutputField lookupField)
        {
            // The numeric and boolean arguments are passed through as they stand.
            var lookupForm = new frmRangeLookup(50, lookupField, MainWindow, _query, false);

            // Looks for a selected column named "DataAreaId", ignoring case. If found, its default
            // value, or an empty string when that is null, becomes the lookup's Company; otherwise
            // Company is left untouched.
            UploadColumnNode company = ColumnPropertiesModel.SelectedColumns.FirstOrDefault(col => col.Name.Equals("DataAreaId", StringComparison.InvariantCultureIgnoreCase));
            if(company != null)
                lookupForm.Company = company.ColumnProperties.DefaultValue ?? string.Empty;

            // The applied criteria arrive through GetReference_TableLookup_Done, which stores them
            // in LookupCriteria.
            lookupForm.RangeCriteriaApply += GetReference_TableLookup_Done;

            lookupForm.lblFieldName.Content = lookupField.Name;
            lookupForm.txtFieldName.Text = existingFieldCriteria;

            // Preset to the existing text, so closing the dialog without applying returns the old
            // criteria unchanged.
            LookupCriteria = existingFieldCriteria;
            lookupForm.ShowDialog();

            string result = LookupCriteria;
            // Cleared so a later lookup that does not preset the slot cannot read this value.
            LookupCriteria = null;

            return result;
        }

        private void GetReference_TableLookup_Done(string criteria)
        {
            LookupCriteria = criteria;
        }

        private string GetReference_MethodNames(string existingFieldCriteria)
        {
            // Needs a non-null ActiveColumn with a data source; its name and the connection select
            // the root passed to the method-name form.
            Aot root = MainWindow.Client.AotByName(ColumnPropertiesModel.ConnectionName, ColumnPropertiesModel.ActiveColumn.DataSource.Name);

            // Preset so that cancelling returns the existing method text.
            LookupCriteria = existingFieldCriteria;
            var lookupForm = frmDocumentProperties.CreateAOTMethodNameForm(root, existingFieldCriteria, MainWindow,
                (selItems) =>
                {
                    // Runs when the user confirms a selection and turns the selected items into a
                    // method name.
                    LookupCriteria = frmDocumentProperties.GetAOTMethodName(selItems);
                });

            lookupForm.ShowDialog();

            string result = LookupCriteria;
            LookupCriteria = null;

            return result;
        }

        /// <summary>
        /// Callback for the child field list selection in Lookup_Table_Clicked; it stores the
        /// selection's key.
        /// </summary>
        private void GetReferenceFieldKey(List<SelectableEntryBase> selectedItems)
        {
            LookupCriteria = frmDocumentProperties.GetUploadFieldKey(selectedItems);
        }

        /// <summary>
        /// Callback for the parent field list selection; it stores the selected field name.
        /// </summary>
        private void GetReferenceFieldName(List<SelectableEntryBase> selectedItems)
        {
            LookupCriteria = frmDocumentProperties.GetUploadFieldName(selectedItems);
        }

        private string GetReference_DocumentProperties()
        {
            var lookupForm = frmDocumentProperties.CreateCustomDocumentPropertiesForm(MainWindow, GetReference_DocumentProperties_Done);

            // Starts from null, unlike the other lookups. Closing the dialog without a selection
            // therefore returns null and clears the target property.
            LookupCriteria = null;
            lookupForm.ShowDialog();

            string result = LookupCriteria;
            LookupCriteria = null;

            return result;
        }

        private void GetReference_DocumentProperties_Done(List<SelectableEntryBase> selectedItems)
        {
            string criteria = frmDocumentProperties.GetDocumentProperties(selectedItems);
            var lookupCriteria = criteria.Length > 0 ? criteria : string.Empty;

            LookupCriteria = lookupCriteria;
        }
        #endregion

        #region IReferenceView (Lookups onto the form)
        /// <summary>
        /// Used within methods to allow programmatic calls to the pick from system form
        /// </summary>
        public string PickReference()
        {
            // Public entry point that runs the same pick as the RefPick buttons.
            return GetReference_Pick();
        }

        public string LookupReference(Query query, Field field, string criteria)
        {
            // Uses the caller's query and field and sets no Company. The result is kept in a
            // captured local instead of LookupCriteria, so the shared slot is not touched. Without
            // an apply, the original criteria are returned.
            var lookupForm = new frmRangeLookup(50, field, MainWindow, query, false);

            string lookupCriteria = criteria;
            lookupForm.RangeCriteriaApply += (result) =>
            { 
                lookupCriteria = result;
            };

            lookupForm.lblFieldName.Content = field.Name;
            lookupForm.txtFieldName.Text = criteria;

            lookupForm.ShowDialog();

            return lookupCriteria;
        }

        public void NotifyException(string message, Exception exception)
        {
            // Puts the message and the exception's message on separate lines. A null exception
            // would throw when .Message is read.
            var c = String.Format("{0}\r\n{1}", message, exception.Message);

            // The same text goes both to an error box and to the event log, the log also receiving
            // the exception.
            MessageBox.Show(c, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Error);
            AtlasEventLog.Write(c, exception);
        }

        #endregion
        #region Events for lookups
        // Lookup control (Ref pick) button event handler
        private void Lookup_RefPick_Clicked(object sender, RoutedEventArgs e)
        {
            // This should be clear to empty the field
            ColumnPropertiesModel.DraftColumnProperties.DefaultValue = GetReference_Pick();
        }


        // Lookup control (Table lookup) button event handler
        private void Lookup_Table_Clicked(object sender, RoutedEventArgs e)
        {
            // Chooses the lookup by the draft field type: parent field list, child field list, or
            // otherwise a range lookup on a field.
            if (ColumnPropertiesModel.DraftColumnProperties.FieldType == FieldType.ParentFieldList)
            {
                // Offers the active column's parent fields under the model's connection. The
                // callback stores the chosen field name in LookupCriteria.
                var lookupForm = frmDocumentProperties.CreateUploadNodeSelectionForm(
                    ColumnPropertiesModel.GetParentFieldsForColumn(ColumnPropertiesModel.ConnectionName, ColumnPropertiesModel.ActiveColumn.Column), true, MainWindow, GetReferenceFieldName);
                lookupForm.ShowDialog();

                // LookupCriteria is not reset here. If the dialog closes without the callback
                // firing, DefaultValue gets whatever the slot held, which is null after any
                // earlier lookup that cleared it.
                ColumnPropertiesModel.DraftColumnProperties.DefaultValue = LookupCriteria;
            }
            else if (ColumnPropertiesModel.DraftColumnProperties.FieldType == FieldType.ChildFieldList)
            {
                // Offers the active column's child fields; the callback stores the selection's
                // key.
                var lookupForm = frmDocumentProperties.CreateUploadNodeSelectionForm(
                    ColumnPropertiesModel.GetChildFieldsForColumn(ColumnPropertiesModel.ActiveColumn.Column), false, MainWindow, GetReferenceFieldKey);
                lookupForm.ShowDialog();

                ColumnPropertiesModel.DraftColumnProperties.DefaultValue = LookupCriteria;
            }
            else
            {
                FieldOutputField field = null;
                // Number-sequence columns look up the fixed table and field constants; other
                // columns look up the field derived from the active column.
                if (ColumnPropertiesModel.DraftColumnProperties.IsNumberSequence)
                {
                    var ds = new DataSource(DataSourceType.Table, STR_DEFAULT_NUMBER_SEQUENCE_TABLE);
                    field = new FieldOutputField(STR_DEFAULT_NUMBER_SEQUENCE_FIELD, Aggregation.None, false, "Int64", ds);
                }
                else
                {
                    field = UploadDesignerUtility.GetFieldFromColumn(ColumnPropertiesModel.ActiveColumn.Column);
                }

                // Seeded with the text currently in the default-value box.
                ColumnPropertiesModel.DraftColumnProperties.DefaultValue = GeReference_TableLookup(txtDefaultValue.Text, field);
            }
        }


        // Lookup control (property pick) button event handler
        private void Lookup_Property_Clicked(object sender, RoutedEventArgs e)
        {
            // This should be clear to empty the field
            ColumnPropertiesModel.DraftColumnProperties.DefaultValue = GetReference_DocumentProperties();
        }

        // Lookup control (Method Pick from System) button event handler
        private void Lookup_Method_RefPick_Clicked(object sender, RoutedEventArgs e)
        {
            // This should be clear to empty the field
            ColumnPropertiesModel.DraftColumnProperties.MethodCall = GetReference_Pick();
        }

        // Lookup control (Method Lookup from System) button event handler
        private void Lookup_Method_Table_Clicked(object sender, RoutedEventArgs e)
        {
            // Seeded with the method text box, so cancelling leaves MethodCall at its current
            // text.
            ColumnPropertiesModel.DraftColumnProperties.MethodCall = GetReference_MethodNames(txtXPPTableMethod.Text);
        }

        // Lookup control (Method Property Pick) button event handler
        private void Lookup_Method_Property_Clicked(object sender, RoutedEventArgs e)
        {
            // This should be clear to empty the field
            ColumnPropertiesModel.DraftColumnProperties.MethodCall = GetReference_DocumentProperties();
        }
        #endregion

        #region Button Events
        /// <summary>
        /// Event handler for click of previous field button
        /// </summary>
        private void PreviousField_Clicked(object sender, RoutedEventArgs e)
        {
            // The column being left is applied first, and this happens even when the selection
            // cannot move.
            ColumnPropertiesModel.ApplySettings((UploadColumnNode)lstFields.SelectedItem);

            // At index 0 this gives -1, so the selection stays on the first field. With no
            // selection (-1) it gives -2, which also does not move.
            int selectedIndex = lstFields.SelectedIndex - 1;
            if (selectedIndex >= 0)
            {
                lstFields.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Event handler for click of next field button
        /// </summary>
        private void NextField_Clicked(object sender, RoutedEventArgs e)
        {
            ColumnPropertiesModel.ApplySettings((UploadColumnNode)lstFields.SelectedItem);

            int selectedIndex = lstFields.SelectedIndex + 1;
            // With 5 items and index 4, 5 is not below 5, so the selection stays on the last
            // field. With no selection (-1), it moves to index 0.
            if (selectedIndex < lstFields.Items.Count)
            {
                lstFields.SelectedIndex = selectedIndex;
            }
        }
        #endregion
    }
}
