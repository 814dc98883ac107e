/*
 * Holds string property names for project data tables, nested by the object they describe; only
 * the column-type name is defined.
 */
namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects

{
    public static class Constants

    {

        public static class DataTableProperties
        {
            /// <summary>

            /// Column type: Field, Calculation

            /// </summary>

            public const string COLUMN_TYPE = "ColumnType";
        }

    };
}
