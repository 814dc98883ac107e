/*
 * Base for query runners: Run calls the subclass's InternalRun and turns any exception into a
 * RunQueryResult instead of letting it escape. The static helpers refresh a query from metadata.
 * UpdateServerQuery copies entity field labels and types into data source output fields, and
 * UpdateColumnLabels then sets the label of each union column. ValidateQueryName chooses the
 * content name on a first run, either reusing the name of a query already at the active selection
 * or asking for a unique one, and it reads CheckNameUnique, which subclasses set beforehand.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.Extensions;

namespace CyriRen.Atlas6.Controls.MVM
{
    public abstract class RunQueryBase
    {
        #region Public Methods
        protected abstract void InternalRun(IAtlasController atlas, RunQueryParameter parameter);

        /// <summary>
        /// A blank title gets a base name chosen by presentation type, with "AtlasContent" for
        /// types not listed, while a non-blank title is used as the base itself. Either way the
        /// controller returns the unique name derived from it.
        /// </summary>
        protected static string ValidateUniqueName(IAtlasController atlas, ClientQuery query)
        {
            string contentName = query.ContentControlTitle;
            if (string.IsNullOrWhiteSpace(contentName))
            {
                contentName = "AtlasContent";
                IPresentation presentation = query.Presentation;
                // ReportPresentationBase is tested before the other types, so any presentation
                // derived from it gets "AtlasReport".
                if (presentation is ReportPresentationBase)
                {
                    contentName = "AtlasReport";
                }
                else if (presentation is LookupPresentation)
                {
                    contentName = "AtlasLookup";
                }
                else if (presentation is FormulaPresentation)
                {
                    contentName = "AtlasFormula";
                }
                else if (presentation is ChartPresentation)
                {
                    contentName = "AtlasChart";
                }
                else if (presentation is CachePresentation)
                {
                    contentName = "AtlasCache";
                }
            }
            return atlas.GetUniqueContentName(contentName);
        }

        public static void UpdateColumnLabels(
            ClientQuery query,
            IAtlasController atlas)
        {
            // Server query output fields are refreshed from metadata before the column labels are
            // computed; a missing entity throws here and stops the whole update.
            foreach (IServerQuery sq in query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
            {
                UpdateServerQuery(atlas, sq);
            }

            foreach (var column in query.UnionQuery.Columns)
            {
                string newLabel;
                var customLabel = column.CustomLabel;
                // Without a custom label, a field column takes its field's label and any other
                // column keeps its own label.
                if (string.IsNullOrEmpty(customLabel))
                {
                    if (column is FieldColumn)
                        newLabel = ((FieldColumn)column).Field.Label;
                    else
                        newLabel = column.Label;
                }
                else
                {
                    // A custom label is resolved against the entity of the column's own server
                    // query, falling back to the first server query; First throws when the union
                    // has no server queries.
                    var serverQuery = query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries).First();
                    if (column is FieldColumn)
                        serverQuery = ((FieldColumn)column).ServerQuery ?? serverQuery;
                    var entityName = serverQuery.DataConnection.Name;
                    newLabel = atlas.GetColumnLabel(entityName, customLabel);
                }

                column.Label = newLabel;
            }
        }

        public static void UpdateServerQuery(IAtlasController atlas, IServerQuery serverQuery)
        {
            string connection = serverQuery.DataConnection.Name;
            foreach (DataSource ds in serverQuery.DataSourcesList)
            {
                var entity = atlas.EntityByName(connection, ds.Name);
                if (entity == null)
                {
                    // An entity missing from the connection aborts the update, with the data
                    // source and connection names in the message.
                    throw new NullReferenceException(string.Format("Failed to find '{0}' in connection '{1}'", ds.Name, connection));
                }
                foreach (var column in ds.OutputFields.Values)
                {
                    EntityField field;
                    // Output fields without a matching entity field keep their label and type.
                    entity.Fields.TryGetValue(column.Name, out field);
                    if (field != null)
                    {
                        column.Label = field.GetLabel();
                        column.Type = field.GetFieldType();
                    }

                    // For a matched field the label ends up as the field's label, or as the column
                    // name when that label is null or empty, and the type is taken from the field.
                    if (field != null)
                    {
                        string label = field.GetLabel();
                        column.Label = string.IsNullOrEmpty(label) ? column.Name : label;
                    }
                }
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// RunQuery passes this flag to the reference resolver.
        /// </summary>
        public bool IsContextualResolve { get; set; }

        protected void ValidateQueryName(IAtlasController atlas, ClientQuery query, bool isRefreshing)
        {
            // Refreshes keep their name, so nothing is renamed.
            if (!isRefreshing)
            {
                // Only the first query at the active selection is considered.
                ClientQuery sameQuery = atlas.AtlasAddIn.GetQueriesAtSelection(atlas.Core.GetActiveSelection()).FirstOrDefault();
                if (sameQuery == null)
                {
                    if (CheckNameUnique)
                    {
                        QueryHelper.RenameAndUpdateReference(query, ValidateUniqueName(atlas, query));
                    }
                }
                else
                {
                    // update the existing named range
                    string name = sameQuery.ContentControlTitle;
                    // A query already at the selection passes its title to the new query, so a
                    // rerun in place keeps the existing name and skips the uniqueness check; an
                    // untitled one falls back to a unique name.
                    if (!string.IsNullOrEmpty(name))
                    {
                        QueryHelper.RenameAndUpdateReference(query, name);
                        return;
                    }

                    if (CheckNameUnique)
                    {
                        QueryHelper.RenameAndUpdateReference(query, ValidateUniqueName(atlas, query));
                    }
                }
            }
        }

        /// <summary>
        /// Check if the content name is unique
        /// </summary>
        public bool CheckNameUnique { get; set; }

        #endregion

        #region IQueryRunner Members

        public RunQueryResult Run(IAtlasController atlas, RunQueryParameter parameter)
        {
            var result = new RunQueryResult();
            
            // Every exception from InternalRun, including NotSupportedException for unknown
            // formula types, is stored in the result; callers check HasErrors or call
            // RaiseException.
            try
            {
                InternalRun(atlas, parameter);
            }
            catch (Exception ex)
            {
                result.AddError(ex);
            }

            return result;
        }

        protected static void SetEmptyRecordResult(ClientQuery queryClone)
        {
            foreach (IServerQuery serverQuery in queryClone.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
            {
                // A limit of zero is applied when resolution reports no data.
                serverQuery.RecordLimit = 0;
            }
        }

        #endregion
    }
}
