/*
 * Bundles the field to edit, the navigation that produced it and the inspector tab into one
 * immutable argument for IInspectorEditField.EditField.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public sealed class InspectorEditFieldParameter
    {
        /// <summary>
        /// All three values are stored as given, with no null checks.
        /// </summary>
        public InspectorEditFieldParameter(IEditField editField, InspectorEditFieldsNavigation navigation, InspectorTab inspectorTab)
        {
            InspectorTab = inspectorTab;
            Field = editField;
            Navigation = navigation;
        }

        public InspectorTab InspectorTab { get; }
        public IEditField Field { get; }
        public InspectorEditFieldsNavigation Navigation { get; }
    }
}
