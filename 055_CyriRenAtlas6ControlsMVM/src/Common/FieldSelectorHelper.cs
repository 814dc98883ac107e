/*
 * Looks up the main table the controller reports for a field of a data source, and returns null
 * when that main table is the data source itself, so a non-null result always names a different
 * entity.
 */
using System;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public static class FieldSelectorHelper
    {
        public static Entity GetFieldMainTable(IAtlasController atlas, string connection, string dataSourceName, string fieldName)
        {
            Entity entity = atlas.MainTable(connection, dataSourceName, fieldName);
            if (entity != null && entity.GetName().Equals(dataSourceName))
                entity = null;

            return entity;
        }
    }
}
