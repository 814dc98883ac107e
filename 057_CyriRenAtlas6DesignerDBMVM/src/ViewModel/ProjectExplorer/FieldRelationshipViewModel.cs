using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using ServerResources = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer {
    /// <summary>
    /// Field relationship view model class definition
    /// </summary>

    public class FieldRelationshipViewModel:BaseTreeNodeViewModel, IDataErrorInfo
    {
        #region "Fields"

        /// <summary>
        /// The relationship model this view model edits; it is always set, since the parameterless
        /// constructor creates an empty one.
        /// </summary>
        readonly ServerResources.Model.FieldRelationship _fieldRelationship;

        #endregion

        #region "Construction"

        /// <summary>
        /// Initializes a new instance of the FieldRelationshipViewModel class
        /// </summary>
       
        public FieldRelationshipViewModel()
        {
            _fieldRelationship = new ServerResources.Model.FieldRelationship();
        }

        /// <summary>
        /// Initializes a new instance of the FieldRelationshipViewModel class
        /// </summary>
        /// <param name="fieldRelationship"></param>
        
        public FieldRelationshipViewModel(ServerResources.Model.FieldRelationship fieldRelationship)
        {
            // The given model is kept by reference, so edits here change it directly.
            _fieldRelationship = fieldRelationship;
        }
        #endregion
        #region "Properties"

        /// <summary>
        /// Gets the field relationship.
        /// </summary>
        /// <value>The field relationship.</value>
        public ServerResources.Model.FieldRelationship FieldRel
        {
            get { return _fieldRelationship; }
        }

        /// <summary>
        /// Gets or sets the name of the pk field.
        /// </summary>
        /// <value>The name of the pk field.</value>
        public string PkField
        {
            get { return FieldRel.PkField; }
            set
            {
                if (FieldRel.PkField != value)
                {
                    FieldRel.PkField = value;
                    // PkField and Value are validated together, so a change to one raises both and
                    // the view re-checks the pair.
                    RaisePropertyChanged(PkFieldPropertyName);
                    RaisePropertyChanged(ValuePropertyName);
                }
            }
        }

        public const string PkFieldPropertyName = "PkField";

        /// <summary>
        /// Gets or sets the name of the fk field.
        /// </summary>
        /// <value>The name of the fk field.</value>
        public string FkField
        {
            get { return FieldRel.FkField; }
            set
            {
                if (FieldRel.FkField != value)
                {
                    FieldRel.FkField = value;
                    RaisePropertyChanged(FkFieldPropertyName);
                }
            }
        }

        public const string FkFieldPropertyName = "FkField";

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get { return FieldRel.Value; }
            set
            {
                if (FieldRel.Value != value)
                {
                    FieldRel.Value = value;
                    // Raised with PkField for the same reason: either column alone clears the
                    // error on both.
                    RaisePropertyChanged(ValuePropertyName);
                    RaisePropertyChanged(PkFieldPropertyName);
                }
            }
        }

        public const string ValuePropertyName = "Value";

        #endregion

        #region "Data Validation"

        /// <summary>
        /// Gets the <see cref="System.String"/> with the specified column name.
        /// </summary>
        /// <value>The <see cref="System.String"/>.</value>
        public string this[string columnName]
        {
            get
            {
                var message = string.Empty;
                // The stale entry for this column is removed first, so Errors holds only the
                // latest result and a fixed column stops counting against IsValid.
                Errors.Remove(columnName);
                switch (columnName)
                {
                    case FkFieldPropertyName:
                        if (string.IsNullOrEmpty(FkField))
                        {
                            message = "To field is required.";
                        }
                        break;
                    case PkFieldPropertyName:
                        // From and Value are alternatives; the rule fails only when both are null
                        // or empty. For example, PkField "Id" with an empty Value passes.
                        if (string.IsNullOrEmpty(PkField) && string.IsNullOrEmpty(Value))
                        {
                            message = "A value is required in either the From field or Value column.";
                        }

                        break;
                    case ValuePropertyName:
                        if ((string.IsNullOrEmpty(Value)) && (string.IsNullOrEmpty(PkField)))
                        {
                            message = "A value is required in either the From field or Value column.";
                        }
                        break;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    // Errors is keyed by column name, and the Remove above keeps Add from meeting
                    // a duplicate key.
                    Errors.Add(columnName, message);
                }

                return message;
            }
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <returns>An error message indicating what is wrong with this object. The default is an empty string ("").</returns>
        public string Error
        {
            // Per-column messages come from the indexer, so the object-level error is always
            // empty.
            get { return string.Empty; }
        }
        #endregion
        public override bool IsValid
        {
            get
            {
                // Valid only when the view reports no binding errors and the last indexer pass
                // left no entries in Errors.
                return UIValidationErrorCount == 0 && Errors.Values.Count == 0;
            }
        }

    }
}
