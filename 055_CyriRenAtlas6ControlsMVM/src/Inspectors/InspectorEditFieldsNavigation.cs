/*
 * Moves the edit focus forward or backward through a list of edit fields that is fetched again
 * from a callback on every call. The current position is the first field whose IsEditing is set.
 * The neighbour is handed to the edit callback inside an InspectorEditFieldParameter that carries
 * this navigation and the tab, so the receiver can keep navigating from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public sealed class InspectorEditFieldsNavigation : IFieldPropertiesEditorNavigation
    {
        private readonly IInspectorEditField _editCallback;

        public InspectorEditFieldsNavigation(IInspectorEditField editCallback, Func<List<IEditField>> getEditFieldsCallback, InspectorTab inspectorType)
        {
            _editCallback = editCallback;
            GetEditFieldsCallback = getEditFieldsCallback;
            InspectorType = inspectorType;
        }

        public void Next()
        {
            var editFields = GetEditFields();
            var editingField = editFields.FirstOrDefault(f => f.IsEditing);
            if (editingField != null) {
                var index = editFields.IndexOf(editingField);
                // With three fields and the third one editing, index is 2 and Count - 1 is 2, so
                // nothing happens; if no field is editing, Next does nothing either.
                if (index >= 0 && index < editFields.Count - 1) {
                    var nextField = editFields[index + 1];
                    EditField(nextField);
                }
            }
        }

        public void Back()
        {
            var editFields = GetEditFields();
            var editingField = editFields.FirstOrDefault(f => f.IsEditing);
            if (editingField != null) {
                var index = editFields.IndexOf(editingField);
                // The first field has no predecessor, so Back stops at index 0.
                if (index > 0) {
                    var nextField = editFields[index - 1];
                    EditField(nextField);
                }
            }
        }

        private Func<List<IEditField>> GetEditFieldsCallback { get; }
        private InspectorTab InspectorType { get; }

        public List<IEditField> GetEditFields()
        {
            return GetEditFieldsCallback.Invoke();
        }

        public void EditField(IEditField nextField)
        {
            _editCallback.EditField(new InspectorEditFieldParameter(nextField, this, InspectorType));
        }
    }
}
