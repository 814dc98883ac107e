/*
 * Row models for an upload runtime form. Each row wraps a Column and a ColumnProperties built from
 * it, and the constructor seeds the label, value, flags and help text from them. Setters raise
 * PropertyChanged, so bound controls refresh when the row changes. The journal subclass also
 * records whether the column belongs to the header or the lines, and prefixes DataSource to match.
 */
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon.Type;
using Type = CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF
{
	public class UploadRuntimeColumnData : INotifyPropertyChanged
	{
		/// <summary>
		/// Public, and also exposed as ColumnProperties; the journal model writes Value into its
		/// DefaultValue before calling UpdateColumn.
		/// </summary>
		public ColumnProperties _column;
		private readonly Column _columnData;
		private bool _isEnabled = true;
		private bool _isMandatory = true;
		private bool _isVisible = true;
		private bool _isUnique;
		private string _label;
		private string _value;
		private string _helpText;

		public UploadRuntimeColumnData(Column column, string helpText, Type.DataSource dataSource, string connectionName)
		{
			_columnData = column;
			_column = new ColumnProperties(column, connectionName);
			Label = UploadDesignerUtility.GetFieldFromColumn(column).Label;
			Value = _column.DefaultValue;
			IsMandatory = _column.IsMandatory;
			// Visibility is the inverse of the IsHidden setting.
			IsVisible = !_column.IsHidden;
			IsUnique = _column.IsUnique;
			HelpText = helpText;
			// Set through the virtual property, so a subclass constructor running afterwards can
			// rewrite it.
			DataSource = dataSource.Label;
		}

		public bool IsUnique
		{
			get { return _isUnique; }
			set
			{
				_isUnique = value;
				NotifyPropertyChanged("IsUnique");
			}
		}

		public bool IsMultiColumn
		{
			get;
			set;
		}

		public int ColumnIndex
		{
			get;
			set;
		}

		public string Label
		{
			// Multi-columns get their index appended; for example, label "Qty" with ColumnIndex 2
			// reads "Qty[2]".
			get { return _label + (IsMultiColumn ? string.Format("[{0}]", ColumnIndex) : string.Empty); }
			set
			{
				_label = value;
				NotifyPropertyChanged("Label");
			}
		}

		public string Value
		{
			get { return _value; }
			set
			{
				_value = value;
				NotifyPropertyChanged("Value");
			}
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				_isEnabled = value;
				NotifyPropertyChanged("IsEnabled");
			}
		}

		public bool IsMandatory
		{
			get { return _isMandatory; }
			set
			{
				_isMandatory = value;
				NotifyPropertyChanged("IsMandatory");
			}
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				_isVisible = value;
				NotifyPropertyChanged("IsVisible");
			}
		}

		public string HelpText
		{
			get { return _helpText; }
			set
			{
				_helpText = value;
				NotifyPropertyChanged("HelpText");
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public void NotifyPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		/// <summary>
		/// Gives "Label (Name)", which includes the index suffix for multi-columns.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} ({1})", Label, Name);
		}

		public Column Column
		{
			get { return _columnData; }
		}

		/// <summary>
		/// Re-derived from the Column on each read; nothing is cached.
		/// </summary>
		public FieldOutputField Field
		{
			get { return UploadDesignerUtility.GetFieldFromColumn(Column); }
		}

		public string Name
		{
			get { return UploadDesignerUtility.GetFieldFromColumn(Column).Name; }
		}

		public virtual string DataSource { get; set; }

		public ColumnProperties ColumnProperties
		{
			get { return _column; }
		}
	}

	public class JournalUploadRuntimeColumnData : UploadRuntimeColumnData
	{
		public bool IsJournalHeader { get; private set; }

		public JournalUploadRuntimeColumnData(Column column, string helpText, Type.DataSource dataSource, bool isJournalHeader, string connectionName) : base(column, helpText, dataSource, connectionName)
		{
			IsJournalHeader = isJournalHeader;
			// Runs after the base constructor has stored the data source label, so label "X"
			// becomes "Lines: X" or "Header: X".
			string header = "Lines: ";
			if (isJournalHeader)
			{
				header = "Header: ";
			}
			DataSource = header + DataSource;
		}
	}
}
