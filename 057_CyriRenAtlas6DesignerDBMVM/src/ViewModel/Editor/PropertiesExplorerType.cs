namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    /// <summary>
    /// What the properties explorer shows; None is the first member, so it is the default value.
    /// </summary>
    public enum PropertiesExplorerType { None, EntityDefinitionViewModel, FieldViewModel, EnumDefinitionViewModel, EnumValueViewModel, EntityRelationshipViewModel, InheritedTypeViewModel };
}
