/*
 * Holds designer-side constants: two data-type name strings and the enum of Messenger tokens that
 * designer messages are addressed with.
 */
namespace CyriRen.Atlas6.Designer.DB.MVM
{
    public class Constants
    {
        #region Data type

        /// <summary>
        /// Type names kept as strings so they can be compared with or written into text rather than
        /// used as CLR types.
        /// </summary>
        public class DataType
        {
            public const string Int = "int";
            public const string String = "string";
        }

        #endregion Data type

        #region Message token

        /// <summary>
        /// Messenger tokens of the designer's messages.
        /// </summary>
        public enum MessageToken
        {
            /// <summary>
            /// These members are a different enum type from the server library's MessageToken
            /// aliased as DbConstants elsewhere. A message sent with a member of one enum never
            /// reaches a registration made with the other, even when the member names match.
            /// </summary>
            AddEnumViewModel,
            AddRemoveDefaultReportFields,
            AddToTree,
            Alert,
            AtlasError,
            BuildEntityDefinitionList,
            BuildEnumDefinitionList,
            BuildInheritedTypeList,
            CMD_LAUNCH_LLBLGEN,
            COMMON_EXCEPTION_OCCURRED,
            CloseActiveDocument,
            CloseCreateNewLabeldWindow,
            CloseDisplayedPropertyTab,
            CloseEditRelationshipWindow,
            CloseSelectFieldWindow,
            CloseTableSelector,
            Close_Window_Requested,
            ConsoleOutput,
            DBCONFIG_REQ_NEW_LABEL,
            DIALOG_CLOSE,
            DesignerWriteError,
            EditEntityRelationship,
            EntityDef_Add_Relationship_Requested,
            EntityDef_Delete_Relationship_Requested,
            EntityDefinitionViewModelList,
            EnumViewModelList,
            ErrorMessage,
            FieldViewModelList,
            GenerateEnumIdentityRequested,
            GenerateInheritedTypeIdentityRequested,
            InheritedTypeViewModelList,
            ModelUpdated,
            NewEnum,
            OpenInheritedTypeEditor,
            PropertiesExplorerOpen,
            QueryLabelsList,
            RemoveEnumViewModel,
            RemoveFromTree,
            ResetOverRideWaitCursor,
            SHOW_DATAADAPTER_DESIGNER,
            SHOW_NEW_PROJECT_WIZARD,
            SHOW_SAVE_FILE_DIALOG,
            SelectEnumType,
            SelectFolder,
            SelectInheritedType,
            SelectLabel,
            SetOverRideWaitCursor,
            ShowFieldSelector,
            ShowTableSelector,
            ShowWarning,
            UpdateDesignerOutput
        }

        #endregion Message token
    }
}
