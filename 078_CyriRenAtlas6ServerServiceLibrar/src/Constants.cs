/*
 * Shared string constants for OData work: filter operator keywords, fully qualified metadata
 * annotation term names, the names of a label entity set and its properties, and a warning format
 * string. Only SINGULAR_ENTITY_NAME and AX_DATA_AREA_ID_FIELD_NAME are public; the rest are
 * visible only inside this assembly.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.OData
{
    public static class Constants
    {
        public const string AX_DATA_AREA_ID_FIELD_NAME = "dataAreaId";

        /// <summary>
        /// These are lowercase OData URL keywords; contains, startswith and endswith are functions
        /// written as name(field, value), while the rest sit between two operands.
        /// </summary>
        internal const string ODATA_EQ_OPERATOR = "eq";
        internal const string ODATA_OR_OPERATOR = "or";
        internal const string ODATA_AND_OPERATOR = "and";
        internal const string ODATA_NOT_OPERATOR = "not";
        internal const string ODATA_GT_OPERATOR = "gt";
        internal const string ODATA_GE_OPERATOR = "ge";
        internal const string ODATA_LT_OPERATOR = "lt";
        internal const string ODATA_LE_OPERATOR = "le";
        internal const string ODATA_CONTAINS_OPERATOR = "contains";
        internal const string ODATA_STARTS_WITH_OPERATOR = "startswith";
        internal const string ODATA_ENDS_WITH_OPERATOR = "endswith";

        /// <summary>
        /// All nine terms share one namespace-qualified prefix ending in V1, so each must be
        /// matched as the full string.
        /// </summary>
        internal const string LABELID_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.LabelId";
        internal const string AX_TYPE_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.AXType";
        internal const string AX_ALLOW_EDIT_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.AllowEdit";
        internal const string AX_ALLOW_EDIT_ON_CREATE_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.AllowEditOnCreate";
        internal const string AX_IS_DIMENSION_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.IsDimension";
        internal const string AX_DIMENSION_RELATION_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.DimensionRelation";
        internal const string AX_IS_DYNAMIC_DIMENSION_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.IsDynamicDimension";
        internal const string AX_DIMENSION_LEGAL_ENTITY_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.DimensionLegalEntityProperty";
        internal const string AX_DIMENSION_TYPE_ANNOTATION_TERM = "Microsoft.Dynamics.OData.Core.V1.DimensionTypeProperty";

        /// <summary>
        /// A label row is found by its Id and Language properties, and its text is carried in
        /// Value.
        /// </summary>
        internal const string LABEL_ENTITY_SET = "Labels";
        internal const string LABEL_ENTITY_VALUE_PROPERTY_NAME = "Value";
        internal const string LABEL_ENTITY_ID_PROPERTY_NAME = "Id";
        internal const string LABEL_ENTITY_LANGUAGE_PROPERTY_NAME = "Language";

        public const string SINGULAR_ENTITY_NAME = "SingularEntityName";
        internal const string RELATION_IS_COLLECTION_PROPERTY_NAME = "IsCollection";

        /// <summary>
        /// The format has a single placeholder, so string.Format needs one argument: "Name" gives
        /// "Attempting to write to a readonly field (Name).".
        /// </summary>
        internal const string WRITING_TO_READONLY_FIELD_WARNING = "Attempting to write to a readonly field ({0}).";
    }
}
