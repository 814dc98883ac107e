/*
 * Prepares an upload query for inventory dimension handling. The extension method first resets
 * three query attributes to false, then scans the primary data source's child data sources for any
 * named InventDim, ignoring case. For each match it sets those attributes to true. It then finds
 * the column whose field key is "dataSourceKey.relatedFieldName", marks that field for a method
 * call and gives the column a fixed default value.
 */
using System;
using CyriRen.Atlas40.AtlasCommon.Type;


namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public static class UploadQueryHelper
    {
        private const string INVENT_DIM_TABLE_NAME = "InventDim";
        /// <summary>
        /// Yields keys such as "key.field", matched against each column's field key.
        /// </summary>
        private const string DATASOURCE_FIELD_KEY_FORMAT = "{0}.{1}";

        /// <summary>
        /// Mutable static value, so reassigning it changes the default for every later call.
        /// </summary>
        public static string INVENT_DIM_ID_DEFAULT_VALUE = "newDimId";

        public static void ValidateInventDim(this Query query)
        {
            // These resets leave all three flags false when no InventDim child exists.
            query.Attributes[AtlasQueryAttributeName.UploadHasInventDimTable] = bool.FalseString;
            query.Attributes[AtlasQueryAttributeName.InsertInventDimDuringUpload] = bool.FalseString;
            query.Attributes[AtlasQueryAttributeName.ValidateInventDimDuringUpload] = bool.FalseString;

            foreach(var ds in query.PrimaryDataSource.ChildDataSources.Values)
            {
                string fieldKey = string.Empty;

                if(ds.Name.Equals(INVENT_DIM_TABLE_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    string fieldName = ds.RelatedFieldName;
                    fieldKey = string.Format(DATASOURCE_FIELD_KEY_FORMAT, ds.Key, fieldName);

                    query.Attributes[AtlasQueryAttributeName.UploadHasInventDimTable] = bool.TrueString;
                    query.Attributes[AtlasQueryAttributeName.InsertInventDimDuringUpload] = bool.TrueString;
                    query.Attributes[AtlasQueryAttributeName.ValidateInventDimDuringUpload] = bool.TrueString;

                    Column invDimColumn = null;

                    foreach (var col in query.Columns)
                    {
                        var field = UploadDesignerUtility.GetFieldFromColumn(col);

                        // Columns without a field are skipped, and the loop stops at the first
                        // match.
                        if(field != null && ((Field)field).Key.Equals(fieldKey))
                        {
                            invDimColumn = col;
                            break;
                        }
                    }

                    // Without a matching column the flags stay true, but no default value is set.
                    if(invDimColumn != null)
                    {
                        ((Field)UploadDesignerUtility.GetFieldFromColumn(invDimColumn)).Attributes["MethodCall"] = bool.TrueString;
                        UploadDesignerUtility.SetDefaultValue(invDimColumn, UploadDesignerUtility.UploadDefaultValueSource.Normal, INVENT_DIM_ID_DEFAULT_VALUE);
                    }
                }
            }
        }
    }
}
