/*
 * Shows a paged, checkable list of allowed values for one field of a query and builds
 * range-criteria text from the rows the user checks. The constructor resolves the field's metadata
 * and company and then calls Initialize, which picks an enum lookup or a table lookup and sets the
 * lookup columns, the data source name and any fixed ranges. Loading the grid queues RunEnumQuery
 * or RunTableQuery on the dispatcher, and each one refills the shared dataTable and then rebinds
 * the grid through SetFieldDataSource. Apply turns checked rows into comma-separated values and
 * "start..end" ranges and adds them to an accumulated criteria text. Save raises
 * RangeCriteriaApply with that text and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using DataRecord = Infragistics.Windows.DataPresenter.DataRecord;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
	/// <summary>
	/// Interaction logic for frmRangeLookup.xaml
	/// </summary>
	public partial class frmRangeLookup : frmBase
	{
		public event frmRangeLookupApply RangeCriteriaApply;

        private RangeLookupNextPageCommand _cmdNextPage = new RangeLookupNextPageCommand("NextPage");
        private RangeLookupPreviousPageCommand _cmdPreviousPage = new RangeLookupPreviousPageCommand("PreviousPage");
        /// <summary>
        /// One-based index of the first row requested from the server. Paging moves it in steps of
        /// _pageLimit.
        /// </summary>
        private int _pageStartIndex = 1;
        private int _pageLimit = 20;
        /// <summary>
        /// Set after each table query from whether the server returned more rows than one page
        /// holds. It enables NextPage and lets Apply send a full-page selection as an explicit
        /// range.
        /// </summary>
        private bool _hasMoreData = true;

		AtlasUserControlBase _host;
		bool _isEnum;
		List<LookupColumn> _lookupFields = new List<LookupColumn>();
		string _dataSourceName;
		AxField _selectedField;
		string _selectedFieldName;
		string _edtName;
        List<FieldString> _predefinedRanges = new List<FieldString>();
		bool _hasRelation;
		Query _query;
        DataTable dataTable = new DataTable();
        Aot _edtTable;
        Aot _aotObject;
        /// <summary>
        /// Cleared by ItemCheckChanged while it sets the header check box, so the header's click
        /// handler returns early during that update.
        /// </summary>
        private bool _isUpdateOnSelectDeselect = true;
        /// <summary>
        /// Criteria line built by the latest Apply. Until it is committed into allCriteria it is
        /// replaced by the next Apply.
        /// </summary>
        string newCriteria = string.Empty;
        private string allCriteria = string.Empty;
        /// <summary>
        /// When true, the next Apply first adds newCriteria to allCriteria as a finished line. A
        /// refresh sets it to true and Apply sets it back to false.
        /// </summary>
        private bool criteriaModified = true;
        /// <summary>
        /// Column 0 of dataTable. It holds each row's check state and is shown as a check box.
        /// </summary>
        private string ISSELECTED_COLUMN = "IsSelected";
        private string _arrayIndexField;
        /// <summary>
        /// Cleared by chkSelectDeselect_Click while it sets every row, so the per-row handler does
        /// not rewrite the header state during the bulk change.
        /// </summary>
        private bool _isUpdateSelectDeselectOnItemSelected = true;
        private bool _isSelectSingle;
        /// <summary>
        /// Rows checked through ItemCheckChanged. In single-select mode it is used to uncheck the
        /// earlier choice when a new row is checked.
        /// </summary>
        private List<DataRow> _listOfSelectedRows = new List<DataRow>();
        private string _company;

        public string Company
        {
            // Never returns null, so callers can use string methods on it directly.
            get { return _company ?? string.Empty; }
            set { _company = value; }
        }


        public bool IsArrayField
        {
            get
            {
                return !string.IsNullOrEmpty(_arrayIndexField);
            }
        }
		public frmRangeLookup()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The dialog's paging commands are bound first, then the field metadata is resolved, then
		/// the company. Initialize runs last because it reads _selectedField, _query and
		/// _aotObject.
		/// </summary>
		public frmRangeLookup(int maxLookup, Field field, AtlasUserControlBase host, Query query, bool isSelectSingle)
			: base(host)
		{
            this.InitializeComponent();

			this.Title = AtlasLabelResource.GetLabel("@LBL253");

            Location();
          
            this.cmdPrevious.Command = _cmdPreviousPage.Command;
            this.cmdPrevious.CommandParameter = this.cmdPrevious;
            CreateCommandBinding.SetCommand(this, _cmdPreviousPage);

            this.cmdNext.Command = _cmdNextPage.Command;
            CreateCommandBinding.SetCommand(this, _cmdNextPage);

			_host = host;
            // Loads metadata for the data source that owns the field, so the field's attributes
            // (type, EDT, dimension flags) can be read through _selectedField.
            _aotObject = host.Client.AotByName(query.DataConnection.Name, field.DsName);
            _selectedField = _aotObject.Fields[field.Name];
			_query = query;
            _isSelectSingle = isSelectSingle;

            txtPageLimit.Text = _pageLimit.ToString();

            string name = String.Empty;
            if (_query != null)
            {
                string val = string.Empty;
                // A Company attribute beginning with "=" names a host control, and that control's
                // current value becomes the company, e.g. "=CompanyBox" reads the control
                // "CompanyBox". Any other Company value, or no Company attribute at all, falls
                // back to the ColCompany attribute.
                if (_query.Attributes.TryGetValue(AtlasQueryAttributeName.Company, out val))
                {
                    if (!string.IsNullOrEmpty(val) && val.StartsWith("="))
                    {
                        name = _host.GetControlValue(val.Substring(1));
                    }
                    else
                    {
                        _query.Attributes.TryGetValue(AtlasQueryAttributeName.ColCompany, out name);
                    }
                }
                else
                {
                    _query.Attributes.TryGetValue(AtlasQueryAttributeName.ColCompany, out name);
                }

            }
            Company = name ?? string.Empty;

			this.Initialize();
            // Enum values come from metadata and are not filtered by text, so the filter box and
            // refresh button are disabled.
            if (_isEnum)
			{
				this.txtFieldName.IsEnabled = false;
				this.btnRefresh.IsEnabled = false;
			}
		}

		#region Methods

		/// <summary>
		/// Sets _edtName, _isEnum and _hasRelation. The rest of the lookup setup is done either by
		/// InitializeEnum or by InitializeTable, depending on whether the field's Type attribute
		/// contains "Enum".
		/// </summary>
		public void Initialize()
		{
			_edtName = string.Empty;
			_selectedFieldName = _selectedField.Attributes["Name"];

			_isEnum = _selectedField.Attributes["Type"].Contains("Enum");

			if (_isEnum)
			{
				_edtName = _selectedField.Attributes["EnumType"];
				_hasRelation = this.InitializeEnum();
			}
			else
			{
				// A field with no ExtendedDataType attribute uses its own name as the type name.
				if (_selectedField.Attributes.ContainsKey("ExtendedDataType"))
				{
					_edtName = _selectedField.Attributes["ExtendedDataType"];
				}
				else
				{
                    _edtName = _selectedField.Attributes["Name"];					
				}
				_hasRelation = this.InitializeTable();
			}
		}

		/// <summary>
		/// Fills dataTable with one unchecked row per enum value. Columns are IsSelected, Name and
		/// Label, in the same order as the lookup columns from InitializeEnum. A value with no
		/// Label attribute shows its name.
		/// </summary>
		public void RunEnumQuery()
		{
			Aot aot = _host.Client.AotEnum
				(_query.DataConnection.Name, _host.Client.EnumNameToId(_query.DataConnection.Name, _dataSourceName));

            dataTable.Clear();
            dataTable.Columns.Clear();
            dataTable.Columns.Add(new DataColumn(ISSELECTED_COLUMN, typeof(bool)));
            dataTable.Columns.Add(new DataColumn("Name"));
            dataTable.Columns.Add(new DataColumn("Label"));

            string fieldname;
            string fieldlabel;
            DataRow row;
            foreach (KeyValuePair<string, AxField> pair in aot.Fields)
            {
                fieldname = pair.Value.Attributes["Name"];
                fieldlabel = fieldname;
                if (pair.Value.Attributes.ContainsKey("Label"))
                    fieldlabel = pair.Value.Attributes["Label"];
                row = dataTable.NewRow();
                row[ISSELECTED_COLUMN] = false;
                row["Name"] = fieldname;
                row["Label"] = fieldlabel;
                dataTable.Rows.Add(row);
            }
            
            // Rebinding is queued on the dispatcher instead of being done inline, so the grid
            // refresh runs as a separate dispatcher operation.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(SetFieldDataSource));
		}

		/// <summary>
		/// Builds a one-data-source query on _edtTable and reads one page of rows into dataTable.
		/// It applies the predefined ranges and the filter text, sorts ascending on the first
		/// lookup column, and records whether more pages exist.
		/// </summary>
		public void RunTableQuery()
		{
            Query q = new QueryImpl();
            q.DataConnection = _query.DataConnection; 
            q.DataConnection = _query.DataConnection;

            DataSource ds = new DataSource(_edtTable.DsType, _edtTable.Attributes["Name"]);
            q.AddDataSource(ds);

            string company = this.Company;
            // A stored company still beginning with "=" is resolved through the host at query
            // time.
            if (company.StartsWith("="))
            {
                company = _host.GetControlValue(this.Company);
            }

            q.Attributes[AtlasQueryAttributeName.ColCompany] = company;

			string criteria = txtFieldName.Text;
            foreach (FieldString range in _predefinedRanges)
            {
                ds.RangeFields.Add(range.Key, range);
            }
			// The typed filter becomes a range on the first lookup column. It replaces a
			// predefined range that has the same key, so the user's text wins over a fixed value
			// on that column.
			if (!string.IsNullOrEmpty(_lookupFields[0].Name)
				&& criteria != null
				&& !criteria.Equals(string.Empty))
			{
                FieldString fs = new FieldString(criteria, ds, _lookupFields[0].Name);

                if (ds.RangeFields.ContainsKey(fs.Key))
                {
                    ds.RangeFields[fs.Key] = fs;
                }
                else
                {
                    ds.RangeFields.Add(fs.Key, fs);
                }
            }
            string fieldname;
            FieldOutputField field;

            dataTable.Clear();
            // Columns are rebuilt on every run. They are IsSelected followed by one column per
            // lookup field in _lookupFields order, which SetFieldDataSource relies on when it
            // labels columns by position.
            dataTable.Columns.Clear();
            dataTable.Columns.Add(ISSELECTED_COLUMN, typeof(bool));

            List<FieldOutputField> fields = new List<FieldOutputField>();
	        bool isFirst = false;
			foreach (LookupColumn fld in _lookupFields)
			{
                fieldname = fld.Name;
                field = new FieldOutputField(fieldname, Aggregation.None, false, "String", ds);	
                // Only the first lookup column gets a sort order.
                if (!isFirst)
				{
					field.SortOrder = SortOrder.Ascending;
				    isFirst = true;
				}
				fields.Add(field);
                if (!ds.OutputFields.ContainsKey(field.Key))
				{
                    ds.OutputFields.Add(field.Key, field);
				}

                dataTable.Columns.Add(field.Name);
			}

            // The query asks for one row more than the page size. More pages are assumed only
            // when that extra row comes back, and the extra row is not shown.
            q.Attributes[AtlasQueryAttributeName.PageLimit] = (_pageLimit + 1).ToString();
            q.Attributes[AtlasQueryAttributeName.PageStartIndex] = _pageStartIndex.ToString();
			
			QueryResult qr = null;
			try
			{
				qr = _host.Client.QueryGet(q);
                // With a page limit of 20 the query asks for 21 rows. A result of 21 sets
                // _hasMoreData, and a result of 20 or fewer clears it.
                this._hasMoreData = qr.Count() > _pageLimit;
				qr.Sort();

                DataRow newRow;

                int rowCount = 0;
                qr.InitReader();
                // Stops after _pageLimit rows, so the extra probe row is never added to the table.
                while (rowCount < _pageLimit && qr.Read())
				{
				    rowCount++;
				    newRow = dataTable.NewRow();
                    newRow[ISSELECTED_COLUMN] = false;
                    foreach (string key in qr.FieldKeys)
					{
						field = qr.GetField(key) as FieldOutputField;

                        // Only result fields whose names match a table column are copied, and the
                        // other result fields are dropped.
                        if (dataTable.Columns.IndexOf(field.Name) >= 0)
                        {
                            newRow[field.Name] = qr.GetValue(key);
                        }
					}
                    dataTable.Rows.Add(newRow);
				}

                Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(SetFieldDataSource));

			}
			catch (Exception e)
			{
                MessageBox.Show(e.Message
					, "CyriRen - Atlas 5.0"
					, MessageBoxButton.OK
					, MessageBoxImage.Exclamation);
			}
		}

        /// <summary>
        /// Orders two records by the string value of the first field of each. When that first field
        /// is not a FieldString, the record compares as an empty string.
        /// </summary>
        public static int Compare(IRecord rec1, IRecord rec2)
		{
			string val1 = string.Empty;
			string val2 = string.Empty;
			FieldString strField;
			foreach (IField field in rec1.Fields.Values)
			{
				strField = field as FieldString;
				if (strField == null)
				{
					val1 = string.Empty;
					break;
				}
				val1 = strField.Value as string;
				break;
			}
			foreach (IField field in rec2.Fields.Values)
			{
				strField = field as FieldString;
				if (strField == null)
				{
					val2 = string.Empty;
					break;
				}
				val2 = strField.Value as string;
				break;
			}
			return val1.CompareTo(val2);
		}

		/// <summary>
		/// An enum lookup always shows the value name and its label, and the data source is the
		/// enum type itself.
		/// </summary>
		public bool InitializeEnum()
		{
			_dataSourceName = _edtName;

            _lookupFields.Add(new LookupColumn("Name", "Name"));
            _lookupFields.Add(new LookupColumn("Label", "Label"));

			return true;
		}

		/// <summary>
		/// Picks the table and columns to look up. A DataAreaId field gets the company list. A
		/// dimension field gets its LookupSource table. A field with a related main table uses that
		/// table. Otherwise a date field uses the ledger period codes and any other field lists its
		/// own values. Query ranges on the chosen data source that have non-empty values are then
		/// kept as predefined ranges.
		/// </summary>
		public bool InitializeTable()
		{
            if (_selectedField.Attributes["Name"].Equals("DataAreaId"))
            {
                this.InitializeEDT_Company();
            } 
            else
            {
                if (!this.Initialize_LedgerDimLookup())
                {
                    _edtTable = _host.Client.AotMainTable(_query.DataConnection.Name, _aotObject.Attributes["Name"], _selectedField.Attributes["Name"]);
                    if (_edtTable == null)
                    {
                        if (_selectedField.Attributes["Type"].Contains("Date"))
                        {
                            this.InitializeEDT_Date();
                        }
                        else
                        {
                            //no relation
                            this.InitializeEDT_NoRelation();
                        }
                    }
                    else
                    {
                        //relationship exists
                        this.InitializeEDT_Normal(_selectedFieldName, _predefinedRanges, _edtName, _host.Client);
                        _dataSourceName = _edtTable.Attributes["Name"];
                        this.SelectViewableFields(false);
                    }
                }
                // Column labels are replaced by the Label attribute of each field on _edtTable.
                // The company branch skips this because its labels come from label resources.
                this.LookupFieldLabels(_edtTable);
            }
            if (_query != null)
            {
                List<FieldString> rangeFields = new List<FieldString>();
                foreach (FieldString f in _query.GetRangeFields())
                {
                    if (f.DsName == _dataSourceName && !(string.IsNullOrEmpty(f.Value as string)))
                    {
                        rangeFields.Add(f);
                    }
                }

                foreach (FieldString f in rangeFields)
                {
                    _predefinedRanges.Add(f);
                }
            }
			return true;
		}

        private bool Initialize_LedgerDimLookup()
        {   
            bool isLedgerDimensionLookup = false; // flag value indicating whether the field is a dimension field and lookup has been initialized
            
            // check whether this is a ledger or default dimension field
            if (((_selectedField.Attributes.ContainsKey("IsLedgerDimensionField")) && (Boolean.Parse(_selectedField.Attributes["IsLedgerDimensionField"])))
                || ((_selectedField.Attributes.ContainsKey("IsDefaultDimensionField")) && (Boolean.Parse(_selectedField.Attributes["IsDefaultDimensionField"]))))
            {
                // yes, it is a dimension field
                if (_selectedField.Attributes.ContainsKey("LookupSource"))
                {
                    string lookupSource = _selectedField.Attributes["LookupSource"];
                    try
                    {
                        _edtTable = _host.Client.AotByName(_query.DataConnection.Name, lookupSource);
                    }
                    catch (Exception ex)
                    {
                        // Wraps the failure so the message names the dimension lookup and keeps
                        // the original exception as the inner exception.
                        throw new Exception("Lookup on Ledger Dimension field failed: " + ex.Message, ex);                
                    }
                    
                    if (_edtTable != null)
                    {
                        isLedgerDimensionLookup = true;
                        this.SelectViewableFields(false);
                    }
                }
            }

            return isLedgerDimensionLookup;
        }

        /// <summary>
        /// Turns the EDT's relations into fixed-value ranges. Each relation that carries a Value
        /// attribute becomes a range on its RelatedField in the relation's table. Relations without
        /// a Value add nothing.
        /// </summary>
        private void InitializeEDT_Normal(string name, List<FieldString> ranges, string edtName, ClientServiceResilientProxy client)
        {
            int tableId = client.TypeNameToId(_query.DataConnection.Name, edtName);
            Aot edtAot = client.AotExtendedDataType(_query.DataConnection.Name, tableId);
            DataSource edtDs = new DataSource(edtAot.DsType, edtAot.Attributes["Name"]);
            List<AxRelation> relations = null;
            string arrLength;
            int intLen;
            if (edtAot.Attributes.TryGetValue("ArrayLength", out arrLength) &&
                        int.TryParse(arrLength, out intLen) && intLen > 1)
            {
                // For an array EDT the relations come from the array element named inside the
                // brackets, e.g. a name "Dimension[Department]" captures "Department", which is
                // then looked up in the EDT's fields.
                Match match = Regex.Match(name, @"(?:[^\[\]]*)\[([\w\d]*)\]");
                string arrIndexField = match.Groups[1].Value;
                AxField axField = edtAot.Fields[arrIndexField];
                relations = axField.Relations;
            }
            else
            {
                relations = edtAot.Relations;
            }

			foreach (AxRelation relation in relations)
			{
                string relatedField = relation.Attributes["RelatedField"];
                string edtTable = relation.Attributes["Table"];
                DataSource relDs = new DataSource(DataSourceType.Table, edtTable);
				if (relation.Attributes.ContainsKey("Value"))
				{
					string value = relation.Attributes["Value"];
					
                    FieldString fs = new FieldString(value, relDs, relatedField);
					ranges.Add(fs);
				}
			}
        }

        private List<AxRelation> ExtractEDTRelations(string fieldName, string edtName, ClientServiceResilientProxy client)
        {
            List<AxRelation> results = new List<AxRelation>();

            int tableId = client.TypeNameToId(_query.DataConnection.Name, edtName);

            if (tableId <= 0)
                return null;

            Aot edtAot = client.AotExtendedDataType(_query.DataConnection.Name, tableId);
            if (edtAot == null) return null;

            int intLen;
            List<AxRelation> relations = null;
            string arrLength;
            if (edtAot.Attributes.TryGetValue("ArrayLength", out arrLength) &&
                        int.TryParse(arrLength, out intLen) && intLen > 1)
            {
                Match match = Regex.Match(fieldName, @"(?:[^\[\]]*)\[([\w\d]*)\]");
                string arrIndexField = match.Groups[1].Value;
                AxField axField = edtAot.Fields[arrIndexField];
                relations = axField.Relations;
            }
            else
            {
                relations = edtAot.Relations;
            }

            foreach (AxRelation relation in relations)
            {
                results.Add(relation);
            }


            string extends;
            if (edtAot.Attributes.TryGetValue("Extends", out extends))
            {
                List<AxRelation> moreResults = this.ExtractEDTRelations(fieldName, extends, client);
                if (moreResults != null)
                    results.AddRange(moreResults);
            }

            return results;
        }

		/// <summary>
		/// No related table, so the lookup lists the distinct values of the field itself from its
		/// own data source.
		/// </summary>
		private void InitializeEDT_NoRelation()
		{
			_edtName = _selectedFieldName;
			_dataSourceName = _aotObject.Attributes["Name"];
			_lookupFields.Add(new LookupColumn(_edtName, string.Empty));
			_edtTable = _aotObject;
		}

		private void InitializeEDT_Date()
		{
			// Date fields are looked up against the ledger period table, using its code field as
			// the selected field.
			_dataSourceName = "LedgerPeriodCode";
			_edtTable = _host.Client.AotByName(_query.DataConnection.Name, _dataSourceName);
			_selectedFieldName = "code";
			this.SelectViewableFields(false);
		}

		/// <summary>
		/// The company lookup is built from a metadata object made in memory for the dataArea
		/// table. It shows id and name and keeps only rows whose isVirtual is False, and that range
		/// replaces any earlier predefined ranges.
		/// </summary>
		private void InitializeEDT_Company()
		{
			_lookupFields.Add(new LookupColumn("id", AtlasLabelResource.GetLabel("@LBL77")));
			_lookupFields.Add(new LookupColumn("name", AtlasLabelResource.GetLabel("@LBL85")));
			
            _dataSourceName = "dataArea";

			_edtTable = new Aot();
			_edtTable.DsType = DataSourceType.Table;
			_edtTable.Attributes["Name"] = _dataSourceName;
            _predefinedRanges.Clear();
            _predefinedRanges.Add(new FieldString("False", new DataSource(_edtTable.DsType, _edtTable.Attributes["Name"]), "isVirtual"));
            _selectedFieldName = "id";

			this.SelectViewableFields(false);
		}

		/// <summary>
		/// Adds every field of the table's AutoLookup group as a lookup column, when the group
		/// exists and is not empty. The flag comes back true once any were added.
		/// </summary>
		public bool SelectAutoLookupFields(bool isTitleFieldSet)
		{
			AxGroup autoLookup;
			if (_edtTable.Groups.TryGetValue("AutoLookup", out autoLookup)
				&& autoLookup.Fields.Count > 0)
			{
				foreach (KeyValuePair<string, AxField> pair in autoLookup.Fields)
				{
                    _lookupFields.Add(new LookupColumn(pair.Value.Attributes["Name"], pair.Value.Attributes["Label"]));
				}
				isTitleFieldSet = true;
			}
			return isTitleFieldSet;
		}

		public bool SelectTitleFields(bool isTitleFieldSet)
		{
			if (!isTitleFieldSet)
			{
                string titleField1;
                string titleField2;

                bool hasTitle1 = _edtTable.Attributes.TryGetValue("TitleField1", out titleField1);
                bool hasTitle2 = _edtTable.Attributes.TryGetValue("TitleField2", out titleField2);
				if (hasTitle1 && !string.IsNullOrEmpty(titleField1))
				{
					_lookupFields.Add(new LookupColumn(titleField1, string.Empty));
				}
				if (hasTitle2 && !string.IsNullOrEmpty(titleField2))
				{
					_lookupFields.Add(new LookupColumn(titleField2, string.Empty));
				}
				// The flag is true if any lookup column exists by now, including columns added
				// before this call.
				isTitleFieldSet = _lookupFields.Count > 0;
			}
			return isTitleFieldSet;
		}

		public bool SelectAutoReportFields(bool isTitleFieldSet)
		{
			if (!isTitleFieldSet)
			{
				// Only reached when neither AutoLookup nor the title fields gave any column, so
				// the AutoReport group is the last choice.
				AxGroup autoReport = _edtTable.Groups["AutoReport"];
				if (autoReport.Fields.Count > 0)
				{
					foreach (KeyValuePair<string, AxField> pair in autoReport.Fields)
					{
                        _lookupFields.Add(new LookupColumn(pair.Value.Attributes["Name"], pair.Value.Attributes["Label"]));
					}
					isTitleFieldSet = true;
				}
			}
			return isTitleFieldSet;
		}

		/// <summary>
		/// Tries the column sources in a fixed order: the AutoLookup group, then TitleField1 and
		/// TitleField2, then the AutoReport group. Each step runs only if the earlier ones added
		/// nothing.
		/// </summary>
		public void SelectViewableFields(bool isTitleFieldSet)
		{
			isTitleFieldSet = this.SelectAutoLookupFields(isTitleFieldSet);

			isTitleFieldSet = this.SelectTitleFields(isTitleFieldSet);

			isTitleFieldSet = this.SelectAutoReportFields(isTitleFieldSet);
		}

		public void LookupFieldLabels(Aot aot)
		{
			if (!_isEnum)
			{
                foreach (LookupColumn lc in _lookupFields)
                {
                    AxField axField = aot.Fields[lc.Name];
                    lc.Label = axField.Attributes["Label"];
                }                    
            }
		}

        private void RangeSelectionChanged()
        {
            bool prevState = (bool)dataTable.Rows[0][ISSELECTED_COLUMN];
            bool currentState;
            foreach (DataRow row in dataTable.Rows)
            {
              currentState = (bool)(dataTable.Rows[0])[ISSELECTED_COLUMN];
              if (prevState != currentState)
              {
                  this.chkSelectDeselect.IsChecked = null;
                  return;
              } 
            }

            this.chkSelectDeselect.IsChecked = prevState;
        }

        /// <summary>
        /// Binds the grid to dataTable and sets up its columns by position. Field 0 is the editable
        /// check box with the BoolFieldOverride style and no header. Fields 1 and up take their
        /// labels from _lookupFields and are read-only. Setting DataSource to null first makes the
        /// grid bind again to a table whose columns may have changed.
        /// </summary>
        private void SetFieldDataSource()
        {
            xdgField.DataSource = null;
            xdgField.DataSource = dataTable.DefaultView;
            xdgField.DefaultFieldLayout.Fields[0].Settings.EditAsType = typeof(Boolean);
            xdgField.DefaultFieldLayout.Fields[0].Label = string.Empty;
            Style boolPresenter = (Style)this.FindResource("BoolFieldOverride");
            xdgField.DefaultFieldLayout.Fields[0].Settings.CellValuePresenterStyle = boolPresenter;

            //Disable editing
            int counter = 1;
            foreach (LookupColumn lc in _lookupFields)
            {
                xdgField.DefaultFieldLayout.Fields[counter].Label = lc.Label;
                xdgField.DefaultFieldLayout.Fields[counter].Settings.AllowEdit = false;
                counter++;
            }
        }

		#endregion

		#region UI Events

        /// <summary>
        /// The text box content is sent as it stands, including any manual edits, and the form
        /// closes whether or not anyone handled the event.
        /// </summary>
        private void cmdSaveSelection_Click(object sender, RoutedEventArgs e)
		{
			if (RangeCriteriaApply != null)
                RangeCriteriaApply(txtCriteria.Text);
			this.Close();
		}

        private void chkSelectDeselect_Click(object sender, RoutedEventArgs e)
        {

            if (!_isUpdateOnSelectDeselect)
            {
                return;
            }
            
            // A header showing the mixed state (null) clears every row. A header showing checked
            // or unchecked checks every row.
            _isUpdateSelectDeselectOnItemSelected = false;
            if (chkSelectDeselect.IsChecked == null)
            {
                chkSelectDeselect.IsChecked = false;
                foreach (DataRow row in dataTable.Rows)
                {
                    row[ISSELECTED_COLUMN] = false;
                }
            }
            else
            {
                chkSelectDeselect.IsChecked = true;
                foreach (DataRow row in dataTable.Rows)
                {
                    row[ISSELECTED_COLUMN] = true;
                }
            }
            this.SetFieldDataSource();
            _isUpdateSelectDeselectOnItemSelected = true;
        }

		private void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
            // A new search starts again at the first page. The pending criteria line is marked for
            // commit, so the next Apply keeps it and starts a new line.
            _pageStartIndex = 1;
            criteriaModified = true;
			RefreshData();
		}

		private void cmdReset_Click(object sender, RoutedEventArgs e)
		{
			// Clears the shown text and both accumulators, so the next Apply starts from an empty
			// criteria.
			txtCriteria.Text = string.Empty;
            allCriteria = string.Empty;
            newCriteria = string.Empty;
		}

		/// <summary>
		/// Walks the rows in grid order. Enum rows add each checked name, comma-separated. Table
		/// rows merge each unbroken run of checked rows into "first..last" using the first lookup
		/// column, e.g. rows A, B checked, C unchecked and D checked give "A..B,D". The result
		/// becomes the latest line under the earlier committed lines.
		/// </summary>
		private void cmdApply_Click(object sender, RoutedEventArgs e)
		{
            if (criteriaModified)
            {
                allCriteria = allCriteria + (allCriteria.Length > 0 ? Environment.NewLine : string.Empty) + newCriteria;
            }

            newCriteria = string.Empty;
            bool notAll = false;
            bool anyFound = false;
            // True when the most recent row seen was unchecked, meaning any open run has already
            // been written.
            bool isLastSelected = false;
            string start = string.Empty;
            string end = string.Empty;
            int totalSelected = 0; 

            bool selected;
            foreach (DataRow row in dataTable.Rows)
            {
                selected = (bool)row[ISSELECTED_COLUMN];
                if (_isEnum)
                {
                    if (selected)
                    {
                        newCriteria += (newCriteria.Length > 0 ? "," : string.Empty) + row[1];
                    }
                }
                else
                {
                    if (selected)
                    {
                        anyFound = true;
                        if (totalSelected == 0)
                        {
                            start = row[1].ToString();
                        }
                        end = row[1].ToString();
                        totalSelected++;
                        isLastSelected = false;
                    }
                    else
                    {
                        if (totalSelected > 0)
                        {
                            // An unchecked row closes the open run. A run of one row is written as
                            // a single value.
                            newCriteria += (newCriteria.Length > 0? "," : string.Empty) + (totalSelected == 1 ? start : start + ".." + end);
                        }
                        totalSelected = 0;
                        notAll = true;
                        isLastSelected = true;
                    }
                }
            }

            if(! _isEnum)
            {
                // Handles a run still open at the last row.
                if (anyFound && !isLastSelected)
                {
                    if (notAll)
                    {
                        newCriteria += (newCriteria.Length > 0 ? "," : string.Empty) + (totalSelected == 1 ? start : start + ".." + end);
                    }
                    else if(totalSelected == 1)
                    {
                        // All rows are checked and there is only one row, so that single value is
                        // written.
                        newCriteria += start;
                    }
                    else if (_hasMoreData || HasPreviousPage)
                    {
                        newCriteria += start + ".." + end;
                    }
                    else
                    {
                        // All rows are checked and this is the only page, so the filter text that
                        // produced the list is used as the criteria.
                        newCriteria += this.txtFieldName.Text;
                    }
                }
            }

            txtCriteria.Text = string.Empty;
            txtCriteria.Text = allCriteria + (allCriteria.Length > 0 ? Environment.NewLine : string.Empty) + newCriteria;
            criteriaModified = false;
		}

		private void gridMain_Loaded(object sender, RoutedEventArgs e)
		{
			this.chkSelectDeselect.Content = STR_SELECT_DESELECT;
			this.cmdApply.Content = STR_APPLY_SELECTION;
			this.cmdReset.Content = STR_RESET;
			this.lblCriteria.Content = STR_CRITERIA;
			this.cmdSaveSelectionCriteria.Content = STR_SAVE_SELECTION;
			this.cmdCancel.Content = STR_CANCEL;
			this.RefreshData();
		}

		private void RefreshData()
		{
			// A form with no usable relation closes instead of querying.
			if (!_hasRelation)
			{
				this.Close();
			}
			else
			{
				if (_isEnum)
				{
                    // The query is queued at Send priority on the dispatcher and does not run
                    // inside the calling handler.
                    Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(RunEnumQuery));
				}
				else
				{
                    Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(RunTableQuery));
				}
			}
		}

		/// <summary>
		/// Pressing Enter in the filter box runs the same search as the refresh button.
		/// </summary>
		private void txtFieldName_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				btnRefresh_Click(sender, e);
			}
		}

		#endregion
		
        #region Variables

        public static readonly string STR_SELECT_DESELECT;
        public static readonly string STR_APPLY_SELECTION;
        public static readonly string STR_APPLY;
        public static readonly string STR_RESET;
        public static readonly string STR_CRITERIA;
        public static readonly string STR_SAVE_SELECTION;
        public static readonly string STR_CANCEL;

        static readonly string STR_SELECT_DESELECT_ID = "@LBL214";
        static readonly string STR_APPLY_SELECTION_ID = "@LBL307";
        static readonly string STR_APPLY_ID = "@LBL109";
        static readonly string STR_RESET_ID = "@LBL209";
        static readonly string STR_CRITERIA_ID = "@LBL75";
        static readonly string STR_SAVE_SELECTION_ID = "@LBL38";
        static readonly string STR_CANCEL_ID = "@LBL74";

        #endregion

        #region Constructor

        static frmRangeLookup()
        {
            // The labels are fetched in one batch call when the type is first used and kept for
            // every instance.
            var _atlasLabels = AtlasLabelResource.GetLabels
                (new List<string>{STR_SELECT_DESELECT_ID, STR_APPLY_SELECTION_ID, 
                    STR_RESET_ID, STR_CRITERIA_ID, STR_SAVE_SELECTION_ID, 
                    STR_CANCEL_ID,STR_APPLY_ID});

            STR_SELECT_DESELECT = _atlasLabels[STR_SELECT_DESELECT_ID];
            STR_APPLY_SELECTION = _atlasLabels[STR_APPLY_SELECTION_ID];
            STR_RESET = _atlasLabels[STR_RESET_ID];
            STR_CRITERIA = _atlasLabels[STR_CRITERIA_ID];
            STR_SAVE_SELECTION = _atlasLabels[STR_SAVE_SELECTION_ID];
            STR_CANCEL = _atlasLabels[STR_CANCEL_ID];
            STR_APPLY = _atlasLabels[STR_APPLY_ID];
        }

        #endregion

        /// <summary>
        /// Runs when a row's check box changes. It keeps _listOfSelectedRows in step with the
        /// check, unchecking the earlier choice first in single-select mode. It then sets the
        /// header check box to false when no row is checked, true when all are, and null otherwise.
        /// </summary>
        private void ItemCheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            bool selected = checkBox.IsChecked.Value;

            // The check box's data context is the grid record, and the underlying DataRow is
            // reached through its DataRowView.
            DataRowView view = (DataRowView)((DataRecord)checkBox.DataContext).DataItem;
            DataRow row = view.Row;

            if (selected)
            {
                if (this._isSelectSingle)
                {
                    //deselect everything first
                    for (int i = 0; i < _listOfSelectedRows.Count; i++)
                    {
                        DataRow dr = _listOfSelectedRows[i];
                        dr[ISSELECTED_COLUMN] = false;
                    }
                    //empty list
                    _listOfSelectedRows.Clear();
                }
                _listOfSelectedRows.Add(row);
            }
            else
            {
                _listOfSelectedRows.Remove(row);
            }


            int totalSelected = 0;
            foreach (DataRow dr in dataTable.Rows)
            {
                if ((bool)dr[ISSELECTED_COLUMN])
                    totalSelected++;
            }

            bool? checkIsChecked = null;
            if (totalSelected == 0)
                checkIsChecked = false;
            else if (totalSelected == dataTable.Rows.Count)
                checkIsChecked = true;

            if (this._isUpdateSelectDeselectOnItemSelected)
            {
                this._isUpdateOnSelectDeselect = false;

                chkSelectDeselect.IsChecked = checkIsChecked;
                this._isUpdateOnSelectDeselect = true;
            }

        }

        private void cmdCancel_Clicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Moves forward one page only when the last query showed more rows, e.g. with a limit of
        /// 20 the start index goes from 1 to 21.
        /// </summary>
        public void NextPage()
        {
            if (this._hasMoreData)
            {
                this._pageStartIndex += this._pageLimit;
                RefreshData();
            }
        }

        public void PreviousPage()
        {
            // Going back from a start index below the page limit stops at 1. For example, after
            // the limit changes from 20 to 50 while on start index 21, the start index goes from
            // 21 to 1, not to -29.
            this._pageStartIndex -= this._pageLimit;
            if (_pageStartIndex < 1)
            {
                _pageStartIndex = 1;
            }
            RefreshData();
        }

        public bool HasNextPage
        {
            get
            {
                return this._hasMoreData;
            }
        }

        public bool HasPreviousPage
        {
            get
            {
                return this._pageStartIndex > 1 ;
            }
        }


        private void txtPageLimit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input is rejected when any typed character is not a digit.
            e.Handled = !AreAllValidNumericChars(e.Text);
        }

        /// <summary>
        /// Returns true for an empty string, because the loop then never clears the flag.
        /// </summary>
        public static bool AreAllValidNumericChars(string str)
        {
            bool ret = true;
            int sLen = str.Length;

            for (int i = 0; i < sLen; i++)
            {
                char ch = str[i];
                ret &= char.IsDigit(ch);
            }
            return ret;
        }

        private void cmdApplyPageLimit_Click(object sender, RoutedEventArgs e)
        {
            int pageLimit;
            // A value that is empty, non-numeric, zero or out of int range leaves the page size
            // unchanged. A valid value takes effect and paging starts again at the first page.
            if (!int.TryParse(txtPageLimit.Text, out pageLimit) || pageLimit <= 0)
                return;
            this._pageLimit = pageLimit;
            this._pageStartIndex = 1;
            RefreshData();           
        }

        private void txtPageLimit_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the page size with the same checks as the apply button.
            if (e.Key == Key.Return)
            {
                int pageLimit;
                if (!int.TryParse(txtPageLimit.Text, out pageLimit) || pageLimit <= 0)
                    return;
                this._pageLimit = pageLimit;
                this._pageStartIndex = 1;
                this.RefreshData();
            }
        }
    }
}
