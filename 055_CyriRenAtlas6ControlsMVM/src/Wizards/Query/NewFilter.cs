/*
 * View model for one filter on a NewDataSource in the query wizard. It holds the field's name,
 * label and type, along with the criteria text and a pass-through flag. NewDataSource.Duplicate
 * copies each filter with Duplicate and binds the copy to the new data source.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewFilter : ViewModelBase
    {
        private string _criteria;
        private bool _isPassThrough;

        /// <summary>
        /// Without an entity field, Name, Label and Type stay null until the caller sets them.
        /// </summary>
        public NewFilter(NewDataSource dataSource, EntityField entityField = null)
        {
            DataSource = dataSource;

            if (entityField != null)
            {
                Name = entityField.GetName();
                Label = entityField.GetLabel();
                Type = entityField.GetFieldType();
            }
        }

        #region Variables
        public NewDataSource DataSource { get; set; }

        public String Name { get; set; }

        public String Label { get; set; }

        public String Type { get; set; }

        public String Criteria
        {
            get
            {
                // Never returns null; an unset criteria reads as an empty string.
                return _criteria ?? "";
            }

            set { Set(() => Criteria, ref _criteria, value); }
        }

        public bool IsPassThrough
        {
            get
            {
                return _isPassThrough;
            }

            set
            {
                Set(() => IsPassThrough, ref _isPassThrough, value);
            }
        }

        public bool IsMissing { get; set; }
        #endregion

        /// <summary>
        /// Exact, case-sensitive match on the name and the owning data source's key; DataSource
        /// must be set.
        /// </summary>
        public bool IsEqual(string dataSourceKey, string fieldName)
        {
            return Name.Equals(fieldName) && DataSource.Key.Equals(dataSourceKey);
        }

        public bool IsEqual(NewFilter filter)
        {
            // Unlike NewField.IsEqual, this does not check that both filters share the same query.
            return filter != null && Name.Equals(filter.Name) && DataSource.Key.Equals(filter.DataSource.Key);
        }

        public NewFilter Duplicate(NewDataSource dataSource)
        {
            return new NewFilter(dataSource, null)
            {
                Name = this.Name,
                Label = this.Label,
                Type = this.Type,
                Criteria = this.Criteria,
                IsPassThrough = this.IsPassThrough,
                IsMissing = IsMissing
            };
        }
    }
}
