/*
 * Lets the user review each snapshot's saved ranges and edit its additional ranges, for one or
 * several snapshots in a single dialog. Choosing a snapshot in lstSnapShots runs LoadSnapShot.
 * LoadSnapShot fills the read-only list of predefined ranges, reuses or creates that snapshot's
 * editable rows in _edits, and fills the field picker from the snapshot's primary data source
 * table. Rows are edited in grdRanges, added from lstFields plus txtValue, or removed. None of
 * this touches the snapshots until OK, which rebuilds AdditionalRanges for every snapshot in
 * _edits from its rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for frmSnapShotRangeSelection.xaml: shows the ranges a snapshot was saved
    /// with and edits the additional ranges (fields of its primary data source) put on top of them.
    /// The snapshot list switches between the panel's snapshots; OK writes every snapshot's edits.
    /// </summary>
    public partial class frmSnapShotRangeSelection : frmBase
    {
        /// <summary>
        /// Display texts are public static fields, so they can be assigned from outside before the
        /// dialog is shown.
        /// </summary>
        public static string STR_TITLE = "Snapshot ranges";
        public static string STR_PREDEFINED = "Ranges of the snapshot";
        public static string STR_ADDITIONAL = "Additional ranges";

        /// <summary>
        /// A field of the primary data source, or an additional range on it while it is edited.
        /// </summary>
        public class RangeRow
        {
            /// <summary>
            /// The field's name as stored in the range. Label falls back to it when no label is
            /// set.
            /// </summary>
            public string Name { get; set; }
            public string Label { get; set; }
            /// <summary>
            /// The field's type attribute, possibly null. On OK a null or empty type is written as
            /// "String".
            /// </summary>
            public string Type { get; set; }
            /// <summary>
            /// Held as text. Rows in the field list leave it null, and OK skips any row whose Value
            /// is null or empty.
            /// </summary>
            public string Value { get; set; }
        }

        /// <summary>
        /// Working copy of each loaded snapshot's additional ranges, keyed by snapshot. Switching
        /// back to a snapshot shows its unsaved edits, and OK writes all of them. Snapshots that
        /// were never loaded get no entry and are left untouched.
        /// </summary>
        private readonly Dictionary<SnapShotItem, ObservableCollection<RangeRow>> _edits = new Dictionary<SnapShotItem, ObservableCollection<RangeRow>>();
        /// <summary>
        /// The rows of the snapshot shown now. This is the same collection as its entry in _edits,
        /// so Add and Remove change the stored edits directly.
        /// </summary>
        private ObservableCollection<RangeRow> _rows;

        /// <summary>
        /// No snapshot is loaded here, so _rows stays null and the Add and Remove buttons do
        /// nothing.
        /// </summary>
        public frmSnapShotRangeSelection()
        {
            InitializeComponent();
        }

        public frmSnapShotRangeSelection(AtlasUserControlBase host, List<SnapShotItem> snapShots, SnapShotItem snapShot)
            : base(host)
        {
            InitializeComponent();
            Location();

            // The snapshot being edited is appended when the list lacks it, so it can still be
            // selected. A new list is built so the caller's list is not changed.
            if (!snapShots.Contains(snapShot))
            {
                snapShots = new List<SnapShotItem>(snapShots) { snapShot };
            }
            // Selecting the edited snapshot raises SelectionChanged, which loads it.
            foreach (SnapShotItem item in snapShots)
            {
                // Each entry carries its snapshot, so SelectionChanged can load it.
                var comboItem = new CustomComboBoxItem<SnapShotItem>(item);
                comboItem.Content = item.SnapShotTitle;
                lstSnapShots.Items.Add(comboItem);
                if (item == snapShot)
                {
                    comboItem.IsSelected = true;
                }
            }
        }

        private void LoadSnapShot(SnapShotItem snapShot)
        {
            // Predefined ranges are only displayed, as "label: value" text.
            lstPredefined.Items.Clear();
            foreach (FieldString range in snapShot.PredefinedRanges)
            {
                lstPredefined.Items.Add(string.Format("{0}: {1}", LabelOf(range), range.Value));
            }

            // On the first visit the snapshot's AdditionalRanges are copied into new rows. Later
            // visits reuse the stored rows, keeping edits made earlier in the dialog.
            if (!_edits.TryGetValue(snapShot, out _rows))
            {
                _rows = new ObservableCollection<RangeRow>(snapShot.AdditionalRanges.Select(r => new RangeRow
                {
                    Name = r.Name,
                    Label = LabelOf(r),
                    Type = r.Attributes.ContainsKey("Type") ? r.Attributes["Type"] : null,
                    Value = Convert.ToString(r.Value)
                }));
                _edits.Add(snapShot, _rows);
            }
            grdRanges.ItemsSource = _rows;
            // The field list is read again from the table on every switch.
            lstFields.ItemsSource = GetFields(snapShot);
        }

        private static string LabelOf(Field range)
        {
            string label;
            // Uses the Label attribute when it is set and non-empty, otherwise the name. For
            // example, a range named AccountNum with no Label shows as AccountNum.
            return range.Attributes.TryGetValue("Label", out label) && !string.IsNullOrEmpty(label) ? label : range.Name;
        }

        /// <summary>
        /// The fields of the snapshot's primary data source, by label; none when its table can't be
        /// read (the error is logged).
        /// </summary>
        private List<RangeRow> GetFields(SnapShotItem snapShot)
        {
            // Fields are read through the host's client, by the query's connection name and
            // primary data source name. Fields without a Name attribute are skipped. On an error,
            // whatever was collected before it is still returned, sorted by label.
            var fields = new List<RangeRow>();
            try
            {
                Query query = snapShot.GetSnapshotQuery();
                Aot aot = MainWindow.Client.AotByName(query.DataConnection.Name, query.PrimaryDataSource.Name);
                foreach (AxField field in aot.Fields.Values)
                {
                    string name, label, type;
                    field.Attributes.TryGetValue("Name", out name);
                    field.Attributes.TryGetValue("Label", out label);
                    field.Attributes.TryGetValue("Type", out type);
                    if (!string.IsNullOrEmpty(name))
                    {
                        fields.Add(new RangeRow { Name = name, Label = string.IsNullOrEmpty(label) ? name : label, Type = type });
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
            }
            return fields.OrderBy(f => f.Label).ToList();
        }

        private void lstSnapShots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = lstSnapShots.SelectedItem as CustomComboBoxItem<SnapShotItem>;
            if (item != null)
            {
                // Commits a pending row edit into the previous snapshot's rows before _rows moves
                // to the next snapshot.
                grdRanges.CommitEdit(DataGridEditingUnit.Row, true);
                LoadSnapShot(item.Data);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var field = lstFields.SelectedItem as RangeRow;
            string value = txtValue.Text.Trim();
            // Nothing is added without a chosen field, a loaded snapshot and a non-blank value.
            if (field == null || _rows == null || value.Length == 0)
            {
                return;
            }
            // The same field may be added more than once; each addition becomes its own range.
            _rows.Add(new RangeRow { Name = field.Name, Label = field.Label, Type = field.Type, Value = value });
            txtValue.Clear();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var row = grdRanges.SelectedItem as RangeRow;
            if (row != null && _rows != null)
            {
                // Cancels an edit in progress before the row leaves the collection.
                grdRanges.CancelEdit(DataGridEditingUnit.Row);
                _rows.Remove(row);
            }
        }

        /// <summary>
        /// Replaces the additional ranges of every snapshot shown; rows left without a value are
        /// dropped.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Commits the row being edited, so its value is in _rows before anything is written.
            grdRanges.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (var edit in _edits)
            {
                // New ranges are bound to the primary data source of the snapshot's query.
                DataSource dataSource = edit.Key.GetSnapshotQuery().PrimaryDataSource;
                // Replaces rather than merges: a snapshot whose rows were all removed ends with no
                // additional ranges.
                edit.Key.AdditionalRanges.Clear();
                foreach (RangeRow row in edit.Value)
                {
                    if (string.IsNullOrEmpty(row.Value))
                    {
                        continue;
                    }
                    var range = new FieldString(row.Value.Trim(), dataSource, row.Name);
                    range.Attributes["Label"] = row.Label;
                    // The snapshot tree picks the range's icon by its type.
                    range.Attributes["Type"] = string.IsNullOrEmpty(row.Type) ? "String" : row.Type;
                    edit.Key.AdditionalRanges.Add(range);
                }
            }
            // No DialogResult is set. The caller sees the result through the snapshots'
            // AdditionalRanges, which were changed in place.
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves every snapshot unchanged, because the edits lived only in RangeRow copies.
            Close();
        }
    }
}
