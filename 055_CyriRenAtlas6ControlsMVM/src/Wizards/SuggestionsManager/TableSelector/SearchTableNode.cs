/*
 * Represents one entity found by a table search, which the user can check to include. The
 * ITableNodeCallback decides the resulting checked state. The label falls back to the name, and
 * the node can produce a DataSourceEntry for its entity.
 */
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.Metadata;
using GalaSoft.MvvmLight.Command;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public class SearchTableNode : TableNodeBase
    {

        private bool _isChecked;

        public SearchTableNode(Entity entityLite, ITableNodeCallback callback)
        {
            Callback = callback;
            EntityLite = entityLite;
            Name = entityLite.GetName();
            SystemLabel = entityLite.GetLabel();
        }

        private Entity EntityLite { get; }
        public ITableNodeCallback Callback { get; set; }

        public override string DisplayLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(SystemLabel))
                {
                    return SystemLabel;
                }
                return Name;
            }
        }

        /// <summary>
        /// The entry has no label, only the name, the entity's type as text and its id.
        /// </summary>
        public override DataSourceEntry GenerateEntry()
        {
            return new DataSourceEntry(Name,
                label: null,
                type: EntityLite.DsType.ToString(),
                id: EntityLite.Id);
        }

        /// <summary>
        /// The caller must pass text already upper-cased with ToUpperInvariant, while name and
        /// label are upper-cased here; searching ORD matches a name Orders. A null system label
        /// counts as no match.
        /// </summary>
        public bool IsMatch(string upperCaseSearchText)
        {
            if (Name.ToUpperInvariant().Contains(upperCaseSearchText))
                return true;

            if (SystemLabel?.ToUpperInvariant().Contains(upperCaseSearchText) ?? false)
                return true;

            return false;
        }

        public RelayCommand ToggleCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The new state is the callback's return value, not a flip of the current one.
                    IsChecked = Callback.OnToggleTable(this);
                });
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }
    }
}
