/*
 * Declares names for kinds of view model, listing None first so an unset value defaults to it.
 */
using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public enum PropertiesExplorerType { None, EntityDefinitionViewModel, FieldViewModel, EnumDefinitionViewModel, EnumValueViewModel, EntityRelationshipViewModel, InheritedTypeViewModel };
}
