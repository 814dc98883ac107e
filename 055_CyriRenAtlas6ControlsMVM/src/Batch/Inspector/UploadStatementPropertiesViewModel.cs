/*
 * Lets the user choose the column that splits an upload step's output. The constructor flattens
 * the columns of every template in the statement's upload query into one list, pointing each
 * ColumnItem back at this view model. It then restores any split key already stored on the
 * statement. A column's command routes to the SplitByColumn setter, which keeps at most one column
 * flagged and writes its key, or an empty key, to the statement.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Linq;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class UploadStatementPropertiesViewModel : ViewModelBase
    {
        private ColumnItem _splitByColumn;

        private readonly List<ColumnItem> _columns = new List<ColumnItem>();

        public UploadStatementPropertiesViewModel(UploadStatementViewModel statement)
        {
            Statement = statement;

            // The statement and its UploadQuery must be non-null here. Columns keep template
            // order, and duplicate keys across templates are kept.
            IEnumerable<ColumnItem> c = statement.UploadQuery.UploadTemplates.SelectMany(
                template =>
                    template.Columns.Select(
                        col =>
                            new ColumnItem
                            {
                                Name = col.Field.Name,
                                Label = col.Field.Label,
                                Key = col.FieldKey,
                                ParentHost = this
                            }));

            Columns.AddRange(c);

            if (!string.IsNullOrEmpty(statement.SplitByColumnFieldKey))
            {
                // String.Equals makes an ordinal, case-sensitive match, and the first column with
                // the key wins. With no match, the null result is ignored by the setter.
                SplitByColumn = Columns.FirstOrDefault(column => column.Key.Equals(statement.SplitByColumnFieldKey));
            }
        }

        public List<ColumnItem> Columns
        {
            get { return _columns; }
        }

        public ColumnItem SplitByColumn
        {
            get { return _splitByColumn; }
            set
            {
                if (value != null)
                {
                    // Choosing the already selected column toggles it off by clearing its flag and
                    // emptying the statement's key. For example, picking B after A unflags A and
                    // stores B's key; picking B again leaves no column flagged and the key empty.
                    if (value.IsSelected)
                    {
                        _splitByColumn = null;
                        Set(() => SplitByColumn, ref _splitByColumn, value);
                        value.IsSelected = false;
                        Statement.SplitByColumnFieldKey = string.Empty;
                    }
                    else
                    {
                        if (_splitByColumn != null)
                            _splitByColumn.IsSelected = false;

                        Set(() => SplitByColumn, ref _splitByColumn, value);
                        value.IsSelected = true;
                        Statement.SplitByColumnFieldKey = value.Key;
                    }
                }
            }
        }

        public UploadStatementViewModel Statement { get; private set; }

        public void SelectColumn(ColumnItem column)
        {
            SplitByColumn = column;
        }
    }

    public class ColumnItem : ViewModelBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        public string Key { get; set; }

        public string Label { get; set; }

        public string Name { get; set; }

        public UploadStatementPropertiesViewModel ParentHost { get; set; }

        public RelayCommand SelectCommand
        {
            get { return new RelayCommand(() => ParentHost.SelectColumn(this)); }
        }
    }
}
