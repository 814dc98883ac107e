/*
 * Declares how editor nodes are built into a caller-owned list, either for an output field or for
 * a filter, within one field properties editor.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.FieldEditors
{
    public interface IFieldEditorBuilder
    {
        void BuildFieldEditors(FieldPropertiesEditorViewModel editorContainer, IOutputField outputField, List<EditFieldNodeBase> editors);
        void BuildFilterEditors(FieldPropertiesEditorViewModel editorContainer, NewFilter filter, List<EditFieldNodeBase> editors);
    }
}
