/*
 * Holds a suggestion list's title and its data source lists. Setting the title raises change
 * notification through the MVVM Light Set helper, but replacing the list does not.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager
{
    public class Suggestion : ViewModelBase
    {
        private string _title;

        public List<AtlasDataSourceList> List { get; set; }

        public Suggestion(string title, List<AtlasDataSourceList> list)
        {
            Title = title;
            List = list;
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }
    }
}
