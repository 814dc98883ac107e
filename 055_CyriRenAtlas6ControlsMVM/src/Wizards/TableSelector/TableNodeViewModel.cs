/*
 * Wraps one metadata entity as a bindable row: the constructors keep the owning builder and copy
 * the entity's name and label, and two paths write the same selection field, only one of which
 * calls back into the owner.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    /// <summary>
    /// One table in the data source pane (a suggestion list, all tables or a search result).
    /// Choosing it through IsSelected tells the owning builder; SetIsSelected only marks it.
    /// </summary>
    public class TableNodeViewModel : ViewModelBase
    {
        private bool _isSelected;
        private bool _isEnabled = true;

        public TableNodeViewModel(DataSourceBuilderViewModel owner)
        {
            Owner = owner;
        }

        public TableNodeViewModel(DataSourceBuilderViewModel owner, Entity entity)
            : this(owner)
        {
            Entity = entity;
            // A null entity leaves Name and Label null.
            if (entity != null)
            {
                Name = entity.GetName();
                Label = entity.GetLabel();
            }
        }

        public DataSourceBuilderViewModel Owner { get; private set; }

        public Entity Entity { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set(() => IsEnabled, ref _isEnabled, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Set returns false when the value is unchanged, so setting an already selected
                // node again does not call the owner.
                if (Set(() => IsSelected, ref _isSelected, value))
                {
                    Owner.OnSelectedTableChanged(this);
                }
            }
        }

        public void SetIsSelected(bool value)
        {
            // PropertyChanged for IsSelected is still raised here, so bound views update without
            // the owner being called.
            Set(() => IsSelected, ref _isSelected, value);
        }
    }
}
