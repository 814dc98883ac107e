/*
 * Lookup rule for the data area field on the older Ax platforms, Ax4 through Ax6CU4. RunLookup
 * reads the two column captions as labels and builds an ad hoc table entity named dataArea without
 * loading its metadata. It creates the query through the view model and adds a range so that only
 * rows whose isVirtual field equals False come back. The de-duplicated rows are then returned.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.PCL.Query;

    public class AxCompanyLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            if (context.Platform.HasValue)
            {
                switch (context.Platform.Value)
                {
                    case DataPlatform.Ax4:
                    case DataPlatform.Ax2009:
                    case DataPlatform.Ax2012:
                    case DataPlatform.Ax2012Memory:
                    case DataPlatform.Ax6CU4:
                        // Any other platform value falls out of the switch and returns false.
                        return CompanyOperations.IsDataAreaId(context.FieldName);
				}
            }

            return false;
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var atlas = context.Atlas;

            List<LookupColumn> columns = new List<LookupColumn>();
            const string companyLbl = "@LBL77";
            const string nameLbl = "@LBL85";

            // An empty language string is passed, and each label is read back by its key to
            // caption the id and name columns.
            var labels = atlas.GetLabelsByLanguage(context.Connection, new[] { companyLbl, nameLbl }, string.Empty);
            columns.Add(new LookupColumn("id", labels[companyLbl]));
            columns.Add(new LookupColumn("name", labels[nameLbl]));

            var entity = new Entity
            {
                DsType = DataSourceType.Table,
                Attributes =
                    {
                        {"Name", "dataArea"}
                    }
            };

            var query = context.CreateQuery(entity, columns);
            // The range is added after CreateQuery has resolved the server query. It goes on the
            // primary data source of the first server query, the one query CreateQuery builds.
            var dataSource = query.PrimaryMasterQuery.ServerQueries.First().PrimaryDataSource;

            FieldString f = new FieldString("False", dataSource, "isVirtual");
            dataSource.RangeFields.Add(f.Key, f);

            var result = atlas.RunUnionQuery(query);

            return context.BuildResult(result, columns);
        }
    }
}
