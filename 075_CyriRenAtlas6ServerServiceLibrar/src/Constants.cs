/*
 * Defines the names used to match elements and attributes in an LLBLGen project XML, which FileIO
 * reads when parsing entity definitions. It also defines the tokens used to route messages through
 * the MvvmLight Messenger, and the text of the exception raised for an unrecognised project file.
 * FileIO sends on the AppendToLogs and Error tokens.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources
{
    public class Constants
    {
        #region LlblGen Project Constants

        /// <summary>
        /// Project is compared with the root element's local name. EntityDefinition, Fields and
        /// Field are looked up through Descendants by unqualified name, so they match only elements
        /// with no XML namespace. Attribute lookups are case-sensitive.
        /// </summary>
        internal class LlblGenConstants
        {
            internal const string Project = "Project";
            internal const string TargetFrameworkName = "TargetFrameworkName";
            internal const string EntityDefinition = "EntityDefinition";
            internal const string Fields = "Fields";
            internal const string Field = "Field";
            internal const string Name = "Name";
            internal const string Type = "Type";
            internal const string MaxLength = "MaxLength";
            internal const string IsPrimaryKey = "IsPrimaryKey";
        }

        #endregion

        #region MessageToken Constants
        /// <summary>
        /// The Messenger delivers a message only to recipients registered with the same token and
        /// message type, so these values act as routing keys.
        /// </summary>
        public enum MessageToken
        {
            AddNewEnum,
            AddNewInheritedType,
            AppendToLogs,
            AppendToOutput,
            ClearAllProperties,
            RemoveInheritedType,
            RemoveRelationship,
            GetEnumViewModelList,
            GetInheritedTypeViewModelList,
            LoadObjectProperties,
            RemoveEnum,
            Error,
            GetEntityDefinitionList,
            GetEntityDefinitonViewModelList,
            GetFieldViewModelList,
            GetEnumList,
            GetInheritedTypeList,
            GetLabelList,
            PublishServicesList,
            GetNextInheritedTypeNumSequence,
            GetNextEnumNumSequence,
            CloseModalWindow,
            ShowDbConfigEditorWindow,
            ShowLabelSelectorWindow,
            ShowEnumSelectorWindow,
            ShowAddEditEnumWindow,
            ShowAddEditInheritedTypeWindow,
            ShowInheritedTypeSelectorWindow,
            ShowNewLabelWindow,
            ShowTableSelectorWindow,
            ShowFieldSelectorWindow,
            ShowMultiFieldSelectorWindow,
            ShowAddEditRelationshipWindow,
            ShowNewAtlasProjectWindow,
            ShowOutputWindow,
            ShowFolderBrowserDialog,
            ShowOpenFileDialog,
            ShowDialogMessage,
            SetWaitCursor,
            RestoreCursor,
            LaunchLlblGenOrOpenDownloadPage,
            CloseWindow,
            Exception,
            Output,
            PublishProject,
            ServiceStateUpdate,
            UpdateServiceList,
            LoadEnumListForEnumViewModelRequested,
            LoadInheritedTypeListForInheritTypeViewModelRequested
        }
        #endregion

        #region Exception Messages

        public class ExceptionMessages
        {
            /// <summary>
            /// Thrown by GetEntityDefinitions when the root is not a Project element carrying a
            /// TargetFrameworkName attribute.
            /// </summary>
            public const string InvalidLlblGenFileMsg = "Invalid LlblGen file.";
        }

        #endregion
    }
}
