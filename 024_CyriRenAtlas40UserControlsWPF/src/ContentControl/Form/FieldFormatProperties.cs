/*
 * A dialog for editing the display format of output fields one at a time. The static constructor
 * loads the localized label texts once; if loading fails, the exception is logged and the labels
 * left unassigned stay null. The host constructor builds a FieldFormatPropertiesModel from the
 * fields, selects the current field and binds the model as DataContext. Apply commits the selected
 * field's edit, and the next and previous buttons step through the field list.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for FieldFormatProperties.xaml
    /// </summary>
    public partial class FieldFormatProperties  : frmBase
    {
        /// <summary>
        /// These IDs are read by the static constructor; static field initializers run before its
        /// body, so they are already assigned.
        /// </summary>
        public static string STR_TITLE_FORMAT_ID = "@LBL54", //Format [Title]
        STR_NUMBER_OF_DECIMALS_ID = "@LBL173", //Number of decimals
        STR_THOUSAND_SEPARATOR_ID = "@LBL105", //Use 1000 separator
        STR_DATEFORMAT_ID = "@LBL147", //Dateformat
        STR_APPLY_ID = "@LBL109", //Apply
        STR_FIELD_ID = "@LBL50"; //Field

        public static string STR_TITLE_FORMAT, STR_NUMBER_OF_DECIMALS, STR_THOUSAND_SEPARATOR, STR_DATEFORMAT, STR_APPLY, STR_FIELD;
        /// <summary>
        /// Fetches all labels in one call. A missing ID makes the dictionary indexer throw, which
        /// is caught and logged and leaves that label and those after it null. The decimals label
        /// gets a trailing colon.
        /// </summary>
        static FieldFormatProperties()
        {
            try
            {
                Dictionary<string, string> ltempLabelDict = AtlasLabelResource.GetLabels(
                    new List<string> {STR_TITLE_FORMAT_ID,
                                      STR_NUMBER_OF_DECIMALS_ID,
                                      STR_THOUSAND_SEPARATOR_ID,
                                      STR_DATEFORMAT_ID,
                                      STR_APPLY_ID,
                                      STR_FIELD_ID});

                STR_TITLE_FORMAT = ltempLabelDict[STR_TITLE_FORMAT_ID];
                STR_NUMBER_OF_DECIMALS = ltempLabelDict[STR_NUMBER_OF_DECIMALS_ID] + ":";
                STR_THOUSAND_SEPARATOR = ltempLabelDict[STR_THOUSAND_SEPARATOR_ID];
                STR_DATEFORMAT = ltempLabelDict[STR_DATEFORMAT_ID];
                STR_APPLY = ltempLabelDict[STR_APPLY_ID];
                STR_FIELD = ltempLabelDict[STR_FIELD_ID];
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write(ex);
            }
        }

        // Model
        private readonly FieldFormatPropertiesModel _model;

        /// <summary>
        /// Leaves Model null and sets no DataContext or list sources.
        /// </summary>
        public FieldFormatProperties()
        {
            this.InitializeComponent();
        }

        public FieldFormatProperties(AtlasUserControlBase host,
            FieldOutputField currentField, 
            IEnumerable<FieldOutputField> fields
            ) : base(host)
        {
            // The model and its selection exist before DataContext is assigned, so the bound view
            // first sees the current field already in edit.
            _model = new FieldFormatPropertiesModel(fields);
            _model.SetSelectedField(currentField);

            InitializeComponent();
            Location();

            DataContext = Model;

            // The list is bound to the model's own collection, so its SelectedIndex values line up
            // with Model.Fields indices.
            lstFields.ItemsSource = _model.Fields;
            lstDateFormat.ItemsSource = _dateFormat;
        }

        public FieldFormatPropertiesModel Model
        {
            get { return this._model; }
        }

        /// <summary>
        /// Commits only the selected field. Pending changes on a field the user switched away from
        /// were already cancelled by the model.
        /// </summary>
        private void Event_Apply(object sender, EventArgs e)
        {
            try
            {
                Model.Apply();
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write(ex);
            }
        }

        /// <summary>
        /// A null first entry means no date format. Each other entry is a composite format string
        /// with a .NET date specifier; for example "{0:yyyy}" shows a date as a four-digit year.
        /// Field initializers run before the constructor body, so the list is ready when it is
        /// assigned to lstDateFormat.
        /// </summary>
        private readonly List<string> _dateFormat = new List<string> 
        { null, "{0:d}", "{0:D}", "{0:M}", "{0:Y}", 
          "{0:dd}", "{0:ddd}", "{0:dddd}", "{0:MM}", "{0:MMM}", "{0:MMMM}", 
          "{0:yy}", "{0:yyyy}"
        };

        /// <summary>
        /// Stops at the last field: with three fields, index 2 stays at 2. An index of -1 (no
        /// selection) moves to 0.
        /// </summary>
        private void Event_NextField(object sender, EventArgs e)
        {
            try
            {
                if (lstFields.SelectedIndex < Model.Fields.Count - 1)
                {
                    lstFields.SelectedIndex += 1;
                }
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write(ex);
            }
        }

        /// <summary>
        /// Stops at the first field; with no selection (-1) nothing changes.
        /// </summary>
        private void Event_PreviousField(object sender, EventArgs e)
        {
            try
            {
                if (lstFields.SelectedIndex > 0)
                {
                    lstFields.SelectedIndex -= 1;
                }
            }
            catch (Exception ex)
            {
                AtlasCommon.AtlasEventLog.Write(ex);
            }
        }
    }
}
