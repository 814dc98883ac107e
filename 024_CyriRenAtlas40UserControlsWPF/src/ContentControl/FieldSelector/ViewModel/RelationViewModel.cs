/*
 * Tree-node view model for one relation of a data source, exposing the related table name and
 * relation name read from the relation and the relation's own AOT object, plus a link back to its
 * parent data source node for filtering.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel
{
    public class RelationViewModel : NodeViewModel
    {
        private readonly AxRelation _relation;

        private readonly Aot _relationAot;
        public Aot RelationAot
        {
            get
            {
                return _relationAot;
            }
        }

        private readonly DataSourceViewModel _dataSource;
        public DataSourceViewModel DataSource
        {
            get
            {
                return _dataSource;
            }
        }

        public string RelationDataSourceName
        {
            get
            {                
                // Computed on each read from the stored relation; nothing is cached.
                return CommonHelper.GetRelationTableName(_relation);
            }
        }

        public string RelationName
        {
            get
            {
                return CommonHelper.GetRelationName(_relation);
            }
        }

        public RelationViewModel(DataSourceViewModel dataSource, AxRelation relation, Aot relationAot)
        {
            _dataSource = dataSource;
            _relation = relation;
            _relationAot = relationAot;
        }

        public override bool IsMatch(string filter)
        {
            // Only the name is lowercased, not the filter, so the caller must pass a lower-case
            // filter for a case-insensitive match.
            return RelationName.ToLower().Contains(filter);
        }
    }
}
