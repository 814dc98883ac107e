/*
 * Declares four callback contracts for the add-more-fields wizard. Each exposes the
 * IAtlasController through Atlas and declares what its implementer is told about field, join and
 * table changes. The selector contract passes the DataSourceFieldSelectorViewModel into its join
 * and delete methods, so one implementer can tell which selector made the call.
 */
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields
{
    /// <summary>
    /// The join notifications here take only tables, while the join methods of
    /// IDataSourceFieldSelectorCallback also receive the selector, the fields and the join modes.
    /// </summary>
    public interface IAddMoreFieldsCallback
    {
        IAtlasController Atlas { get; }
        CyriRen.Atlas6.Controls.MVM.Common.Navigation RootNavigation { get; }
        void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table);
        void OnFieldAdded(FieldInfo fieldInfo, TableInfo table);
        void OnJoinMainTable(TableInfo mainTable);
        void OnJoinRelation(TableInfo table);

        bool IsNumericOnly { get; }
        bool IsManualJoinEnabled { get; }

        void OnDeleteTable(TableInfo table);
    }

    public interface IDataSourceFieldSelectorCallback
    {
        IAtlasController Atlas { get; }
        string Connection { get; }
        CyriRen.Atlas6.Controls.MVM.Common.Navigation RootNavigation { get; }
        bool IsNumericOnly { get; }

        bool IsManualJoinEnabled { get; }
        void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table);
        void OnFieldAdded(FieldInfo fieldInfo, TableInfo table);
        /// <summary>
        /// Unlike JoinTable, this method takes no target field and no join or fetch mode.
        /// </summary>
        void JoinMainTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, FieldInfo fieldInfo, Entity mainEntity);
        void JoinRelation(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, string relationName, string targetTable);
        /// <summary>
        /// This takes a join mode and a fetch mode from CyriRen.Atlas6.Common.PCL. Apart from the
        /// extra selector argument, it matches IManualJoinCallback.JoinTable.
        /// </summary>
        void JoinTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, string sourceField, Entity targetTable, string targetField, CyriRen.Atlas6.Common.PCL.DataSourceJoinMode joinMode, CyriRen.Atlas6.Common.PCL.DataSourceFetchMode fetch);
        void NavigateTable(TableInfo table);

        void DeleteTable(DataSourceFieldSelectorViewModel selector);
    }

    public interface IFieldNodeCallback
    {
        IAtlasController Atlas { get; }
        void OnSelectField(FieldNode fieldNode);
        void OnJoinMainTable(FieldNode fieldNode);
    }

    public interface IRelationNodeCallback
    {
        IAtlasController Atlas { get; }
        void OnJoinRelation(RelationNode relation);
    }
}
