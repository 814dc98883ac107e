// Stand-in for Telerik UI for WPF data (Telerik.Windows.Data): a group of a grid's items, nested
// under its parent group.
using System.Windows.Data;

namespace Telerik.Windows.Data
{
    public class QueryableCollectionViewGroup : CollectionViewGroup
    {
        public QueryableCollectionViewGroup(object name, QueryableCollectionViewGroup parentGroup)
            : base(name)
        {
            ParentGroup = parentGroup;
        }

        public QueryableCollectionViewGroup ParentGroup { get; private set; }

        public override bool IsBottomLevel
        {
            get { return true; }
        }
    }
}
