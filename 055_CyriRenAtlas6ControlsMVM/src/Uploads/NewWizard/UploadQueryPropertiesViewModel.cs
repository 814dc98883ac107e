/*
 * Backs the properties step for a new upload query: it holds the query, wraps its metadata in an
 * editor, and for journal uploads builds the list of header fields the user can pick as the return
 * field. The list starts with a "(None)" entry, then the fields that are already upload fields,
 * then the rest of the header entity's fields. Picking an entry through ReturnField writes that
 * field's key, or an empty string for "(None)", into Query.ReturnFieldKey. A command lets the user
 * pick a range, which is stored as the query's return insert location.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Common.Query;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Client.Shared;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard
{
    public class UploadQueryPropertiesViewModel : ViewModelBase, IHelpSource
    {

        #region Fields

        private ReturnFieldNode _returnField;
        private bool _isJournal;

        #endregion

        #region Constructor

        public UploadQueryPropertiesViewModel(IAtlasController atlas, NewUploadQuery query)
        {
            Atlas = atlas;
            Query = query;
            // Help is only created when a controller is given, so it stays null otherwise.
            if(Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.Properties);

            MetaDataEditor = new MetaDataEditorViewModel(Atlas, Query.MetaData);

            JournalHeaderColumns = new List<ReturnFieldNode>();
            // This node is a marker: the ReturnField setter checks for it by reference, and its
            // Field stays null.
            NoneReturnField = new ReturnFieldNode(Atlas) { Name = "(None)", Label = "(None)" };
            ReturnFieldNode selectedNode = NoneReturnField;

            if (Query != null)
            {
                // Non-journal queries get no columns, and ReturnField stays on the "(None)" entry.
                IsJournal = Query.UploadType == UploadQueryType.Journal;

                if (IsJournal)
                {
                    JournalHeaderColumns.Add(NoneReturnField);

                    var headerTable = Query.Template1.Query.PrimaryDataSource;

                    var fieldsEntity = Atlas.EntityByName(Query.Template1.Query.ConnectionName, headerTable.Name);
                    // Builds one node for each field of the entity whose name matches the primary
                    // data source, looked up in the query's connection.
                    var variableColumn = fieldsEntity.Fields.Values.Select(entityField => new ReturnFieldNode(Atlas)
                    {
                        Field = new NewField(headerTable, entityField),
                        Name = entityField.GetName(),
                        Label = entityField.GetLabel()
                    })
                        .ToList();
                        
                    var fixedColumn = new List<ReturnFieldNode>();
                    // Walking the upload fields in their own order makes the fixed part follow
                    // that order; upload fields with no match in the entity are skipped.
                    foreach (NewField selectedField in Query.Template1.UploadFields)
                    {
                        var variableMatch = variableColumn.FirstOrDefault(item => item.Field.Key.Equals(selectedField.Key));
                        if (variableMatch != null)
                        {
                            // Retain any custom labels which may have been applied to fields in the fixed column
                            variableMatch.Field = selectedField;

                            // Fixed fields go into a different (first) column. Remove from variable field
                            fixedColumn.Add(variableMatch);
                            variableColumn.Remove(variableMatch);
                        }
                    }

                    // Reconstruct the columns collection with separation between fixed and variable fields
                    JournalHeaderColumns.AddRange(fixedColumn);
                    // For example, entity fields A, B, C, D with upload fields C, A give the list
                    // (None), C, A, B, D.
                    JournalHeaderColumns.AddRange(variableColumn);

                    // The Field != null filter leaves out the "(None)" node; a stored key with no
                    // match falls back to "(None)".
                    if (!string.IsNullOrEmpty(Query.ReturnFieldKey))
                        selectedNode = (from item in JournalHeaderColumns where item.Field != null select item).FirstOrDefault(item => item.Field.Key.Equals(Query.ReturnFieldKey)) ?? NoneReturnField;
                }
            }

            // Assigning through the setter writes the key back into the query, so a stored key
            // that matched no column is replaced by an empty string.
            ReturnField = selectedNode;
        }

        #endregion

        #region Properties

        public List<ReturnFieldNode> JournalHeaderColumns { get; set; }
        public ReturnFieldNode NoneReturnField { get; set; }

        public IAtlasController Atlas { get; set; }
        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public NewUploadQuery Query { get; set; }

        public ReturnFieldNode ReturnField
        {
            get { return _returnField; }
            set
            {
                // Set raises PropertyChanged and returns true only when the value actually
                // changes, so the query is only updated on a real change.
                if(Set(() => ReturnField, ref _returnField, value))
                {
                    string returnField = string.Empty;
                    // A reference comparison, so only the shared "(None)" instance maps to an
                    // empty key.
                    if (value != NoneReturnField)
                        returnField = value.Field.Key;
                    Query.ReturnFieldKey = returnField;
                }
                    
            }
        }

        public bool IsJournal
        {
            get { return _isJournal; }
            set { Set(() => IsJournal, ref _isJournal, value); }
        }

        #endregion

        #region Design

        public static UploadQueryPropertiesViewModel Sample
        {
            get
            {
                try
                {
                    return new UploadQueryPropertiesViewModel(null, null);
                }
                catch (Exception ex)
                {
                    // Design-time failures are rethrown with the full text of the inner exception
                    // as the message.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static UploadQueryPropertiesViewModel SampleJournal
        {
            get
            {
                try
                {
                    // IsJournal is set after construction, so this sample shows journal mode with
                    // no header columns.
                    return new UploadQueryPropertiesViewModel(null, null)
                    {
                        IsJournal = true
                    };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        #endregion

        public bool IsTitleEditable { get; set; }

        /// <summary>
        /// Commands
        /// </summary>
        public RelayCommand PickReturnLocationCommand
        {
            get
            {
                // A new command is created on every read of the property.
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A null or empty pick leaves the current insert location unchanged.
                        string pickedRange = Atlas.Core.PickRange("Select return location");
                        if (!string.IsNullOrEmpty(pickedRange))
                            Query.ReturnFieldInsertLocation = pickedRange;
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown to the user instead of leaving the command handler.
                        Atlas.ShowErrorMessage("Failed to pick return location for journal", ex);
                    }
                });
            }
        }

        public HelpViewModel Help
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Pairs a query field with the name and label shown in the return-field list; the "(None)"
    /// entry has no field.
    /// </summary>
    public class ReturnFieldNode
    {
        public IAtlasController Atlas { get; set; }

        public string Label { get; set; }
        public NewField Field { get; set; }
        public string Name { get; set; }

        public ReturnFieldNode(IAtlasController atlas)
        {
            Atlas = atlas;
        }
    }
}
