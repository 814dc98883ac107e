/*
 * Fluent helpers that read and write named entries in the Attributes dictionaries of metadata
 * objects; each setter returns the same object so calls can be chained. It also holds factory and
 * test helpers for the DataAreaId field, which the cache manager adds to caches whose data lacks
 * it.
 */
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    public static class AtlasExtensions
    {
        /// <summary>
        /// Name and key of the group the cache manager generates to list every cache field.
        /// </summary>
        public static readonly string AUTO_REPORT = "AutoReport";

        public static Aot SetName(this Aot aot, string name)
        {
            aot.Attributes["Name"] = name;
            return aot;
        }

        public static Aot SetLabel(this Aot aot, string name)
        {
            aot.Attributes["Label"] = name;
            return aot;
        }
        public static string GetLabel(this Aot aot)
        {
            return aot.Attributes["Label"];
        }

        public static string GetName(this Aot aot)
        {
            return aot.Attributes["Name"];
        }

        /// <summary>
        /// Keyed by the field's Name attribute, so the name must be set before the field is added.
        /// </summary>
        public static Aot AddField(this Aot aot, AxField f)
        {
            aot.Fields.Add(f.GetName(), f);
            return aot;
        }
        
        public static string GetName(this AxField field)
        {
            return field.Attributes["Name"];
        }

        public static string GetFieldType(this AxField field)
        {
            return field.Attributes["Type"];
        }

        public static AxField SetFieldType(this AxField field, string type)
        {
            field.Attributes["Type"] = type;
            return field;
        }

        public static AxField SetName(this AxField field, string name)
        {
            field.Attributes["Name"] = name;
            return field;
        }

        public static AxField SetLabel(this AxField field, string name)
        {
            field.Attributes["Label"] = name;
            return field;
        }

        public static AxField SetHelpText(this AxField field, string helpText)
        {
            field.Attributes["HelpText"] = helpText;
            return field;
        }

        public static AxField SetVisible(this AxField axField)
        {
            axField.Attributes["Visible"] = "Yes";
            return axField;
        }

        public static AxField SetDataSourceId(this AxField axField, string dsId)
        {
            axField.Attributes["DataSourceId"] = dsId;
            return axField;
        }

        /// <summary>
        /// Uses TryGetValue, so a field without help text yields null instead of throwing.
        /// </summary>
        public static string GetHelpText(this Field outputField)
        {
            outputField.Attributes.TryGetValue("HelpText", out string helpText);
            return helpText;
        }

        public static Field SetFieldType(this Field field, string type)
        {
            field.Attributes["Type"] = type;
            return field;
        }

        public static AxGroup SetName(this AxGroup group, string name)
        {
            group.Attributes["Name"] = name;
            return group;
        }

        /// <summary>
        /// The field is labelled "Company" and typed "String", and is passed null as its first
        /// constructor argument.
        /// </summary>
        public static FieldOutputField CreateDataAreaIdField(DataSource ds)
        {
            return new FieldOutputField(null, "DataAreaId", "Company", ds, "String");
        }

        public static FieldString CreateDataAreaIdFilter(DataSource ds, string criteria)
        {
            return new FieldString(criteria, ds,"DataAreaId");
        }

        /// <summary>
        /// Case-sensitive, so only the exact name "DataAreaId" matches.
        /// </summary>
        public static bool IsDataAreaIdField(Field field)
        {
            return field.Name.Equals("DataAreaId");
        }
    }
}
