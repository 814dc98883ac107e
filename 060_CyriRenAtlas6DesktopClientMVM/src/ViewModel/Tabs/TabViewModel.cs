/*
 * Base class for tab view models. It holds a Title and an IsTitleInEditMode flag, and each raises
 * PropertyChanged through MvvmLight's Set only when its value changes. The constructor is
 * protected, so only subclasses create instances.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    public abstract class TabViewModel : ViewModelBase
    {
        private string _title;
        private bool _isTitleInEditMode;

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public bool IsTitleInEditMode
        {
            get { return _isTitleInEditMode; }
            set { Set(() => IsTitleInEditMode, ref _isTitleInEditMode, value); }
        }

        protected TabViewModel()
        {
        }
    }
}
