/*
 * Holds the shared constants of the designer: the names of the two generated project files, the
 * XML element and attribute names used to read the entity project file, an exception message,
 * plain type names, and the MessageToken values that tag messages sent through the default
 * messenger. DataAccess uses most of these. It checks and builds each generated project, matches
 * the XML by these names, and sends exceptions, log lists and build output under the Exception,
 * AppendToLogs and AppendToOutput tokens.
 */
using System;

namespace CyriRen.Atlas.DBDesigner.MVM
{
    public class Constants
    {
        /// <summary>
        /// LLBL Gen project filenames
        /// </summary>
        public static readonly string[] GeneratedProjectNames = new[] { "CyriRen.Atlas.DBGeneratedCode.csproj", "CyriRen.Atlas.DBGeneratedCodeDBSpecific.csproj" };

        /// <summary>
        /// GetEntityDefinitions matches these names exactly. The root must be Project and must
        /// carry a TargetFrameworkName attribute. Each EntityDefinition holds a Fields element with
        /// Field children, whose Name, Type, MaxLength and IsPrimaryKey attributes are read when
        /// present.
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

        public class ExceptionMessages
        {
            /// <summary>
            /// GetEntityDefinitions throws this message when the root check fails, then catches it
            /// and forwards it on the Exception token.
            /// </summary>
            public const string InvalidLlblGenFileMsg = "Invalid LlblGen file.";
        }

        public class DataType
        {
            public const string Int = "int";
            public const string String = "string";
        }

        /// <summary>
        /// MvvmLight delivers a message sent with a token only to recipients registered with that
        /// same token. An exception sent under Exception never reaches an AppendToLogs listener,
        /// for example.
        /// </summary>
        public enum MessageToken
        {
            LoadEntityList,
            GetEntityDefinitionList,
            GetEntityDefinitonViewModelList,
            GetFieldViewModelList,
            SaveEntityList,
            ExitApplicationCommand,
            LoadEntityDefinitionProperties,
            LoadFieldProperties,
            BroadcastProjectProperties,
            PropertiesExplorerDisplayTypeChanged,
            GetLabelList,
            SendSelectedLabelItem,
            ClearPropertiesPane,
            AddNewEnum,
            CreateAddEditEnumView,
            CreateNewProjectView,
            CreatePreferencesView,
            GetEnumList,
            CreateLabelSelectorView,
            LoadEnumList,
            LoadEnumDefinitionProperties,
            LoadEnumValueProperties,
            RemoveEnum,
            CreateAddEditRelationshipView,
            CreateTableSelectorView,
            SendActiveEntity,
            CreateFieldSelectorView,
            SendActiveField,
            LoadEntityRelationshipProperties,
            CreateEnumSelectorView,
            SendActiveEnum,
            GetEnumViewModelList,
            RemoveRelationship,
            CreateOpenFileDialog,
            CreateSaveFileDialog,
            Exception,
            CreateOpenLlblGenProjectFileDialog,
            AppendToLogs,
            CreateOpenFolderDialog,
            CreateOpenAtlasProjectFileDialog,
            CreatePublishView,
            AppendToOutput,
            ClosePublishView,
            GetSelectedDBServices,
            CreateAddEditInheritedTypeView,
            AddNewInheritedType,
            SendSelectedLabelItemToPropertiesExplorer,
            SendActiveEnumToPropertiesViewModel,
            LoadInheritedTypeProperties,
            RemoveInheritedType,
            GetInheritedTypeList,
            LoadInheritedTypeList,
            GetInheritedTypeViewModelList,
            SendActiveInheritedType,
            CreateInheritedTypeSelectorView,
            CloseModalWindow,
            CloseNewProjectView,
            ClosePreferencesView,
            NextEnumNumSequence,
            NextInheritedTypeNumSequence,
            CreateMultiFieldSelectorView,

        }

    }
}
