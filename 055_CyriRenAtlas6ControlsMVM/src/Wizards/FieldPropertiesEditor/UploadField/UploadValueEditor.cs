/*
 * Edits one upload value of a field and offers two ways to fill it: picking through a delegate, or
 * looking up through a popup. LookupCommand calls the lookup action supplied by the owner;
 * LookupValue is the shared routine for it. LookupValue builds a single-select
 * FieldLookupViewModel, attaches it to the editor and shows the popup. A chosen value is written
 * to Value.Value and the popup is hidden. Failures in either command are reported through Atlas
 * rather than thrown.
 */
using System;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Common.PCL;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public class UploadValueEditor : ViewModelBase
    {
        #region fields
        private FieldLookupViewModel _lookupPopupViewModel;
        private bool _isLookupPopupVisible;
        #endregion

        #region constructor
        public UploadValueEditor(NewField field, UploadValueViewModel value, IAtlasController atlas, PickValueDelegate pickAction, Action<UploadValueEditor> lookupAction)
        {
            Field = field;
            Value = value;
            Atlas = atlas;
            PickAction = pickAction;
            LookupAction = lookupAction;
        }
        #endregion

        public NewField Field { get; set; }

        public UploadValueViewModel Value { get; set; }

        private IAtlasController Atlas { get; set; }

        private PickValueDelegate PickAction { get; set; }

        private Action<UploadValueEditor> LookupAction { get; set; }

        public RelayCommand LookupCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        LookupAction(this);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to lookup field", ex);
                    }
                });
            }
        }

        public RelayCommand PickCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {

                        // The delegate receives the field's display label and a callback; a null
                        // result leaves the current value unchanged.
                        PickAction(Field.DisplayLabel, value =>
                        {
                            if (value != null)
                            {
                                Value.Value = value;
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to pick value", ex);
                    }
                });
            }
        }
        public FieldLookupViewModel LookupPopupViewModel
        {
            get { return _lookupPopupViewModel; }
            set
            {
                Set(() => LookupPopupViewModel, ref _lookupPopupViewModel, value);
            }
        }
        public bool IsLookupPopupVisible
        {
            get { return _isLookupPopupVisible; }
            set
            {
                Set(() => IsLookupPopupVisible, ref _isLookupPopupVisible, value);
            }
        }
        /// <summary>
        /// The company filter comes from the upload query. A number-sequence field is looked up
        /// against NumberSequenceTable.NumberSequence; any other field is looked up against its own
        /// data source name and field name.
        /// </summary>
        public static void LookupValue(IAtlasController atlas, NewUploadQuery uploadQuery, NewField field, UploadValueEditor valueEditor, string connectionName)
        {
            var invokeField = field;
            var query = uploadQuery;
            var filter = UploadEntity.GetUploadCompanyFilter(query);

            string entity;
            string propertyName;
            if (field.UploadProperties.IsNumberSequence)
            {
                entity = "NumberSequenceTable";
                propertyName = "NumberSequence";
            }
            else
            {
                entity = invokeField.DataSource.Name;
                propertyName = invokeField.Name;
            }

            var viewModel = new FieldLookupViewModel(atlas, filter, connectionName, entity, propertyName, value =>
            {
                // The chosen value replaces the editor's value, and the popup closes in the same
                // step.
                valueEditor.Value.Value = value;
                valueEditor.IsLookupPopupVisible = false;
            }) { IsSingleSelect = true };
            // The lookup is seeded with the editor's current value before it is shown.
            viewModel.Initialize(valueEditor.Value.Value);
            valueEditor.LookupPopupViewModel = viewModel;
            // The view model is assigned before the popup is made visible, so the popup opens with
            // its content already set.
            valueEditor.IsLookupPopupVisible = true;
        }
    }
}
