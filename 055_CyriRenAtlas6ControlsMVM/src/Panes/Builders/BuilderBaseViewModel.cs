/*
 * Base view model for builder panes. It holds a bindable Title that raises change notification.
 * Both update entry points, Update and OnQueryChanged, end in the abstract OnQueryUpdated that
 * each subclass implements.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders
{
    using GalaSoft.MvvmLight;

    public abstract class BuilderBaseViewModel : ViewModelBase, IUpdateListener
    {
        private string _title;

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public void OnQueryChanged()
        {
            OnQueryUpdated();
        }

        public void Update()
        {
            OnQueryChanged();
        }

        protected abstract void OnQueryUpdated();
    }
}
