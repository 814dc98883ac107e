/*
 * Holds one pivot's DataTable, field-list visibility, report layout, grand-total flags and three
 * lists of row, column and aggregate fields. It converts this state to and from the persisted
 * Pivot model. FromModel rebuilds the DataTable from a DataContract XML string and maps each
 * stored column through TableColumnViewModel.FromModel. ToModel does the reverse: it writes the
 * table as indented XML and maps the columns back through each column's ToModel. PivotFields
 * groups the three lists, which are created once and only ever filled in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using PivotContent = CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Pivot;
using PivotContentTableColumn = CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.TableColumn;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class PivotViewModel : ContentViewModelBase
    {
        private DataTable _dataTable;
        private bool _isFieldListVisible;
        private ReportLayout _reportLayout;
        private PivotFields _pivotFields;

        /// <summary>
        /// PivotFields stays null with this constructor, so ToModel writes no field descriptions
        /// for it.
        /// </summary>
        public PivotViewModel(DataTable dataTable)
        {
            _dataTable = dataTable;
        }

        /// <summary>
        /// The items of each list are copied into a new PivotFields and the lists themselves are
        /// not kept; a null list makes AddRange throw.
        /// </summary>
        public PivotViewModel(DataTable dataTable, List<TableColumnViewModel> rowGroupDescriptions, List<TableColumnViewModel> columnGroupDescriptions, List<TableColumnViewModel> aggregageDescriptions)
        {
            _dataTable = dataTable;
            PivotFields columnGroup = new PivotFields();
            columnGroup.RowGroupDescriptions.AddRange(rowGroupDescriptions);
            columnGroup.ColumnGroupDescriptions.AddRange(columnGroupDescriptions);
            columnGroup.AggregateDescriptions.AddRange(aggregageDescriptions);
            this.PivotFields = columnGroup;
        }

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { Set(() => DataTable, ref _dataTable, value); }
        }

        public bool IsFieldListVisible
        {
            get { return _isFieldListVisible; }
            set { Set(() => IsFieldListVisible, ref _isFieldListVisible, value); }
        }

        public ReportLayout ReportLayout
        {
            get { return _reportLayout; }
            set { Set(() => ReportLayout, ref _reportLayout, value); }
        }

        public static PivotViewModel FromModel(PivotContent pivot)
        {
            DataTable dt = null;
            // A null or empty stored string leaves the table null instead of failing.
            if (!string.IsNullOrEmpty(pivot.DataTable))
            {
                var xml = new DataContractSerializer(typeof(DataTable));
                using (var stream = XmlReader.Create(new StringReader(pivot.DataTable)))
                {
                    // The as cast yields null if the XML deserializes to some other type.
                    dt = xml.ReadObject(stream) as DataTable;
                }
            }
            // Missing description lists become empty lists, so neither the mapping below nor the
            // constructor's AddRange ever sees null.
            var rowGroupDesc = pivot.RowGroupDescription ?? new List<PivotContentTableColumn>();
            var columnGroupDesc = pivot.ColumnGroupDescription ?? new List<PivotContentTableColumn>();
            var aggregateDesc = pivot.AggregateDescription ?? new List<PivotContentTableColumn>();
            // Id comes from the stored Title, which mirrors ToModel writing Id into Title.
            return new PivotViewModel(dt,
                rowGroupDesc.Select(TableColumnViewModel.FromModel).ToList(),
                columnGroupDesc.Select(TableColumnViewModel.FromModel).ToList(),
                aggregateDesc.Select(TableColumnViewModel.FromModel).ToList())
            {
                Id = pivot.Title,
                IsFieldListVisible = pivot.IsFieldListVisible,
                ReportLayout = pivot.ReportLayout,
                ShowGrandTotalRows = pivot.ShowGrandTotalRows,
                ShowGrandTotalColumns = pivot.ShowGrandTotalColumns
            };
        }

        public PivotContent ToModel()
        {
            // With no table this stays empty, and FromModel reads an empty string back as no
            // table.
            StringBuilder serializedData = new StringBuilder();
            if (DataTable != null)
            {
                // The table gets a non-empty name before it is written. A new GUID is assigned on
                // every save, which also renames the live table that this view model holds.
                DataTable.TableName = Guid.NewGuid().ToString();

                var xml = new DataContractSerializer(typeof(DataTable));
                using (var stream = XmlWriter.Create(serializedData, new XmlWriterSettings() { Indent = true }))
                {
                    xml.WriteObject(stream, DataTable);
                }
            }

            var page = new PivotContent()
            {
                Title = Id,
                DataTable = serializedData.ToString(),
                IsFieldListVisible = IsFieldListVisible,
                ReportLayout = ReportLayout
            };

            if (this.PivotFields != null)
            {
                // These are lazy Select sequences over the live lists, so they show the lists'
                // contents at the time they are enumerated, not at the time ToModel ran.
                page.RowGroupDescription = this.PivotFields.RowGroupDescriptions.Select(c => c.ToModel());
                page.ColumnGroupDescription = this.PivotFields.ColumnGroupDescriptions.Select(c => c.ToModel());
                page.AggregateDescription = this.PivotFields.AggregateDescriptions.Select(c => c.ToModel());
            }

            return page;
        }

        public PivotFields PivotFields
        {
            get { return _pivotFields; }
            set { Set(()=>PivotFields, ref _pivotFields, value);}
        }

        /// <summary>
        /// These are plain auto-properties, so unlike the properties above, changing them raises no
        /// property-changed notification.
        /// </summary>
        public bool ShowGrandTotalColumns { get; set; }

        public bool ShowGrandTotalRows { get; set; }
    }

    public class PivotFields
    {
        /// <summary>
        /// The readonly lists are never replaced, only filled, so anyone holding one of the list
        /// references keeps seeing its current contents.
        /// </summary>
        private readonly List<TableColumnViewModel> _rowGroupDescriptions = new List<TableColumnViewModel>();
        private readonly List<TableColumnViewModel> _columnGroupDescriptions = new List<TableColumnViewModel>();
        private readonly List<TableColumnViewModel> _aggregateDescriptions = new List<TableColumnViewModel>();

        public List<TableColumnViewModel> RowGroupDescriptions
        {
            get { return _rowGroupDescriptions; }
        }

        public List<TableColumnViewModel> ColumnGroupDescriptions
        {
            get { return _columnGroupDescriptions; }
        }

        public List<TableColumnViewModel> AggregateDescriptions
        {
            get { return _aggregateDescriptions; }
        }
    }
}
