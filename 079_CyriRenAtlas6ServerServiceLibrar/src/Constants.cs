/*
 * Holds string keys for the OLAP service layer, grouped by nested static class: metadata group
 * names, measure property names, entity names and field attribute names.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.OLAP
{
    public static class Constants
    {
        public static class GroupName
        {
            public const string MEASURES = "Measures";
        }

        public static class MeasurePropertyName
        {
            public const string MEASUREGROUP_NAME = "MEASUREGROUP_NAME";

            public const string DATA_TYPE = "DATA_TYPE";
        }

        public static class EntityName
        {
            public const string OTHER_MEASURES = "Other measures";
        }

        public static class FieldAttributeName
        {
            /// <summary>
            /// Its value is read with bool.Parse, so only true or false text is accepted.
            /// </summary>
            public const string IS_MEASURE_FIELD = "IsMeasureField";
            public const string HIERARCHY_UNIQUE_NAME = "HierarchyUniqueName";
        }
    }
}
