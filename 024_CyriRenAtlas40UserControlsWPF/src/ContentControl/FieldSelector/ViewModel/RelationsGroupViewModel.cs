/*
 * Tree node that groups a data source's relations. It copies the given relations into its own list
 * at construction and keeps the owning data source for reference. Each time the base asks for
 * children, it clears them and adds that same list back, so later changes to the source sequence
 * are not seen.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel
{
    /// <summary>
    /// Groups the relations of a data source
    /// </summary>
    public class RelationsGroupViewModel : NodeViewModel
    {
        private readonly DataSourceViewModel _dataSource;

        public DataSourceViewModel DataSource
        {
            get { return _dataSource; }
        }

        private readonly List<RelationViewModel> _relations = new List<RelationViewModel>();
        
        public RelationsGroupViewModel(DataSourceViewModel dataSource, IEnumerable<RelationViewModel> relations)
        {
            _dataSource = dataSource;
            _relations.AddRange(relations);
        }

        protected override void BuildNodeChildren()
        {
            ClearChildren();
            AddChildrenRange(_relations);
        }
    }
}
