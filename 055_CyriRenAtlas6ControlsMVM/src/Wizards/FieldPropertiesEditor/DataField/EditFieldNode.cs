/*
 * Provides the DATA tab node of the field properties editor for one NewField, plus a small adapter
 * that turns two delegates into the add and remove operations the node calls. The node reads its
 * label, missing state and error text from the field. Its toggle command asks the operations
 * object to remove the field when IsExist is true or add it otherwise, then raises a change for
 * IsExist. Browsing the field's table is handed to the callback, which also decides whether
 * browsing is allowed, and errors from either command are shown through the Atlas controller.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.DataField
{
    /// <summary>
    /// Each method invokes the matching delegate given to the constructor; a null delegate turns
    /// that call into a no-op.
    /// </summary>
    public class FieldEditorCallbacks : IEditFieldNodeOperations
    {
        public FieldEditorCallbacks(Action<NewField> onAddCallback, Action<NewField> onRemoveCallback)
        {
            OnRemoveCallback = onRemoveCallback;
            OnAddCallback = onAddCallback;
        }

        private Action<NewField> OnRemoveCallback { get; }

        private Action<NewField> OnAddCallback { get; }

        public void OnAddField(NewField filter) => OnAddCallback?.Invoke(filter);

        public void OnRemoveField(NewField filter) => OnRemoveCallback?.Invoke(filter);
    }

    public sealed class EditFieldNode : EditFieldNodeBase
    {
        /// <summary>
        /// With a null atlas, Help stays unset.
        /// </summary>
        public EditFieldNode(IAtlasController atlas, NewField info, IEditFieldNodeCallback callback,
            IEditFieldNodeOperations operations)
        {
            Atlas = atlas;
            if (Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.FieldProperties);
            Info = info;
            Callback = callback;
            Operations = operations;
        }

        private IEditFieldNodeCallback Callback { get; set; }
        private IEditFieldNodeOperations Operations { get; set; }
        public IAtlasController Atlas { get; set; }
        public NewField Info { get; set; }

        public override string Label => Info.DisplayLabel;

        public override bool IsMissing => Info.IsMissing;

        /// <summary>
        /// Empty unless the field is missing; otherwise the shared template is filled with the
        /// field name and its data source name, so a missing field needs a non-null DataSource.
        /// </summary>
        public override string ErrorMessage
        {
            get
            {
                NewField info = Info;
                return IsMissing
                    ? string.Format(EditFieldNodeBase.MISSING_FIELD_ERROR_TEMPLATE,
                        info.Name,
                        info.DataSource.Name)
                    : string.Empty;
            }
        }

        public override string TabTitle => "DATA";

        /// <summary>
        /// A new command object is built on every get, and it is enabled only when an operations
        /// object was supplied.
        /// </summary>
        public RelayCommand ToggleIsExistCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            if (IsExist)
                                Operations.OnRemoveField(Info);
                            else
                                Operations.OnAddField(Info);
                            RaisePropertyChanged(() => IsExist);
                        }
                        catch (Exception x)
                        {
                            Atlas.ShowErrorMessage($"Unexpected error when toggling field", x);
                        }
                    },
                    () => Operations != null);
            }
        }

        /// <summary>
        /// Enabled only when a callback exists and it reports that this node's table can be
        /// browsed.
        /// </summary>
        public RelayCommand BrowseTableCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            Callback.OnBrowseFieldTable(this);
                        }
                        catch (Exception x)
                        {
                            Atlas.ShowErrorMessage($"Unexpected error when browsing table", x);
                        }
                    },
                    () => Callback?.CanBrowseFieldTable(this) == true);
            }
        }

        public bool CanAddRemove { get; set; }
    }
}
