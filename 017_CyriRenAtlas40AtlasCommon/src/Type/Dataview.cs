using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;
namespace CyriRen.Atlas40.AtlasCommon.Type
{
	/// <summary>
	/// Summary description for Dataview.
	/// </summary>
	[Serializable]
	[DataContract]
	public class Dataview
	{
		#region Enumerations
		public enum DataviewType
		{
			Lookup = 0,
			Snapshot = 1
		}

		/// <summary>
		/// These values are written as the first digit of FormulaString and read back by
		/// LocationType, so renumbering breaks stored formulas.
		/// </summary>
		public enum SnapshotLocation
		{
			None = -1,
			Local = 1,
			Shared = 2,
			Cache = 3
		}

		/// <summary>
		/// Written as the second digit of FormulaString. TopN, Dataview and Olap are never parsed back.
		/// </summary>
		public enum DataviewQueryType
		{
			None = -1,
			Balance = 0,
			Table = 1,
			ReportList = 2,
			ReportSummary = 3,
			TopN = 4,
			Dataview = 5,
			Olap = 6
		}

		private enum DataviewParameter
		{
			Type = 0,
			Name,
			RangeField,
			RangeValue
		}
		#endregion	
		
		#region Declarations
		private const char SEPERATOR_1 = '|';
		private const char SEPERATOR_2 = ';';
		[DataMember]
		private DataviewType _dataviewType;
		[DataMember]
		private string _name = null;
		[DataMember]
		private SnapshotLocation _location = SnapshotLocation.None;
		[DataMember]
		private DataviewQueryType _queryType = DataviewQueryType.None;
		[DataMember]
		private string[] _fields = new string[0];
		[DataMember]
		private string[] _values = new string[0];
		/// <summary>
		/// Not a data member, so a deserialized Dataview has no Query.
		/// </summary>
		[NonSerialized]
		private readonly Query _query = null;
		#endregion
		
		#region Constructors
		public Dataview(Query query)
		{
			_dataviewType = DataviewType.Lookup;
			_query = query;
		}

		/// <summary>
		/// Expects "LQ|name" or "LQ|name|fields|values". With fewer than two parts, location stays
		/// None and name stays null. A third part must be followed by a fourth.
		/// </summary>
		public Dataview(string snapshotFormula)
		{
			_dataviewType = DataviewType.Snapshot;
			
			string[] dataviewInfo = snapshotFormula.Split(SEPERATOR_1);
			if (dataviewInfo.Length > 1)
			{				
				this.LocationType(dataviewInfo[0]);
				_name = dataviewInfo[1];
				if (dataviewInfo.Length > 2)
				{
					// Fields and values are paired by position.
					this.RangeFields = dataviewInfo[2].Split(SEPERATOR_2);
					this.RangeValues = dataviewInfo[3].Split(SEPERATOR_2);
				}				
			}				
		}
		#endregion // Constructors

		#region Methods

		/// <summary>
		/// Parse LocationType based on the "TypeID"
		/// </summary>
		private void LocationType(string type)
		{
			// Example: "21" gives Shared and Table. Any other length, or an unknown digit, leaves
			// the value at None.
			int value;
			//==Check the Dataview location
			if (type.Length.Equals(2))
			{				
				if (int.TryParse(type.Substring(0,1)
					, out value))
				{
					switch (value)
					{
						case 1:
							_location = SnapshotLocation.Local;
							break;
						case 2:
							_location = SnapshotLocation.Shared;
							break;
						case 3:
							_location = SnapshotLocation.Cache;
							break;
					}
				}
				//==Check the Data View Query type
				if (int.TryParse(type.Substring(1,1)
					, out value))
				{
					// Cache never gets a query type, so a Cache snapshot's FormulaString is always
					// the quoted empty string.
					switch (_location)
					{						
						case SnapshotLocation.Local:
						case SnapshotLocation.Shared:
							switch (value)
							{
								case 0:
									_queryType = DataviewQueryType.Balance;
									break;
								case 1:
									_queryType = DataviewQueryType.Table;
									break;
								case 2:
									_queryType = DataviewQueryType.ReportList;
									break;
								case 3:
									_queryType = DataviewQueryType.ReportSummary;
									break;
							}
							break;
					}
				}
			}
		}
		#endregion // Methods

