/*
 * Represents a table already in a suggestion list, built from its stored DataSourceEntry and, when
 * the entity still exists, that Entity. A user label edit writes straight through to the entry and
 * tells the ITableNodeCallback. Nodes whose entity is missing keep the entry's name and label but
 * cannot be relabelled.
 */
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.Metadata;
using GalaSoft.MvvmLight.Command;
using System;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public class TableNode : TableNodeBase
    {
        private string _label;
        private bool _isNew;
        private bool _isInRenameMode;
        public bool IsMissing { get; }

        DataSourceEntry Entry { get; }
        public ITableNodeCallback Callback { get; }
        Entity Entity { get; }

        /// <summary>
        /// Order is user label, then system label, then name. With no user label and system label
        /// Customer, Customer is shown.
        /// </summary>
        public override string DisplayLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(UserLabel))
                {
                    return UserLabel;
                }
                if (!string.IsNullOrEmpty(SystemLabel))
                {
                    return SystemLabel;
                }
                return Name;
            }
        }

        /// <summary>
        /// Missing nodes get Name and UserLabel from CreateMissing instead. For existing ones the
        /// stored label is written to the field directly, so no change callback runs during
        /// construction.
        /// </summary>
        private TableNode(Entity entity, DataSourceEntry entry, ITableNodeCallback callback)
        {
            Entry = entry;
            Callback = callback;
            Entity = entity;
            IsMissing = (Entity == null);
            if (!IsMissing)
            {
                this.Name = entity.GetName();
                this.SystemLabel = entity.GetLabel();
                _label = entry.Label;
            }
        }

        public static TableNode CreateMissing(DataSourceEntry entry, ITableNodeCallback callback)
        {
            // Assigning UserLabel runs its setter, so Callback.OnLabelChanged is already called
            // while a missing node is being created.
            return new TableNode(entity: null, entry: entry, callback: callback) { Name = entry.Name, UserLabel = entry.Label};
        }

        public static TableNode Create(Entity entity, DataSourceEntry entry, ITableNodeCallback callback)
        {
            if (entity == null)
            {
                // An entity is required here; entries without one go through CreateMissing.
                throw new NullReferenceException("Table entity expected " + entry.Name);
            }
            return new TableNode(entity, entry, callback);
        }

        /// <summary>
        /// Returns a new entry copied from the stored one, including any label set through
        /// UserLabel.
        /// </summary>
        public override DataSourceEntry GenerateEntry()
        {
            return new DataSourceEntry(Entry.Name, Entry.Label, Entry.Type, Entry.Id);
        }

        public string UserLabel
        {
            get
            {
                return _label ?? string.Empty;
            }
            // Entry.Label and the callback are updated on every assignment, even when Set finds
            // the value unchanged. Entry.Label receives the raw value, which may be null while the
            // getter shows an empty string.
            set
            {
                Set(() => UserLabel, ref _label, value);
                /* Update Entry */
                Entry.Label = value;
                Callback.OnLabelChanged(this);
                RaisePropertyChanged(() => DisplayLabel);
            }
        }

        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { Set(() => IsInRenameMode, ref _isInRenameMode, value); }
        }

        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsInRenameMode = true;
                },canExecute:()=>!IsMissing);
            }
        }

        public RelayCommand<string> SetLabelCommand
        {
            get
            {
                return new RelayCommand<string>((string label) =>
                {
                    UserLabel = label;
                },canExecute:(label)=>!IsMissing);
            }
        }

        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnRemove(this);
                });
            }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                Set(() => IsNew, ref _isNew, value);
            }
        }
    }
}
