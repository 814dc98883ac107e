/*
 * Wraps one query filter at upload runtime and offers two ways to set its criteria. PickCommand
 * picks a range through the controller and writes the text into Filter.Criteria. LookupCommand
 * builds a field lookup for the filter against the data source name from
 * UploadEntity.GetUploadCompanyFilter. It publishes that lookup through LookupPopupViewModel and
 * sets IsLookupPopupVisible. Both properties raise change notifications, so the view can bind its
 * popup to them.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Runtime
{
    public class UploadRuntimeFilterNode : ViewModelBase

    {
        public IAtlasController Atlas { get; set; }
        public NewFilter Filter { get; set; }

        public NewUploadQuery UploadQuery { get; set; }
        private FieldLookupViewModel _lookupPopupViewModel;
        private bool _isLookupPopupVisible;

        public UploadRuntimeFilterNode(IAtlasController atlas, NewFilter filter, NewUploadQuery uploadQuery)
        {
            Atlas = atlas;
            this.Filter = filter;
            UploadQuery = uploadQuery;
        }

        /// <summary>
        /// A new command is created on each read.
        /// </summary>
        public RelayCommand LookupCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        string dataSourceName = UploadEntity.GetUploadCompanyFilter(UploadQuery);
                        FieldLookupViewModel vm = FieldLookupViewModel.CreateForFilter(Atlas, dataSourceName, Filter);
                        // The popup content is assigned before visibility is set, so the popup
                        // already has its model when the view shows it.
                        LookupPopupViewModel = vm;
                        IsLookupPopupVisible = true;
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to lookup field", e);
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
                        string str = Atlas.Core.PickRange(Filter.Label);
                        // A null or empty pick leaves the existing criteria unchanged.
                        if (!string.IsNullOrEmpty(str))
                        {
                            Filter.Criteria = str;
                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to pick value", e);
                    }
                });
            }
        }
        public FieldLookupViewModel LookupPopupViewModel
        {
            get => _lookupPopupViewModel;
            // Set raises PropertyChanged only when the value actually changes.
            set => Set(() => LookupPopupViewModel, ref _lookupPopupViewModel, value);
        }
        public bool IsLookupPopupVisible
        {
            get => _isLookupPopupVisible;
            set => Set(() => IsLookupPopupVisible, ref _isLookupPopupVisible, value);
        }
    }
}
