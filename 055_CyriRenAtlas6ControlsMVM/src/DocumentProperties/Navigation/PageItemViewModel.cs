/*
 * Tree node for one document page. RebuildPages reuses nodes by Title, so IsExpanded survives
 * refreshes, and it replaces Controls with the page's visible entries on each rebuild.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Navigation
{
   public class PageItemViewModel : ItemBaseViewModel
    {
        private string _title;

        private bool _isExpanded;

        public string Title
        {
            get { return this._title; }
            set { this.Set(() => this.Title, ref this._title, value); }
        }

        public List<ControlEntryViewModel> Controls { get; set; }

        public bool IsExpanded
        {
            get { return this._isExpanded; }
            set { this.Set(() => this.IsExpanded, ref this._isExpanded, value); }
        }
    }
}
