/*
 * Wraps one upload query as a selectable list item that reports preview requests and selections to
 * its callback.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class UploadQueryItem : ViewModelBase
    {
        private bool _isSelected;

        public UploadQueryItem(UploadQuery uploadQuery, IUploadQueryItemCallback callback)
        {
            UploadQuery = uploadQuery;
            Callback = callback;
        }

        private IUploadQueryItemCallback Callback { get; set; }

        public UploadQuery UploadQuery { get; private set; }

        public RelayCommand PreviewQueryCommand => new RelayCommand(() => Callback.OnPreviewQuery(this));

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Set returns true only when the value actually changed, and only a change to true
                // is reported. Deselecting an item, or selecting one that is already selected,
                // calls nothing.
                if (Set(() => IsSelected, ref _isSelected, value))
                {
                    if (value)
                        Callback.OnSelected(this);
                }
            }
        }
    }
}
