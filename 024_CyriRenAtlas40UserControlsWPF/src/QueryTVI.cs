/*
 * Builds tree view nodes that stand for queries and the data sources behind them. QueryTVI holds
 * the query and its data source name, raises PropertyChanged, and assembles a node header: a
 * checkbox, an icon, a label, a hidden editable TextBox that SetEditMode reveals, and three images
 * bound to the node's default flags through one shared converter. SavedQueryTVI reads its query
 * back from storage whenever Query is read. UploadTemplateTVI wraps a query already in memory.
 * CacheTVI pairs a query with a data source and matches other nodes by that data source.
 */
#region Using

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Globalization;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF
{
	#region QueryTVI

	/// <summary>
	/// Subclasses supply QueryType and decide how the query is obtained; the base keeps the data
	/// source name in step when a query is assigned.
	/// </summary>
	public abstract class QueryTVI : TreeViewItem, INotifyPropertyChanged, IAtlasCheckableTreeViewItem
	{
		#region Fields

		private bool _editMode = false;
		private object _uiElement = null;
		/// <summary>
		/// Set from the query's primary data source in the Query setter, or directly by a subclass,
		/// as SavedQueryTVI does from the folder name.
		/// </summary>
		protected string _dsName = string.Empty;
		protected Query _query = null;

		#endregion

		#region Constructors
		protected QueryTVI()
		{
		}

		#endregion

		#region Abstract Members
		public abstract QueryType QueryType { get; }
		#endregion
		
		#region Common Properties

		public object uiElement
		{
			get
			{
				return _uiElement;
			}
			set
			{
				_uiElement = value;
			}
		}

		public string DataSourceName
		{
			get
			{
				return this._dsName;
			}
		}

		public bool IsCheckable { get; set; }

		public virtual Query Query
		{
			get { return this._query; }
			// Assigning null clears the query but keeps the previous data source name.
			set
			{
				this._query = value;
				if (value != null)
				{
					this._dsName = value.PrimaryDataSource.Name;
				}
			}
		}

		#endregion

		#region Edit Mode

		/// <summary>
		/// Turning edit mode on shows and focuses the header's TextBox and hides its TextBlock, so
		/// the header must hold both, like the grid built below. Turning it off only records the
		/// flag and leaves the header unchanged.
		/// </summary>
		public void SetEditMode(bool val)
		{

			this._editMode = val;
			if (_editMode)
			{
				TextBox tb = AtlasUserControlHelper.ExtractHeaderTextBox(this);
				tb.Visibility = Visibility.Visible;
				tb.Focus();
				TextBlock tbl = AtlasUserControlHelper.ExtractHeaderTextBlock(this);
				tbl.Visibility = Visibility.Hidden;
			}
		}

		#endregion

		#region INotication Interface members

		public virtual event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The header image bindings listen through this event, so the name passed here must match
		/// their Binding path exactly.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		#region Static Helper Functions

		/// <summary>
		/// A shared query gives its type name followed by "_shared"; any other query gets "_local".
		/// The result is passed to ClientUtility.ImageGet.
		/// </summary>
		protected static string GetIconName(bool isShared, QueryType queryType)
		{
			return (isShared) ? queryType + "_shared" : queryType + "_local";
		}

		/// <summary>
		/// Checked and Unchecked go to the same callback, so the callback has to read the checkbox
		/// state itself. Each image binds by name to a flag property on nodeTVI. If nodeTVI lacks
		/// that property, the binding yields no value and the image stays empty.
		/// </summary>
		protected static
		void CreateSavedQueryNodeHeader(TreeViewItem nodeTVI, string headerLabel,
			RoutedEventHandler savedQueryCheckedCallback, string iconName, RoutedEventHandler savedQueryLostFocusCallback)
		{
			CheckBox cb = new CheckBox();
			cb.Checked += savedQueryCheckedCallback;
			cb.Unchecked += savedQueryCheckedCallback;
			cb.VerticalAlignment = VerticalAlignment.Center;

			Image icon = AtlasUserControlHelper.Icon(ClientUtility.ImageGet(iconName));

			TextBlock nodeLabel = new TextBlock
				{
					Text = headerLabel,
					Margin = AtlasUserControlHelper.TreeViewItemLabelMargin,
					Padding = AtlasUserControlHelper.TreeViewItemLabelPadding
				};

			// Starts hidden. SetEditMode reveals it, and the lost-focus callback receives the
			// edited text.
			TextBox queryLabel = new TextBox();
			queryLabel.Text = headerLabel;
			queryLabel.Margin = new Thickness(0);
			queryLabel.Visibility = Visibility.Hidden;
			queryLabel.LostFocus += savedQueryLostFocusCallback;

			Image defaultSavedQueryIco = new Image();
			defaultSavedQueryIco.MaxWidth = 16;
			defaultSavedQueryIco.Height = 16;
			// ConverterParameter repeats the property name so the shared converter knows which
			// image to return.
			Binding b = new Binding("IsDefaultSavedQuery");
			b.Converter = defaultSavedQueryImageConverter;
			b.ConverterParameter = "IsDefaultSavedQuery";
			b.Source = nodeTVI;
			defaultSavedQueryIco.SetBinding(Image.SourceProperty, b);

			Image defaultDrillDownSavedQueryIco = new Image();
			defaultDrillDownSavedQueryIco.MaxWidth = 16;
			defaultDrillDownSavedQueryIco.Height = 16;
			b = new Binding("IsDrillDownDefaultQuery");
			b.Converter = defaultSavedQueryImageConverter;
			b.ConverterParameter = "IsDrillDownDefaultQuery";
			b.Source = nodeTVI;
			defaultDrillDownSavedQueryIco.SetBinding(Image.SourceProperty, b);

			Image defaultEditSavedQueryIco = new Image();
			defaultEditSavedQueryIco.MaxWidth = 16;
			defaultEditSavedQueryIco.Height = 16;
			b = new Binding("IsEDTDefaultQuery");
			b.Converter = defaultSavedQueryImageConverter;
			b.ConverterParameter = "IsEDTDefaultQuery";
			b.Source = nodeTVI;
			defaultEditSavedQueryIco.SetBinding(Image.SourceProperty, b);

			Grid content = AtlasUserControlHelper.CreateGridFromElements(cb, icon, nodeLabel, queryLabel,
														 defaultSavedQueryIco,
														 defaultDrillDownSavedQueryIco,
														 defaultEditSavedQueryIco);

			nodeTVI.Header = content;
		}

        /// <summary>
        /// All header bindings share this one instance; the converter keeps no per-call state.
        /// </summary>
        internal static SavedQueryImageConverter defaultSavedQueryImageConverter = new SavedQueryImageConverter();
		
		/// <summary>
		/// A true flag maps to the image for that parameter. False or an unrecognised parameter
		/// maps to null, which leaves the Image blank. Conversion runs one way only.
		/// </summary>
		internal class SavedQueryImageConverter : IValueConverter
		{
            /// <summary>
            /// These static fields load each image once and share it across all nodes.
            /// </summary>
            private static BitmapImage defaultDrillDownQueryImage = ClientUtility.ImageGet("viewTransaction");
            private static BitmapImage defaultSavedQueryImage = ClientUtility.ImageGet("FieldGroups");
            private static BitmapImage defaultEDTSavedQueryImage = ClientUtility.ImageGet("EDTDefault");

			public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
			{
				if (parameter.ToString().Equals("IsDefaultSavedQuery"))
				{
					if ((bool)value)
						return defaultSavedQueryImage;
				}
				else if (parameter.ToString().Equals("IsDrillDownDefaultQuery"))
				{
					if ((bool)value)
						return defaultDrillDownQueryImage;
				}
				else if (parameter.ToString().Equals("IsEDTDefaultQuery"))
				{
					if ((bool)value)
						return defaultEDTSavedQueryImage;
				}

				return null;
			}

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotSupportedException();
			}
		}


		#endregion


	}

	#endregion

	#region Saved Queries

	/// <summary>
	/// Identified by the saved query's name (a path) together with its shared flag. The three
	/// default flags drive the header images.
	/// </summary>
	public class SavedQueryTVI : QueryTVI
	{
		#region Fields

		private bool _isDefault;
		private bool _isDrillDownDefault;
		private bool _isEDTDrillDownDefault;

		private readonly DataConnection _connection;

		#endregion

		public string QueryFilename
		{
			get
			{
				return this.SavedQueryInfo.QueryName;
			}
		}

		public AtlasSavedQuery SavedQueryInfo { get; private set; }

		/// <summary>
		/// For QueryName "Sales\Report.xml", includeExt true gives "Report.xml" and false gives
		/// "Report".
		/// </summary>
		public string GetFileName(bool includeExt)
		{
			string str = Path.GetFileName(QueryFilename);
			if (!includeExt)
			{
				str = Path.GetFileNameWithoutExtension(QueryFilename);
			}
			return str;
		}

		public bool IsShared
		{
			get
			{
				return SavedQueryInfo.IsShared;
			}
		}

		public bool IsDefaultSavedQuery
		{
			get
			{
				return _isDefault;
			}
			set
			{
				// Raises PropertyChanged even when the value is unchanged, so the bound image is
				// always re-evaluated.
				_isDefault = value;
				OnPropertyChanged("IsDefaultSavedQuery");
			}
		}

		public bool IsDrillDownDefaultQuery
		{
			get
			{
				return _isDrillDownDefault;
			}
			set
			{
				_isDrillDownDefault = value;
				OnPropertyChanged("IsDrillDownDefaultQuery");
			}
		}

		public bool IsEDTDefaultQuery
		{
			get
			{
				return _isEDTDrillDownDefault;
			}
			set
			{
				_isEDTDrillDownDefault = value;
				OnPropertyChanged("IsEDTDefaultQuery");
			}
		}

		/// <summary>
		/// Only the getter is overridden. Each read reloads the query through AtlasUserControlIO
		/// and replaces _query. A value assigned through the inherited setter is lost on the next
		/// read.
		/// </summary>
		public override Query Query
		{
			get
			{
				this._query = AtlasUserControlIO.LoadQuery(QueryFilename, IsShared, this._connection);
				return _query;
			}
		}

		/// <summary>
		/// The query stays null until Query is first read.
		/// </summary>
		public SavedQueryTVI(AtlasSavedQuery savedQuery, DataConnection connection)
		{
			this.SavedQueryInfo = savedQuery;
			this._connection = connection;
			this._query = null;

			// The data source name is the folder that holds the file, e.g. "Sales" for
			// "Sales\Report.xml".
			this._dsName = new DirectoryInfo(Path.GetDirectoryName(QueryFilename)).Name;
			this.IsCheckable = true;
		}

		public override QueryType QueryType
		{
			get { return this.SavedQueryInfo.QueryType; }
		}

		/// <summary>
		/// Matches only another SavedQueryTVI whose path and shared flag both equal this one's; the
		/// path comparison is ordinal and case-sensitive.
		/// </summary>
		public bool IsEqual(TreeViewItem tvi)
		{
			return (tvi is SavedQueryTVI) && (((SavedQueryTVI)tvi).QueryFilename == this.QueryFilename) && (((SavedQueryTVI)tvi).IsShared == this.IsShared);
		}

		public bool IsEqual(AtlasSavedQuery savedQuery)
		{
			return (null != savedQuery) && (QueryFilename == savedQuery.QueryName) && (IsShared == savedQuery.IsShared);
		}

		public bool IsEqual(string queryName, bool isShared)
		{
			return (queryName == QueryFilename) && (IsShared == isShared);
		}

		/// <summary>
		/// The query's SavedFileName attribute is compared without an extension.
		/// </summary>
		public bool IsEqual(Query query, bool isShared)
		{
			// Only the bare file name is compared, so same-named queries in different folders
			// match when the shared flags agree.
			return (query.Attributes[AtlasQueryAttributeName.SavedFileName] == GetFileName(false)) && (isShared == IsShared);
		}

		/// <summary>
		/// Returns null when the query cannot be loaded, so callers must handle a null node. Each
		/// read of savedTVI.Query reloads from storage; with titles shown, the query is loaded
		/// twice. The header is built the same way as in CreateSavedQueryNodeHeader.
		/// </summary>
		public static SavedQueryTVI CreateSavedQueryNode(AtlasSavedQuery savedQuery, bool isShowQueryTitle, DataConnection connection, RoutedEventHandler savedQueryCheckedCallback, RoutedEventHandler savedQueryLostFocusCallback, ClientServiceResilientProxy client)
		{
			string headerLabel;
			SavedQueryTVI savedTVI = new SavedQueryTVI(savedQuery, connection);

			string noExtQueryName = savedTVI.GetFileName(false);

			if (savedTVI.Query != null)
			{
				if (isShowQueryTitle)
				{
					bool hasTitle = savedTVI.Query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle, out headerLabel);
					// A missing or empty ReportTitle counts as no title. The node then shows the
					// bracketed file name, for example "[Report]".
					hasTitle &= !string.IsNullOrEmpty(headerLabel);

					if (!hasTitle)
					{
						headerLabel = string.Format("[{0}]", noExtQueryName);
					}
				}
				else
				{
					// Without titles, the label is the file name with no extension and no
					// brackets.
					headerLabel = noExtQueryName;
				}
			}
			else
			{
				return null;
			}
			// The icon follows the shared flag and the type recorded in SavedQueryInfo, not the
			// type of the loaded query.
			string iconName = GetIconName(savedTVI.IsShared, savedTVI.QueryType);
			CheckBox cb = new CheckBox();
			cb.Checked += savedQueryCheckedCallback;
			cb.Unchecked += savedQueryCheckedCallback;
			cb.VerticalAlignment = VerticalAlignment.Center;

			Image icon = AtlasUserControlHelper.Icon(ClientUtility.ImageGet(iconName));

			TextBlock nodeLabel = new TextBlock
				{
					Text = headerLabel,
					Margin = AtlasUserControlHelper.TreeViewItemLabelMargin,
					Padding = AtlasUserControlHelper.TreeViewItemLabelPadding
				};

			TextBox queryLabel = new TextBox();
			queryLabel.Text = headerLabel;
			queryLabel.Margin = new Thickness(0);
			queryLabel.Visibility = Visibility.Hidden;
			queryLabel.LostFocus += savedQueryLostFocusCallback;

            Image defaultSavedQueryIco = new Image();
			defaultSavedQueryIco.MaxWidth = 16;
			defaultSavedQueryIco.Height = 16;
			Binding b = new Binding("IsDefaultSavedQuery");
			b.Converter = defaultSavedQueryImageConverter;
			b.ConverterParameter = "IsDefaultSavedQuery";
			b.Source = savedTVI;
			defaultSavedQueryIco.SetBinding(Image.SourceProperty, b);

			Image defaultDrillDownSavedQueryIco = new Image();
			defaultDrillDownSavedQueryIco.MaxWidth = 16;
			defaultDrillDownSavedQueryIco.Height = 16;
			b = new Binding("IsDrillDownDefaultQuery");
			b.Converter = defaultSavedQueryImageConverter;
			b.ConverterParameter = "IsDrillDownDefaultQuery";
			b.Source = savedTVI;
			defaultDrillDownSavedQueryIco.SetBinding(Image.SourceProperty, b);

			Image defaultEditSavedQueryIco = new Image();
			defaultEditSavedQueryIco.MaxWidth = 16;
			defaultEditSavedQueryIco.Height = 16;
			b = new Binding("IsEDTDefaultQuery");
			b.Converter = defaultSavedQueryImageConverter;
			b.ConverterParameter = "IsEDTDefaultQuery";
			b.Source = savedTVI;
			defaultEditSavedQueryIco.SetBinding(Image.SourceProperty, b);

			Grid content = AtlasUserControlHelper.CreateGridFromElements(cb, icon, nodeLabel, queryLabel,
														 defaultSavedQueryIco,
														 defaultDrillDownSavedQueryIco,
														 defaultEditSavedQueryIco);

			savedTVI.Header = content;

			return savedTVI;
		}
	}


	#endregion

	#region Upload Templates
	/// <summary>
	/// Node for a query already held in memory, labelled by its ReportTitle attribute.
	/// </summary>
	public class UploadTemplateTVI : QueryTVI
	{
		public string _title;

		public string Title
		{
			get { return this._title; }
			set { this._title = value; }
		}

		/// <summary>
		/// Reads the type from the stored query without reloading it, unlike SavedQueryTVI.
		/// </summary>
		public override QueryType QueryType
		{
			get
			{
				return this.Query.QueryType;
			}
		}

		public UploadTemplateTVI(Query query)
		{
			// When ReportTitle is absent, TryGetValue leaves _title null, so the header label is
			// empty.
			query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle, out _title);

			// Goes through the base setter, which also takes the data source name from the query's
			// primary data source.
			this.Query = query;
			this.IsCheckable = true;
		}
		public static UploadTemplateTVI CreateUploadTemplateNode(Query query, RoutedEventHandler savedQueryCheckedCallback, RoutedEventHandler savedQueryLostFocusCallback)
		{
			UploadTemplateTVI uploadTVI = new UploadTemplateTVI(query);

			// Upload templates always get the local icon, never the shared one.
			CreateSavedQueryNodeHeader(uploadTVI, uploadTVI.Title, savedQueryCheckedCallback, GetIconName(false,  query.QueryType), savedQueryLostFocusCallback);

			return uploadTVI;
		}
	}
	#endregion

	#region Cache Query TVI
	
	/// <summary>
	/// Node that pairs a query with a data source. It is matched mainly by data source rather than
	/// by query path.
	/// </summary>
	public class CacheTVI : TreeViewItem, IAtlasCheckableTreeViewItem
	{
		private Query _savedquery;
		private DataSource _datasource;

		public Query SavedQuery
		{
			get { return this._savedquery; }
			set { this._savedquery = value; }
		}

		public DataSource DataSource
		{
			get { return this._datasource; }
			set { this._datasource = value; }
		}

		public CacheTVI(Query query, DataSource ds)
		{
			this.SavedQuery = query;
			this._datasource = ds;
			this.IsCheckable = true;
		}

		#region IAtlasCheckableTreeView Implementation
		/// <summary>
		/// Names must match case-sensitively. RefersTo values are then compared ignoring case, with
		/// null treated as empty, so a null and an empty RefersTo count as equal.
		/// </summary>
		public bool IsEqual(TreeViewItem tvi)
		{
			if (tvi is CacheTVI)
			{
				CacheTVI cacheTVI = tvi as CacheTVI;

				string otherDSRefersTo = cacheTVI.DataSource.RefersTo != null ? cacheTVI.DataSource.RefersTo : string.Empty;
				if (cacheTVI.DataSource.Name == this.DataSource.Name)
				{
					return otherDSRefersTo.Equals(this.DataSource.RefersTo != null ? this.DataSource.RefersTo : string.Empty, StringComparison.InvariantCultureIgnoreCase);
				}
				return false;

			}
			else
			{
				return false;
			}
		}

		public bool IsEqual(string name)
		{
			return name == this.DataSource.Name;
		}

		public bool IsEqual(Query query)
		{
			// Compares the SavedFileName attribute of both queries, case-sensitively.
			return query.Attributes[AtlasQueryAttributeName.SavedFileName] == this.SavedQuery.Attributes[AtlasQueryAttributeName.SavedFileName];
		}

		public bool IsCheckable { get; set; }

		#endregion

		/// <summary>
		/// If this node's RefersTo is null or empty, only names are compared. Otherwise only
		/// RefersTo is compared, case-sensitively, so sources with RefersTo "A" match even when
		/// their names differ.
		/// </summary>
		public bool IsEqual(DataSource source)
		{
			if (string.IsNullOrEmpty(this.DataSource.RefersTo))
			{
				return this.DataSource.Name.Equals(source.Name);
			}
			else
			{
				return this.DataSource.RefersTo.Equals(source.RefersTo);
			}
		}
	}

	#endregion
}
