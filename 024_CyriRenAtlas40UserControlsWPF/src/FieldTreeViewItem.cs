/*
 * Tree view node that carries an output field object alongside its header, and lets the header's
 * text be replaced after construction.
 */
using System.Windows.Controls;

using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class FieldTreeViewItem : TreeViewItem
    {
        private FieldOutputField _field = null;

        public FieldOutputField Field
        {
            get { return _field; }
            set { _field = value; }
        }

        public FieldTreeViewItem(FieldOutputField field)
        {
            this.Field = field;
        }

        public void SetHeader(string label)
        {
            // Changes only the text block found in the header. Header itself is not reassigned.
            var txtBlock = AtlasUserControlHelper.ExtractHeaderTextBlock(this);
            txtBlock.Text = label;
        }
    }
}
