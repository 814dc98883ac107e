/*
 * View model for one field of a NewDataSource in the query wizard. It resolves which label to
 * show, which aggregations the field's type allows and its key inside the data-source tree. Copies
 * are made with Duplicate, called from NewDataSource.Duplicate, which binds each copy to the new
 * data source. The static sample builders return a data source with matching field and filter
 * lists for design-time use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewField : ViewModelBase, IOutputField
    {
        private string _defaultLabel;
        private string _customLabel;
        private string _CustomDisplayLabel;
        private DataFieldProperties _dataProperties;
        private bool _isMissingLink;
        private bool _isInUse;

        /// <summary>
        /// The entity field, when given, supplies Name, SystemLabel and Type. Otherwise the caller
        /// sets them, as the sample builders and Duplicate do.
        /// </summary>
        public NewField(NewDataSource dataSource, EntityField entityField = null)
        {
            StyleProperties = new StyleFieldProperties();
            
            DataSource = dataSource;

            // DataProperties is set here so that Duplicate and GetComputedType can read it without
            // a null check.
            DataProperties = new DataFieldProperties();

            if (entityField != null)
            {
                Name = entityField.GetName();
                SystemLabel = entityField.GetLabel();
                Type = entityField.GetFieldType();
            }
        }

        #region Variables
        public NewDataSource DataSource { get; set; }

        public String Name { get; set; }

        public string SystemLabel
        {
            // Never returns null, so callers can test its length directly.
            get { return _defaultLabel ?? string.Empty; }
            set { _defaultLabel = value;  }
        }

        /// <summary>
        /// Picks the first non-empty of CustomDisplayLabel, then SystemLabel, then Name.
        /// CustomLabel is not part of this choice.
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(CustomDisplayLabel))
                {
                    return CustomDisplayLabel;
                }

                if (!string.IsNullOrEmpty(SystemLabel))
                {
                    return SystemLabel;
                }

                return Name;
            }
        }

        public string CustomLabel
        {
            get { return _customLabel ?? string.Empty; }
            set { Set(() => CustomLabel, ref _customLabel, value); }
        }

        public string CustomDisplayLabel
        {
            get
            {
                return _CustomDisplayLabel;
            }

            set
            {
                // Set returns true only when the value really changes, so DisplayLabel is notified
                // only on a real change.
                if (Set(() => CustomDisplayLabel, ref _CustomDisplayLabel, value))
                {
                    RaisePropertyChanged(() => DisplayLabel);
                }
            }
        }

        public string Type { get; set; }

        public String Key
        {
            // Needs DataSource to be set; the key is made from the data source's Key and this
            // field's Name.
            get { return Constants.CreateFieldKey(DataSource.Key, Name); }
        }

        public DataFieldProperties DataProperties
        {
            get { return _dataProperties; }
            set { Set(() => DataProperties, ref _dataProperties, value); }
        }

        public bool IsNumeric
        {
            get
            {
                return !string.IsNullOrEmpty(Type) && TypeUtil.IsNumeric(Type);
            }
        }

        /// <summary>
        /// Builds a new list on each read. A numeric type gets the formula set when the owning
        /// query is a formula and the non-numeric-formula set otherwise. Enum, VarString and String
        /// get the non-numeric set. Any other type, such as a date, gets an empty list, which makes
        /// IsSupportAggregation false.
        /// </summary>
        public IList<AggregationTypeViewModel> SupportedAggregations
        {
            get
            {
                IList<AggregationTypeViewModel> aggregations = new List<AggregationTypeViewModel>();

                if (IsNumeric)
                {
                    // The null-conditional chain treats a missing data source or query as a
                    // non-formula query.
                    if (DataSource?.Query?.IsFormula == true)
                    {
                        aggregations = AggregationTypeViewModel.FormulaNumericAggregations;
                    }
                    else
                    {
                        aggregations = AggregationTypeViewModel.NonFormulaNumericAggregations;
                    }
                }
                else
                {
                    switch (Type)
                    {
                        case "Enum":
                        case "VarString":
                        case "String":
                            aggregations = AggregationTypeViewModel.NonNumericAggregations;
                            break;
                    }
                }

                return aggregations;
            }
        }

        public bool IsSupportAggregation
        {
            get
            {
                return SupportedAggregations.Count > 0;
            }
        }

        public bool IsDate
        {
            get
            {
                return !string.IsNullOrEmpty(Type) && TypeUtil.IsDate(Type);
            }
        }

        public bool IsMissingLink
        {
            get { return _isMissingLink; }
            set { Set(() => IsMissingLink, ref _isMissingLink, value); }
        }

        public bool IsInUse
        {
            get { return _isInUse; }
            set { Set(() => IsInUse, ref _isInUse, value); }
        }

        public StyleFieldProperties StyleProperties { get; set; }

        public bool IsMissing { get; set; }

        public UploadFieldProperties UploadProperties { get; set; }

        public override string ToString()
        {
            return Name + ", " + DisplayLabel + ", " + Type;
        }

        /// <summary>
        /// Matches by exact, case-sensitive name and data source key.
        /// </summary>
        public bool IsEqual(string dataSourceKey, string fieldName)
        {
            return Name.Equals(fieldName) && DataSource.Key.Equals(dataSourceKey);
        }

        /// <summary>
        /// Besides name and key, both fields must belong to the same query instance, so a field and
        /// its copy in a duplicated query are not equal.
        /// </summary>
        public bool IsEqual(NewField field)
        {
            return field != null && Name.Equals(field.Name) && DataSource.Key.Equals(field.DataSource.Key) &&
                   ReferenceEquals(DataSource.Query, field.DataSource.Query);
        }
        #endregion

        #region Sample

        /// <summary>
        /// Overload that drops the sample filters.
        /// </summary>
        public static void CreateSamples(out NewDataSource dsReply, out List<NewField> outFields)
        {
            List<NewFilter> filters;
            CreateSamples(out dsReply, out outFields, out filters);
        }

        public static void CreateSamples(out NewDataSource dsReply, out List<NewField> outFields, out List<NewFilter> outFilters)
        {
            CreateSampleCustTrans(out dsReply, out outFields, out outFilters);
        }

        public static void CreateSampleCustTrans(out NewDataSource dsReply, out List<NewField> outFields, out List<NewFilter> outFilters)
        {
            NewDataSource ds = NewDataSource.CreateSample("CustTrans", "Customer Transactions");

            string[][] fieldDefs = new string[][]
            {
                new string[] {"AccountNum", "Customer Account", "String"},
                new string[] {"AmountMST", "Amount", "Real"},
                new string[] {"Qty", "Quantity", "Integer"},
                new string[] {"RecId", "Record Id", "Int64"},
                new string[] {"modifiedDate", "Modified Date", "Date"},
                new string[] {"TransDate", "Transaction Date", "DateTime"}
            };

            dsReply = ds;
            outFields =
                fieldDefs.Select(f => new NewField(ds, null) {Name = f[0], SystemLabel = f[1], Type = f[2]}).ToList();
            // The filters are built from the same definitions as the fields, one per field.
            outFilters =
                fieldDefs.Select(f => new NewFilter(ds, null) {Name = f[0], Label = f[1], Type = f[2]}).ToList();
        }

        public static void CreateSampleCustTable(out NewDataSource dsReply, out List<NewField> outFields, out List<NewFilter> outFilters)
        {
            NewDataSource ds = NewDataSource.CreateSample("CustTable", "Customers");

            string[][] fieldDefs = new string[][]
            {
                new string[] {"AccountNum", "Customer Account", "String"},
                new string[] {"CustGroup", "Customer group", "String"},
                new string[] {"Name", "Name", "String"},
                new string[] {"CreditLimit", "Credit Limit", "Real"}
            };
            
            dsReply = ds;
            outFields =
                fieldDefs.Select(f => new NewField(ds, null) {Name = f[0], SystemLabel = f[1], Type = f[2]}).ToList();
            outFilters =
                fieldDefs.Select(f => new NewFilter(ds, null) {Name = f[0], Label = f[1], Type = f[2]}).ToList();
        }
        #endregion

        /// <summary>
        /// Copies name, type, labels, IsMissing and duplicates of the data and style properties.
        /// IsInUse, IsMissingLink, UploadProperties and ContextQueries start at their defaults on
        /// the copy.
        /// </summary>
        public NewField Duplicate(NewDataSource dataSource)
        {
            return new NewField(dataSource, null)
            { 
                Name = this.Name, 
                Type = this.Type,
                CustomDisplayLabel = this.CustomDisplayLabel, 
                CustomLabel = this.CustomLabel,
                SystemLabel = this.SystemLabel,
                DataProperties = this.DataProperties.Duplicate(),
                StyleProperties = this.StyleProperties.Duplicate(),
                IsMissing = IsMissing
            };
        }

        public List<Dataview> ContextQueries { get; set; }

        /// <summary>
        /// The result depends on both the base type and the chosen aggregation and date rounding.
        /// </summary>
        public string GetComputedType()
        {
            return TypeUtil.ComputeType(Type, DataProperties.Aggregation, DataProperties.DateRounding);
        }
    }
} // NS
