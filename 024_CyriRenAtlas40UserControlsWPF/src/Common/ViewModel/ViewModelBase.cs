using System.ComponentModel;

namespace CyriRen.Atlas40.UserControlsWPF.Common.ViewModel
{
    /// <summary>
    /// Base class of the view models: tells bound views which property changed.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
