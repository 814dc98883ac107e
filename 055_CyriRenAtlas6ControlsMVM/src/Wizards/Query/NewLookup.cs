/*
 * A lookup presentation whose only state of its own is a collection of output columns, created
 * with the instance and changed in place.
 */
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewLookup : NewPresentationBase
    {
        public ObservableCollection<IOutputField> Columns
        {
            get { return _columns; }
        }

        private readonly ObservableCollection<IOutputField> _columns = new ObservableCollection<IOutputField>();
    }
}
