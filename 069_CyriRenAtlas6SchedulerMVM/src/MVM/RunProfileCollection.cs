/*
 * An observable list of run profile view models, with a design-time sample and case-insensitive
 * lookups by Id or Title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public class RunProfileCollection: ObservableCollection<RunProfileViewModel>
    {
        public static RunProfileCollection Sample
        {
            get
            {
                var collection = new RunProfileCollection();

                IEnumerable<string> titles = new string[]{ "Excel Online", "Excel Desktop", "Snapshot" };
                // The sample holds three profiles, each with only a Title set.
                collection.AddRange(titles.Select((title) => new RunProfileViewModel() { Title = title }));

                return collection;
            }
        }

        public RunProfileViewModel FindById(string id)
        {
            // Returns the first match ignoring case, or null when nothing matches; if two items
            // share an Id, the earlier one wins.
            return this.FirstOrDefault((item) => string.Equals(item.Id, id, StringComparison.InvariantCultureIgnoreCase));
        }

        public RunProfileViewModel FindByTitle(string title)
        {
            return this.FirstOrDefault((item) => string.Equals(item.Title, title, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
