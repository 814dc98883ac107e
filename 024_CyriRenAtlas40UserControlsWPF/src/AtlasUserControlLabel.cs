/*
 * Drives the label designer and can bring a given label or property into view. The constructor
 * loads the XAML, shows MainGrid as the control's content and sets the query type to Label.
 * ShowPropertyPath reads the query's attributes and picks the source in the Properties content
 * control. Depending on the source type, it then selects a tree item or a grid record, optionally
 * picks the property and fills the language box, and finally shows pane 1. ShowLabelPath passes
 * the query to the Label content control and shows pane 0.
 */
using System;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUserControlLabel : AtlasUserControlBaseDesignLabel
    {
        public AtlasUserControlLabel(AIState aiState): 
            base(aiState)
        {
            InitializeComponent();
            // MainGrid is created by InitializeComponent, so this assignment must follow that
            // call.
            Content = MainGrid;
            QueryType = QueryType.Label;
        }

        /// <summary>
        /// Selects the item named by the query's PropertyNameOfTheSource, PropertyParentTable, PropertySource,
        /// PropertyNameToReturn and Language attributes in the property control, then switches to the property pane.
        /// </summary>
        public void ShowPropertyPath(Query query)
        {
            string id = query.Attributes[AtlasQueryAttributeName.PropertyNameOfTheSource];
            string parentId = query.Attributes[AtlasQueryAttributeName.PropertyParentTable];
            string typeName = query.Attributes[AtlasQueryAttributeName.PropertySource];
            string propertyCode = query.Attributes[AtlasQueryAttributeName.PropertyNameToReturn];
            string languageCode = query.Attributes[AtlasQueryAttributeName.Language];

            // The indexer throws if no Properties entry exists, while `as` gives null when the
            // entry has another type. In that case only the pane switch below runs.
            var control = DesignControl[AtlasContentControlType.Properties] as AtlasUserContentControlProperty;
            if (control != null)
            {
                // Enum.Parse throws if the PropertySource attribute is missing or names no AotType member,
                // so the query must always carry a valid type.
                AotType aotType = (AotType)Enum.Parse(typeof(AotType), typeName);
                
                // The enum's numeric value is used as the combo index, so the combo items must be
                // in the same order as the AotType values. For example, a member with value 2
                // selects the third item.
                control.comboBoxSource.SelectedItem = control.comboBoxSource.Items[(int)aotType];

                // For any AotType not listed here, only the source combo, the property and the
                // language are set.
                switch (aotType)
                {
                    case AotType.Enum:
                    case AotType.Table:
                        {
                            TreeView treeView = control.treeView;

                            int itemIndex;
                            TreeViewItem item;
                            // A null PropertyParentTable means a top-level tree item; otherwise the parent is
                            // expanded first and the item is looked up by index among that
                            // parent's children.
                            if (parentId == null)
                            {
                                // GridValuesList maps an item id to its position in the top-level
                                // tree items.
                                itemIndex = control.GridValuesList[id];
                                item = (TreeViewItem)treeView.Items[itemIndex];
                            }
                            else
                            {
                                int parentIndex = control.GridValuesList[parentId];
                                TreeViewItem parentItem = (TreeViewItem)treeView.Items[parentIndex];
                                // The parent is expanded before its children are indexed and
                                // selected.
                                parentItem.IsExpanded = true;
                                
                                // ChildrenValuesList is indexed by the parent's position and maps
                                // a child id to its index within parentItem.Items.
                                var d = control.ChildrenValuesList[parentIndex];
                                itemIndex = d[id];
                                item = (TreeViewItem)parentItem.Items[itemIndex];
                            }
                            item.IsSelected = true;
                            item.Focus();
                            break;
                        }
                    case AotType.MenuItemDisplay:
                    case AotType.MenuItemOutput:
                    case AotType.ExtendedDataType:
                    case AotType.MenuItemAction:
                        {
                            int itemIndex = control.GridValuesList[id];
                            var xdg = control.xdgField;
                            // SkipEvent is true only while the old selection is cleared. It is
                            // reset before the new record is added, so only the new selection is
                            // seen with the flag off.
                            control.SkipEvent = true;
                            xdg.SelectedItems.Records.Clear();
                            xdg.SelectedItems.Cells.Clear();
                            control.SkipEvent = false;
                            xdg.SelectedItems.Records.Add(xdg.Records[itemIndex]);
                            // The selection was just cleared, so the record added above sits at
                            // index 0.
                            Infragistics.Windows.DataPresenter.Record r = xdg.SelectedItems.Records[0];
                            r.IsActive = true;
                            r.IsSelected = true;
                            xdg.BringRecordIntoView(r);
                            break;
                        }
                }
                // The property and language attributes are optional; a null value leaves the
                // corresponding control as it is.
                if (propertyCode != null)
                {
                    ComboBox cb = control.comboBoxProperty;
                    // PropertyList maps a property code to its index in the property combo.
                    cb.SelectedItem = cb.Items[control.PropertyList[propertyCode]];
                }
                if (languageCode != null)
                {
                    control.txtBoxBoxLanguage.Text = languageCode;
                }
            }
            // This runs even when no Properties control was found.
            ShowPropertyPane();
        }

        public void ShowLabelPath(Query query)
        {
            var control = DesignControl[AtlasContentControlType.Label] as AtlasUserContentControlLabel;
            // If no Label control of that type is registered, the query is dropped, but the label
            // pane is still shown.
            if (control != null)
                control.LabelQueryUpdated(query);

            ShowLabelPane();
        }

        public void ShowLabelPane()
        {
            // Pane 0 is the label pane and pane 1 the property pane. SelectedIndex is written only
            // when it differs from the target.
            if (NavigationPane.SelectedIndex != 0)
                NavigationPane.SelectedIndex = 0;
        }

        public void ShowPropertyPane()
        {
            if (NavigationPane.SelectedIndex != 1)
                NavigationPane.SelectedIndex = 1;
        }
    }
}
