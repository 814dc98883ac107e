/*
 * A tree node that holds a name, a value, a type string and a selectable flag, with child nodes
 * that build the tree. The constructor sets all four values. AddChild grows the child list one
 * node at a time, and the Children setter can replace the whole list.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common
{
    public class NameValueNodeClass
    {
        private string _name = String.Empty;
        private string _value = String.Empty;
        private bool _selectable = false;
        private string _nodeType = null;
        /// <summary>
        /// The list starts empty, so a new node has an empty child list rather than null.
        /// </summary>
        private List<NameValueNodeClass> _children = new List<NameValueNodeClass>();

        public NameValueNodeClass(string name, string value, string type, bool selectable)
        {
            Name = name;
            Value = value;
            IsSelectable = selectable;
            // Setting the field directly has the same effect as the Type setter, which has no
            // other logic.
            _nodeType = type;
        }

        public void AddChild(NameValueNodeClass child)
        {
            // A null child is ignored and adding does nothing. The same node can be added more
            // than once.
            if (child != null) _children.Add(child);
        }

        public string Type
        {
            get { return _nodeType; }
            set { _nodeType = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsSelectable
        {
            get { return _selectable; }
            set { _selectable = value; }
        }

        public List<NameValueNodeClass> Children
        {
            get { return _children; }
            set { _children = value; }
        }
        
    }
}
