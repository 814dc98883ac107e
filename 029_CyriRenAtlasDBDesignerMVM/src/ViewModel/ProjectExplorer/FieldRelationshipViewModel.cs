/*
 * Wraps one FieldRelationship, which pairs a From field (PkField) or a fixed Value with a To field
 * (FkField), for editing inside an EntityRelationshipViewModel. Setters write through to the model
 * and notify. The IDataErrorInfo indexer records per-column errors that IsValid reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class FieldRelationshipViewModel : BaseTreeNodeViewModel, IDataErrorInfo
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FieldRelationshipViewModel class.
        /// </summary>
        public FieldRelationshipViewModel ()
        {
            _fieldRelationship = new FieldRelationship();
        }

        public FieldRelationshipViewModel (FieldRelationship fieldRelationship)
        {
            // EntityRelationshipViewModel builds one of these per model entry and later reads
            // FieldRel back, so the object held here is the one placed in the relationship's list.
            _fieldRelationship = fieldRelationship;
        }

        #endregion

        /// <summary>
        /// The fieldRelationship used by this view model.
        /// </summary>
        private readonly FieldRelationship _fieldRelationship;

        #region Public properties

        /// <summary>
        /// The fieldRelationship used by this view model.
        /// </summary>
        public FieldRelationship FieldRel
        {
            get { return _fieldRelationship; }
        }

        public string PkField
        {
            get { return FieldRel.PkField; }
            set
            {
                if (FieldRel.PkField != value)
                {
                    FieldRel.PkField = value;
                    // PkField and Value are validated together, so a change to either also
                    // announces the other. With both empty and Value then set to "0", the PkField
                    // column's error clears when it is re-queried as well.
                    RaisePropertyChanged (PkFieldPropertyName);
                    RaisePropertyChanged ( ValuePropertyName);
                }
            }
        }

        public string FkField
        {
            get { return FieldRel.FkField; }
            set
            {
                if (FieldRel.FkField != value)
                {
                    FieldRel.FkField = value;
                    RaisePropertyChanged (FkFieldPropertyName);
                }
            }
        }

        public string Value
        {
            get { return FieldRel.Value; }
            set
            {
                if (FieldRel.Value != value)
                {
                    FieldRel.Value = value;
                    RaisePropertyChanged (ValuePropertyName);
                    RaisePropertyChanged (PkFieldPropertyName);
                }
            }
        }

        /// <summary>
        /// FkField must be non-empty. PkField and Value share a single rule that at least one of
        /// them is non-empty, so both columns report the same message when both are empty. Each
        /// call clears the column's Errors entry first, keeping one current entry per column.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                String result = String.Empty;
                this.Errors.Remove (columnName);
                switch (columnName)
                {
                    case FkFieldPropertyName:
                        if (string.IsNullOrEmpty (FkField))
                        {
                            result = "To field is required.";
                        }
                        break;
                    case PkFieldPropertyName:
                    case ValuePropertyName:
                        if (string.IsNullOrEmpty (Value) && string.IsNullOrEmpty (PkField))
                        {
                            result = "A value is required in either the From field or Value column.";
                        }
                        break;
                }

                if (!String.IsNullOrEmpty (result))
                {
                    this.Errors.Add (columnName, result);
                }

                return result;
            }
        }

        public string Error
        {
            get { return null; }
        }

        public override bool IsValid
        {
            // No child list: validity is only the absence of UI errors and of recorded column
            // errors.
            get { return (this.UIValidationErrorCount == 0 && this.Errors.Values.Count == 0); }
        }

        #endregion

        #region Public Constants

        public const string PkFieldPropertyName = "PkField";
        public const string FkFieldPropertyName = "FkField";
        public const string ValuePropertyName = "Value";

        #endregion
    }
}
