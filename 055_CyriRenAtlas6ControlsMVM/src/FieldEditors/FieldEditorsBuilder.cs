/*
 * Assembles the composite editor nodes for inspector and wizard panels by combining the three
 * builders from EditorBuilders. The inspector methods take a NewClientQuery and add a style editor
 * when the style builder returns one. The wizard methods produce only field and filter editors.
 * The upload methods return either a single filter node or an upload field node. ActiveTabIndex is
 * 0 for entry points that start from a field and 1 for those that start from a filter. The only
 * state kept is the controller, which is used for upload field nodes.
 */
using System;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.FieldEditors
{
    public class FieldEditorsBuilder
    {


        public FieldEditorsBuilder(IAtlasController atlas)
        {
            this.Atlas = atlas;
        }
        public IAtlasController Atlas { get; }


        /// <summary>
        /// A NewField gets field, filter and optional style editors. Any other output field gets a
        /// node built from only the style builder's result.
        /// </summary>
        public CompositeFieldNode BuildForInspectorData(NewClientQuery query, IOutputField outputField,
            EditFieldStyleEditorBuilder styleEditorBuilder, EditFieldEditorBuilder fieldEditorBuilder,
            EditFilterEditorBuilder filterEditorBuilder)
        {
            var compositeField = outputField as NewField;
            if (compositeField != null)
            {
                var dataSource = compositeField.DataSource;
                var fieldName = compositeField.Name;
                var label = compositeField.DisplayLabel;
                // Add/remove is turned off only for a formula query whose formula type is
                // Integrated. Example: IsFormula true and Integrated gives canAddRemove = !true =
                // false; every other query gives true.
                var isFormulaModifiable =
                    query.IsFormula && query.Formula.FormulaType == FormulaType.Integrated;

                var fieldEditor = fieldEditorBuilder.CreateEditor(dataSource, fieldName, !isFormulaModifiable);
                var filterEditor = filterEditorBuilder.CreateEditor(dataSource, fieldName);
                // The field is looked up again on the data source by name. If no field of that
                // name is found, the style builder returns null and no style editor is added.
                var fieldStyleEditor = styleEditorBuilder.CreateEditor(dataSource.GetField(fieldName));

                // The node gets four editors when a style editor exists and three when it does
                // not.
                var compositeNode = fieldStyleEditor == null
                    ? new CompositeFieldNode(label, fieldEditor, filterEditor)
                    : new CompositeFieldNode(label, fieldEditor, filterEditor, fieldStyleEditor);
                compositeNode.ActiveTabIndex = 0;
                return compositeNode;
            }
            else
            {
                var fieldStyleEditor = styleEditorBuilder.CreateEditor(outputField);
                return new CompositeFieldNode(outputField.DisplayLabel, fieldStyleEditor);
            }
        }

        public CompositeFieldNode BuildForInspectorFilter(NewClientQuery query, NewFilter filter,
            EditFieldStyleEditorBuilder styleEditorBuilder, EditFieldEditorBuilder fieldEditorBuilder,
            EditFilterEditorBuilder filterEditorBuilder)
        {
            var dataSource = filter.DataSource;
            var fieldName = filter.Name;
            var label = filter.Label;
            var isFormulaModifiable =
                query.IsFormula && query.Formula.FormulaType == FormulaType.Integrated;

            // Uses the same add/remove rule as BuildForInspectorData.
            var fieldEditor = fieldEditorBuilder.CreateEditor(dataSource, fieldName, !isFormulaModifiable);
            var filterEditor = filterEditorBuilder.CreateEditor(dataSource, fieldName);

            // The style editor is built from the data source's field with the filter's name. It is
            // left out when no such field exists or the presentation type shows no style.
            var field = dataSource.GetField(fieldName);
            var fieldStyleEditor = styleEditorBuilder.CreateEditor(field);

            var compositeNode = fieldStyleEditor == null
                ? new CompositeFieldNode(label, fieldEditor, filterEditor)
                : new CompositeFieldNode(label, fieldEditor, filterEditor, fieldStyleEditor);

            // Opens on index 1 instead of the 0 used when starting from a field.
            compositeNode.ActiveTabIndex = 1;
            return compositeNode;
        }

        public CompositeFieldNode BuildForWizardField(NewField field, EditFieldEditorBuilder fieldEditorBuilder,
            EditFilterEditorBuilder filterEditorBuilder)
        {
            var dataSource = field.DataSource;
            var fieldName = field.Name;
            var label = field.DisplayLabel;

            // Wizard fields always allow add/remove and never get a style editor.
            var fieldEditor = fieldEditorBuilder.CreateEditor(dataSource, fieldName, true);
            var filterEditor = filterEditorBuilder.CreateEditor(dataSource, fieldName);

            return new CompositeFieldNode(label, fieldEditor, filterEditor) { ActiveTabIndex = 0 };
        }

        public CompositeFieldNode BuildForWizardFilter(NewQuery query, NewFilter filter,
            EditFieldEditorBuilder fieldEditorBuilder,
            EditFilterEditorBuilder filterEditorBuilder)
        {
            var dataSource = filter.DataSource;
            var fieldName = filter.Name;
            var label = filter.Label;

            // Add/remove is turned off only when the query's presentation type is Filter.
            var fieldEditor = fieldEditorBuilder.CreateEditor(dataSource, fieldName, query.Type != QueryPresentationType.Filter);
            var filterEditor = filterEditorBuilder.CreateEditor(dataSource, fieldName);

            return new CompositeFieldNode(label, fieldEditor, filterEditor) { ActiveTabIndex = 1 };
        }

        public EditFilterNode BuildForUploadWizardFilter(NewFilter filter, EditFilterEditorBuilder filterEditorBuilder)
        {
            var dataSource = filter.DataSource;
            var filterName = filter.Name;
            var filterEditor = filterEditorBuilder.CreateEditor(dataSource, filterName);
            // The filter builder always turns add/remove on, so upload filters turn it off after
            // the node is created.
            filterEditor.CanAddRemove = false;

            return filterEditor;
        }

        public EditFilterNode BuildForUploadInspectorFilter(NewFilter filter, EditFilterEditorBuilder filterEditorBuilder)
        {
            var dataSource = filter.DataSource;
            var filterName = filter.Name;
            var filterEditor = filterEditorBuilder.CreateEditor(dataSource, filterName);
            // Does the same as BuildForUploadWizardFilter.
            filterEditor.CanAddRemove = false;

            return filterEditor;
        }

        public EditUploadFieldNode BuildForUploadWizardField(NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, NewField field,
            PickValueDelegate pickAction, Action<ShowDialogParameter> showPopupAction, Navigation navigation)
        {
            // Passes the same arguments to the inspector variant, so the wizard and inspector
            // build identical upload field nodes.
            return BuildForUploadInspectorField(uploadQuery, uploadTemplate, field, pickAction, showPopupAction, navigation);
        }

        public EditUploadFieldNode BuildForUploadInspectorField(NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, NewField field,
            PickValueDelegate pickAction, Action<ShowDialogParameter> showPopupAction, Navigation navigation)
        {
            // Passes the controller held by this builder along with the caller's pick, popup and
            // navigation handlers.
            return new EditUploadFieldNode(uploadQuery, uploadTemplate, Atlas, field, pickAction, showPopupAction, navigation);
        }
    }
}
