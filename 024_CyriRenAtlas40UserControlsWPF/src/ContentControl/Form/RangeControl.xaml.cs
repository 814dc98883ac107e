/*
 * Item types for the range form: a combo box item that holds a snapshot and shows a number and its
 * title, and a tree view item that carries a name-value node.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class SnapShotComboItem : ComboBoxItem
    {
        private SnapShotItem _snapshot;

        public SnapShotComboItem(SnapShotItem snap, int Id)
        {
            _snapshot = snap;
            // The Id comes from the caller and only appears in the text; for example, Id 2 and
            // title "Q1" display as "SnapShot 2 - Q1".
            Content = string.Format("SnapShot {0} - {1}", Id, _snapshot.SnapShotTitle);
        }

        public SnapShotItem SnapShot { get { return _snapshot; } }

    }

    public class RangeTreeViewItem : TreeViewItem
    {
        private NameValueNodeClass _data;

        public NameValueNodeClass Data
        {
            get { return _data; }
            // Data is only stored; it does not set the item's header.
            set { _data = value; }
        }
    }
}
