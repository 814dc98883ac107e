/*
 * Simple holder pairing a field key with a sort-order string; neither value is validated or
 * constrained here.
 */
using System;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    internal class SortProperty
    {
        private String _sortOrder;
        private String _key;

        public String SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value ; }
        }

        public String Key 
        { 
            get { return _key; } 
            set { _key = value; } 
        }
    }
}