		#region Properties
		/// <summary>
		/// The Snapshot Location
		/// </summary>
		public SnapshotLocation Location
		{
			get
			{
				return _location;
			}
		}

		/// <summary>
		/// The Dataview Query Type
		/// </summary>
		public DataviewQueryType QueryType
		{
			get
			{
				return _queryType;
			}
		}

		/// <summary>
		/// A List of fields to be filtered. Used in RANGE calls
		/// </summary>
		public string[] RangeFields
		{
			get
			{
				return _fields;
			}

			set
			{
				_fields = value;
			}
		}

		/// <summary>
		/// A List of field values to be filtered. Used in RANGE calls
		/// </summary>
		public string[] RangeValues
		{
			get
			{
				return _values;
			}
			set
			{
				_values = value;
			}
		}

		/// <summary>
		/// Returns the string representation of the dataview for use in formula
		/// </summary>
		public string FormulaString
		{
			get
			{
				string result = string.Empty;
				// Any incomplete dataview yields a quoted empty string literal.
				if (_location.Equals(SnapshotLocation.None) || 
					_queryType.Equals(DataviewQueryType.None) ||
					Name.Length.Equals(0))	
				{
					result = "\"\"";
				}
				else
				{
					string fields = string.Empty
						, values = string.Empty;
					StringBuilder seperatedValues = new StringBuilder();
					foreach (string field in _fields)
					{
						seperatedValues.Append(string.Format("{0};", field));
					}
					// Drops the trailing ';'.
					if (!seperatedValues.ToString().Length.Equals(0))
					{
						fields = seperatedValues.ToString().Substring(0
							, seperatedValues.ToString().Length - 1);
					}
					
					seperatedValues = new StringBuilder();
					foreach (string value in _values)
					{
						seperatedValues.Append(string.Format("{0};", value));
					}
					if (!seperatedValues.ToString().Length.Equals(0))
					{
						values = seperatedValues.ToString().Substring(0
							, seperatedValues.ToString().Length - 1);
					}
					// Values are left out whenever there are no fields.
					if (fields.Length.Equals(0))
					{
						result = string.Format("\"{0}{1}|{2}\""
							, (int)_location, (int)_queryType, Name);
					}
					else
					{
						// Example: Local, Balance, name "Sales", fields A and B, values 1 and 2
						// give "10|Sales|A;B|1;2" in quotes.
						result = string.Format("\"{0}{1}|{2}|{3}|{4}\""
							, (int)_location, (int)_queryType, Name, fields, values);
					}					
				}
				return result;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// Returns the query associated with this Dataview
		/// </summary>
		public Query Query
		{
			get
			{
				return _query;
			}
		}

		/// <summary>
		/// The Dataview Type
		/// </summary>
		public DataviewType ViewType
		{
			get
			{
				return _dataviewType;
			}
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Returns the Dataview's Range Filters
		/// </summary>
		public Dictionary<string, string> GetRangeFilters()
		{
			Dictionary<string, string> filters = null;
			// Returns null when the counts differ. Empty arrays give an empty dictionary. A
			// repeated field name makes Add throw.
			if (RangeFields.Length.Equals(RangeValues.Length))	//Just to make sure we go the filters VALID
			{ 
				filters = new Dictionary<string,string>();
				string field, value;
				for (int index = 0; index < RangeFields.Length; index++)
				{
					field = RangeFields[index];
					value = RangeValues[index];
					filters.Add(field, value);
				}
			}
			return filters;
		}
		#endregion	//Public Methods
	}
}
