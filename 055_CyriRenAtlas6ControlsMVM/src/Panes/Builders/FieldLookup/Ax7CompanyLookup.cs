/*
 * Lookup rule that lists legal entities for the data area field on the Ax7 platform. IsApply
 * checks the platform and the field name, then checks that the LegalEntities entity exists and
 * exposes both LegalEntityId and Name. RunLookup repeats the entity check and builds a two-column
 * query through the view model's CreateQuery. It runs that query as a union query and hands the
 * rows to BuildResult, which removes duplicates.
 */
using System;
using System.Diagnostics;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    using System.Collections.Generic;
    using System.Data;
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL;

    public class Ax7CompanyLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            if (context.Platform.HasValue)
            {
                try
                {
                    if (context.Platform.HasValue && context.Platform.Value == DataPlatform.Ax7 &&
                        CompanyOperationsAx7.IsDataAreaId(context.FieldName))
                    {
                        // Metadata access can throw. The catch below logs the message at
                        // Information level and returns false, so the view model goes on to the
                        // next rule in its list.
                        var entity = context.Atlas.EntityByName(context.Connection, "LegalEntities");

                        if (entity != null
                            && entity.Fields.ContainsKey("LegalEntityId")
                            && entity.Fields.ContainsKey("Name"))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    AtlasEventLog.Write("Ax7CompanyLookup.IsApply() exception: " + e.Message, EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas);
                }
            }

            return false;
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var atlas = context.Atlas;

            List<LookupColumn> columns = new List<LookupColumn>();
            string schemaName = "LegalEntities";
            string fieldName = "LegalEntityId";
            string fieldName2 = "Name";

            // The entity and field checks are repeated here because RunLookup fetches the entity
            // again rather than reusing what IsApply found.
            var entity = atlas.EntityByName(context.Connection, schemaName);

            if (entity != null && entity.Fields.ContainsKey(fieldName) && entity.Fields.ContainsKey(fieldName2))
            {
                EntityField field = entity.Fields[fieldName];
                EntityField field2 = entity.Fields[fieldName2];

                columns.Add(new LookupColumn(fieldName, field.GetLabel()));
                columns.Add(new LookupColumn(fieldName2, field2.GetLabel()));

                // The Ax7 platform is not in SetCompanyFilter's platform list, so this query gets
                // no data area filter and lists entities across all companies.
                var query = context.CreateQuery(entity, columns);

                var result = atlas.RunUnionQuery(query);

                return context.BuildResult(result, columns);
            }

            // A null return reaches Initialize as the task result, and the Result setter then
            // leaves the row list empty.
            return null;
        }
    }
}
