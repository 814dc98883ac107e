/*
 * Shows and edits the name of the control currently selected in a host, keeps a persisted list of
 * favourite field names, and shows the selected control's dependencies as a tree. The host's
 * ControlListener calls ControlSelectionChanged, which fills the name box, sets IsEditingControl
 * and rebuilds the dependency tree through DependencyGraphHelper. Apply or Enter sends the edited
 * name back through the same listener. Favourites are stored in the host's UserSettings, and the
 * on-screen list is brought in line with them after every add or remove.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlControlProperties.xaml
    /// </summary>
    public partial class AtlasUserContentControlControlProperties : AtlasUserContentControlBase, INotifyPropertyChanged 
    {
        /// <summary>
        /// Resolved once when the type is first used, and placed before the field name in the
        /// remove-favourite context menu header.
        /// </summary>
        public static string STR_REMOVE_FROM_FAVOURITES = AtlasLabelResource.GetLabel("@LBL277");

        /// <summary>
        /// Turns a NameValueNodeClass hierarchy into RangeTreeViewItem nodes, expands the top
        /// levels, and moves the result into a target items control.
        /// </summary>
        private class DependencyGraphHelper
        {
            /// <summary>
            /// The root node is built but never shown: only its children are moved into the tree,
            /// so the display starts one level below rootItem.
            /// </summary>
            public static void PopulateTreeView(NameValueNodeClass rootItem, ItemsControl tree)
            {
                RangeTreeViewItem node = PopulateRangeNode(rootItem);

                // Depth 3 expands the hidden root, its children and its grandchildren, so two
                // visible levels open out and deeper levels stay collapsed.
                ExpandNodesToDepth(node, 3);

                PopulateRanges(node, tree);
            }

            /// <summary>
            /// Expand each node in the tree starting from a node down to a certain depth.
            /// </summary>
            /// <param name="node"></param>
            /// <param name="depth"></param>
            private static void ExpandNodesToDepth(RangeTreeViewItem node, int depth)
            {
                // Recursion stops when depth reaches zero. Each child is cast to
                // RangeTreeViewItem, so every item under node must be of that type.
                if (depth > 0 && node != null)
                {
                    node.IsExpanded = true;

                    foreach (RangeTreeViewItem child in node.Items)
                        ExpandNodesToDepth(child, depth-1);
                }
            }
      
            /// <summary>
            /// If itemsControl is null nothing happens and the children stay under node.
            /// </summary>
            private static void PopulateRanges(RangeTreeViewItem node, ItemsControl itemsControl)
            {
                if (itemsControl != null)
                {
                    // Clears whatever tree an earlier selection produced.
                    itemsControl.Items.Clear();
                    // The children are copied first because node.Items cannot be cleared while it
                    // is being enumerated.
                    List<RangeTreeViewItem> rootItems = new List<RangeTreeViewItem>();
                    foreach(RangeTreeViewItem item in node.Items)
                        rootItems.Add(item);
                    // A WPF element can have only one logical parent, so each child has to be
                    // detached from the hidden root before it is added to the visible control.
                    node.Items.Clear();
                    foreach (RangeTreeViewItem item in rootItems)
                        itemsControl.Items.Add(item);
                }
            }

            /// <summary>
            /// Creates a tree node for the specified dependency node.
            /// </summary>
            /// <param name="node"></param>
            /// <returns></returns>
            private static RangeTreeViewItem CreateTreeNode(NameValueNodeClass node)
            {
                string tvi_Image = node.Type;
                RangeTreeViewItem tvi = new RangeTreeViewItem();

                // Only the last dot-separated segment is shown. For example "Sheet1.Range.A1"
                // gives "A1", and a name with no dot is shown whole.
                string[] tokens = node.Name.Split('.');

                string tvi_Text = tokens[tokens.Length - 1];


                tvi.Header = AtlasUserControlHelper.ImageText(tvi_Image, tvi_Text);
                // The source node is kept on the item so code reading the tree can get back to it.
                tvi.Data = node;

                return tvi;
            }

            /// <summary>
            /// Recursively populate a node in the range tree.
            /// </summary>
            /// <param name="node"></param>
            /// <returns></returns>
            private static RangeTreeViewItem PopulateRangeNode(NameValueNodeClass node)
            {
                // Depth-first: each child's whole subtree is built before the child is added, so
                // siblings keep the order of node.Children.
                RangeTreeViewItem rootNode = CreateTreeNode(node);

                foreach (NameValueNodeClass child in node.Children)
                {
                    RangeTreeViewItem viewChild = PopulateRangeNode(child);
                    rootNode.Items.Add(viewChild);
                }

                return rootNode;
            }
        }

        /// <summary>
        /// Backing field for IsEditingControl. It is true while a control is selected, and the
        /// change is announced through PropertyChanged.
        /// </summary>
        private bool _isEditingControl = false;

        public bool IsEditingControl
        {
            get { return _isEditingControl; }
            set { _isEditingControl = value;
                NotifyPropertyChanged("IsEditingControl");
            }
        }

        /// <summary>
        /// The host seen as the control-properties host. It gives access to ControlListener for
        /// sending updates and unsubscribing.
        /// </summary>
        AtlasUserControlBaseControlProperties _controlHost;

        // Favourites list
        private readonly SelectableList _favouriteList = new SelectableList
        {
            MaxSelectable = 1,
            MaxSelectionBehaviour = SelectableList.MaxSelectionBehaviours.DeselectLast
        };

        /// <summary>
        /// Constructor.
        /// </summary>
		/// <param name="host"></param>
		public AtlasUserContentControlControlProperties(AtlasUserControlBase host)
        {
            // Set before InitializeComponent runs.
            ContentType = AtlasContentControlType.Label;

            InitializeComponent();
            this._host = host;
            this._controlHost = host as AtlasUserControlBaseControlProperties;

			// Bindings on the apply button resolve against this control, which lets them follow
			// IsEditingControl.
			cmdApply.DataContext = this;

            // Must come after _host is assigned, because BuildFavouritesList reads
            // _host.UserSettings.
            BuildFavouritesList();

            // The tree reads the same Items collection that BuildFavouritesList edits in place,
            // instead of receiving a copy.
            tviFavourites.ItemsSource = _favouriteList.Items;

        }

        ~AtlasUserContentControlControlProperties()
        {
            // Detaches the selection callback from the listener when the control is finalized.
            _controlHost.ControlListener.Unsubscribe(ControlSelectionChanged);
        }

        // Event Handlers

        void cmdApplyUpdate_Clicked(object sender, RoutedEventArgs e)
        {
            UpdateControlProperties();
        }

        private void UpdateControlProperties()
        {
            // The emptiness check runs on the raw text, so text made only of quotes and spaces is
            // still sent, as an empty name.
            string controlName = txtItemName.Text;

            if (!String.IsNullOrEmpty(controlName))
            {
                char[] charsToTrim = new char[] { '\'', ' ' };

                foreach (char c in charsToTrim)
                {
                    // Removes every apostrophe and space, not only those at the ends. For example
                    // "'My Field'" becomes "MyField".
                    controlName = controlName.Replace(c.ToString(), string.Empty);
                }

                _controlHost.ControlListener.NotifyControlPropertiesUpdated(new AIControlProperties { ControlName = controlName });
            }
        }
        /// <summary>
        /// call backs
        /// </summary>
        /// <param name="controlProperties"></param>
        /// <param name="dependencyList"></param>
        public void ControlSelectionChanged(AIControlProperties controlProperties, NameValueNodeClass dependencyList)
        {
            // A null selection clears the name box and leaves editing mode. In both cases the
            // dependency tree is rebuilt from dependencyList.
            if (controlProperties != null)
            {
                txtItemName.Text = controlProperties.ControlName;
                IsEditingControl = true;
            }
            else 
            {
                txtItemName.Text = string.Empty;
                IsEditingControl = false;
            }
            AtlasUserContentControlControlProperties.DependencyGraphHelper.PopulateTreeView(dependencyList, tviExisting);
        }

        private void txtControlName_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the name box does the same as the apply button.
            if (e.Key == Key.Return)
            {
                UpdateControlProperties();
            }
        }

        #region Property Change notification for IsEditingControl
        public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));

			}
		}
		#endregion

		private void cmdAddToFavourites_Click(object sender, RoutedEventArgs e)
		{
			string fieldName = txtItemName.Text;

			// Empty text is ignored. The name is written to the persisted settings first, and the
			// rebuild then adds it to the visible list.
			if (!String.IsNullOrEmpty(fieldName) )
			{
				_host.UserSettings.Favourites.AddFieldName(fieldName);
                BuildFavouritesList();
			}
		}

        /// <summary>
        /// Rebuild the Fields list from the persisted list.
        /// </summary>
        private void BuildFavouritesList()
        {
			// This persisted list is the source of truth; the visible list is made to match it.
			List<string> fieldNames = _host.UserSettings.Favourites.FieldNames;

            // Add the current items if they are not already in list.
            foreach (string entryName in fieldNames)
            {
                if (!IsListContainsFieldName(entryName, _favouriteList.Items))
                {
                    SelectableFieldNameEntry entry = new SelectableFieldNameEntry(entryName);
                    _favouriteList.AddEntry(entry);
                }
            }

            // remove entries in the list which are no longer persisted
            for (int iList = 0; iList < _favouriteList.Items.Count; )
            {
                SelectableFieldNameEntry entry = (SelectableFieldNameEntry)_favouriteList.Items[iList];
                if (!fieldNames.Contains(entry.FieldName))
                    _favouriteList.Items.Remove(entry);
                else
                    iList++;
            }
        }
        /// <summary>
        /// Check whether a list already contains a fieldname
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private static bool IsListContainsFieldName(string fieldName, IEnumerable<SelectableEntryBase> list)
        {
			// A linear scan in which every entry is cast to SelectableFieldNameEntry. Comparison
			// uses string.Equals, so it is case-sensitive.
			foreach (SelectableFieldNameEntry entry in list)
			{
				if (fieldName.Equals(entry.FieldName))
                    return true;
            }			
            return false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            List<SelectableEntryBase> entries = _favouriteList.GetSelectedEntries();

			// With one entry selected, the box shows its name. With none selected, the box is
			// cleared.
			if (entries.Count == 1)
			{
				SelectableFieldNameEntry entry = (SelectableFieldNameEntry)entries[0];

				txtItemName.Text = entry.FieldName;
			}
			else
			{
				txtItemName.Text = string.Empty;
			}

			// Selecting all the text and focusing the box lets the next keystrokes replace the
			// chosen name.
			txtItemName.SelectAll();
			txtItemName.Focus();
		}


        // Right Mouse Handler to popup menu for removing a favourite
        private void Field_RightMouseDown(object sender, MouseButtonEventArgs e)
        {
			// A new menu is built on every right-click, so its header always names the entry under
			// the pointer.
			ContextMenu cm = new ContextMenu();

			// Remove Favourite
			MenuItem mi = new MenuItem() { Header = string.Format("{0}:{1}", STR_REMOVE_FROM_FAVOURITES, ((SelectableFieldNameEntry)(((TreeViewItem)sender).DataContext)).FieldName), Icon = ClientUtility.IconGet("favorites_delete") };

            // RemoveFromFavourites reads the entry from the menu item's DataContext, which comes
            // from the tree item the menu is attached to.
            mi.Click += RemoveFromFavourites;
			cm.Items.Add(mi);

			((TreeViewItem)sender).IsSelected = true;
			((TreeViewItem)sender).ContextMenu = cm;
        }

		/// <summary>
		/// Remove the selected field name from the favourites.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void RemoveFromFavourites(object sender, RoutedEventArgs e)
        {
			// Followed down from the menu
			SelectableFieldNameEntry fieldNameEntry = (SelectableFieldNameEntry)((FrameworkElement)sender).DataContext;

            // Removes the name from the persisted settings. The rebuild's removal pass then drops
            // it from the visible list.
            _host.UserSettings.Favourites.RemoveFieldName(fieldNameEntry.FieldName);

            BuildFavouritesList();

        }
    }

	/// <summary>
	/// An entry for a field name that can be selected.
	/// </summary>
	public class SelectableFieldNameEntry : SelectableEntryBase
	{
		/// <summary>
		/// Creates a Selectable Field Name entry.
		/// </summary>
		/// <param name="fieldName"></param>
        public SelectableFieldNameEntry(string fieldName)
		{
			// FieldName is the text shown and matched in the favourites list, and the name written
			// to and removed from the settings.
			FieldName = fieldName;
		}


		/// <summary>
		/// The field name.
		/// </summary>
		public string FieldName {get;set;}

	};

	/// <summary>
	/// One-way converter from a flag to a button caption: false gives the insert label and true
	/// gives the update label. Converting back throws.
	/// </summary>
	public class InsertUpdateConverter : System.Windows.Data.IValueConverter
	{
		protected static readonly string UpdateLabel = AtlasLabelResource.GetLabel("@LBL243");
		protected static readonly string InsertLabel = AtlasLabelResource.GetLabel("@LBL163");

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool newControl = (bool)value;

			if (!newControl)
			{
				return InsertLabel;
			}

			return UpdateLabel;
		}

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
