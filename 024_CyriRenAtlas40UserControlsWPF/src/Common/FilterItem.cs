/*
 * Holds one filter entry for binding: the field's caption, a criteria string, the data source and
 * the field being filtered. The constructor stores all four and then builds the displayed Label
 * through UpdateLabel(false). Later calls to UpdateLabel rebuild Label from FieldLabel and
 * FilterField, so FilterField must be non-null whenever it runs. Label, Criteria and FilterField
 * raise PropertyChanged when set, while FieldLabel and Ds change without notification.
 */
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    #region FilterItem

    public class FilterItem : INotifyPropertyChanged
    {
        private string _label;
        private string _criteria;
        private DataSource _ds;
        private Field _filterField;

        public event PropertyChangedEventHandler PropertyChanged;

        public FilterItem(string label, string criteria, DataSource ds, Field filterField)
        {
            this.FieldLabel = label;
            this.Criteria = criteria;
            this.Ds = ds;
            this.FilterField = filterField;
            // Runs last because it reads both FieldLabel and FilterField, which must already be
            // assigned.
            UpdateLabel(false);
        }

        /// <summary>
        /// Rebuilds Label from FieldLabel; the related-field suffix is added in both modes. For
        /// example, FieldLabel "Customer", Name "CustAccount" and RelatedFieldName "Group" with
        /// true give "Customer (CustAccount) ~ Group", and with false give "Customer ~ Group".
        /// </summary>
        public void UpdateLabel(bool isShowSystemName)
        {
            if (isShowSystemName)
            {
                this.Label = string.Format("{0} ({1})", this.FieldLabel, this.FilterField.Name);
            }
            else
            {
                this.Label = this.FieldLabel;
            }
            
            if (!string.IsNullOrEmpty(this.FilterField.RelatedFieldName))
            {
                this.Label = string.Format("{0} ~ {1}", this.Label, this.FilterField.RelatedFieldName);
            }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Label"));
            }
        }

        public string FieldLabel { get; set; }

        public string Criteria
        {
            get { return _criteria; }
            set
            {
                _criteria = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Criteria"));
            }
        }

        public DataSource Ds
        {
            get { return _ds; }
            set { _ds = value; }
        }

        public Field FilterField
        {
            get { return _filterField; }
            set
            {
                _filterField = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FilterField"));
            }
        }
         
        /// <summary>
        /// Raises the event only when there is at least one subscriber; because it is public,
        /// callers can also raise it for other property names.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    #endregion
}
