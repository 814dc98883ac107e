/*
 * Tree node for the fields of one data source: SetAvailableFields replaces the stored list, and
 * BuildNodeChildren copies that list into the node's children.
 */
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using System.Collections.Generic;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel
{
    public class AvailableFieldsViewModel : NodeViewModel
    {
        private readonly DataSourceViewModel _dataSource;
        public DataSourceViewModel DataSource
        {
            get
            {
                return _dataSource;
            }
        }

        public List<FieldViewModel> Fields
        {
            get { return _fields; }
        }


        private readonly List<FieldViewModel> _fields = new List<FieldViewModel>();

        public AvailableFieldsViewModel(DataSourceViewModel dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// Children are rebuilt from the current _fields, so a list given to SetAvailableFields
        /// appears only once this runs again.
        /// </summary>
        protected override void BuildNodeChildren()
        {
            ClearChildren();
            AddChildrenRange(_fields);
        }

        public void SetAvailableFields(IEnumerable<FieldViewModel> availableFields)
        {
            // The list is replaced, not merged: old fields are dropped first.
            _fields.Clear();
            _fields.AddRange(availableFields);
        }
    }
}
