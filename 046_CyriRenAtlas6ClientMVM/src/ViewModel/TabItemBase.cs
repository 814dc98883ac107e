/*
 * Base view model for tab items, exposing a bindable Title whose change notice is raised under the
 * TitlePropertyName constant.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Client.MVM.ViewModel
{
    public class TabItemBase : ViewModelBase
    {
        #region Title

        /// <summary>
        /// Set raises the change for this name, so it must stay equal to the property's name.
        /// </summary>
        public const string TitlePropertyName = "Title";

        private string _title;

        public string Title
        {
            get => _title; set => Set(TitlePropertyName, ref _title, value);
        }

        #endregion Title

        #region Constructors

        public TabItemBase()
        {
        }

        #endregion Constructors
    }
}
