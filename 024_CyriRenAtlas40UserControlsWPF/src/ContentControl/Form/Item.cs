/*
 * Read-only tree node holding a string value and a list of child nodes of the same type, both set
 * once by the constructor.
 */
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    internal class Item
    {
        private readonly string _value;
        private readonly AtlasBindingList<Item> _children;
        public Item(string value, AtlasBindingList<Item> children)
        {
            _value = value;
            _children = children;
        }
        public string Value { get { return _value; } }
        public AtlasBindingList<Item> Children { get { return _children; } }
    }
}
