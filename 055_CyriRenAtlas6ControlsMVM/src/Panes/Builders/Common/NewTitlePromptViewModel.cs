/*
 * Collects a title and, when Next runs, hands it to SetTitleCallback.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common
{
    public class NewTitlePromptViewModel : ViewModelBase
    {
        private string _title;

        public Action<string> SetTitleCallback { get; set; }

        public NewTitlePromptViewModel(Action<string> setTitleCallback)
        {
            SetTitleCallback = setTitleCallback;
        }

        /// <summary>
        /// With ValidateTitle null, any non-empty title enables Next. Otherwise the predicate must
        /// also accept the title; for example, a predicate that refuses names already taken keeps
        /// Next disabled for them.
        /// </summary>
        public RelayCommand NextCommand => new RelayCommand(() =>
                    {
                        SetTitleCallback(Title);
                    }, () => !string.IsNullOrEmpty(Title) && (ValidateTitle == null || ValidateTitle(Title)));

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public Predicate<string> ValidateTitle { get; set; }
    }
}
