/*
 * Base for table selector rows. It holds a name, which reads as empty when unset and raises no
 * change notification, and a system label, which does raise it. Each subclass supplies its own
 * display label and entry.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public abstract class TableNodeBase : ViewModelBase
    {

        public abstract string DisplayLabel { get; }

        private string _name;
        private string _systemLabel;
        public abstract DataSourceEntry GenerateEntry();

        public string Name
        {
            get { return _name ?? ""; }
            set
            {
                _name = value;
            }
        }

        public string SystemLabel
        {
            get
            {
                return _systemLabel;
            }
            set
            {
                Set(() => SystemLabel, ref _systemLabel, value);
            }
        }
    }
}
