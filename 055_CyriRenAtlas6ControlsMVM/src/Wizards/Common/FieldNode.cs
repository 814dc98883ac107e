/*
 * Represents one field of a query wizard as a bindable node. It wraps the source EntityField and
 * the NewField settings held in Info. Add, remove, browse and property-edit commands are forwarded
 * to the IFieldNodeCallback owner, while the sort, aggregation and date rounding commands write
 * straight into Info.DataProperties. Through IEditOutputField the same settings are exposed as
 * Field.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// Implemented by the owner of the nodes. Each node calls back with itself so the owner can
    /// change the query, and the owner also supplies the controller.
    /// </summary>
    public interface IFieldNodeCallback
    {
        void OnBrowseMainTable(FieldNode node);
        void OnAddField(FieldNode node);
        void OnRemoveField(FieldNode node);
        void OnEditProperties(FieldNode node);
        IAtlasController Atlas { get; }
    }
    public class FieldNode : ViewModelBase, IEditOutputField, IEditField
    {
        #region PrivateFields

        private Entity _mainTable;
        private bool _isSelected;
        private NewField _info;
        private bool _isActive;
        private bool _isRenamingLabel;
        private bool _isEditing;
        	
        #endregion
        #region PrivateProperties
        private EntityField EntityField { get; set; }
        #endregion
        #region PublicProperties
        public IFieldNodeCallback Callback { get; set; }

        #endregion
        #region Constructor

        /// <summary>
        /// Name comes from the entity field when one is given, and Info is set from field even when
        /// field is null.
        /// </summary>
        public FieldNode(EntityField entityField, IFieldNodeCallback callback, NewField field)
        {
            EntityField = entityField;
            Callback = callback;
            if(EntityField!=null)
            {
                Name = EntityField.GetName();

            }
            LoadInfo(field);
        }
        /// <summary>
        /// Leaves Name, Info and the entity field unset, so commands that read Info need a later
        /// LoadInfo call.
        /// </summary>
        public FieldNode(IFieldNodeCallback callback)
        {
            Callback = callback;
        }
        #endregion
        #region Public Properties
        public Entity MainTable
        {
            get
            {
                return _mainTable;
            }
            // Besides the MainTable notice, HasMainTable is raised by hand because it is derived
            // from MainTable and has no setter of its own.
            set
            {
                Set(() => MainTable, ref _mainTable, value);
                RaisePropertyChanged(() => HasMainTable);
            }
        }
        public bool HasMainTable
        {
            get { return MainTable != null; }
        }
        public string Name { get; set; }
        public bool IsAutoReport { get;  set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            // Unlike the other properties, this raises a change notice on every assignment, even
            // when the value is the same.
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);

            }
        }

        /// <summary>
        /// Public route to replace Info, whose setter is private, and raises a change notice for
        /// Info.
        /// </summary>
        public void LoadInfo(NewField field)
        {
            Info = field;
        }

        /// <summary>
        /// Formats the name followed by Info in parentheses. Name "Amount" with no Info gives
        /// "Amount ()", because String.Format writes null as empty.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} ({1})", Name, Info);
        }

        public NewField Info
        {
            get{ return _info; }
            private set
            {
                Set(() => Info, ref _info, value);
            }
        }
        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(
                    () => Callback.OnRemoveField(this));
            }
        }

        public RelayCommand ToggleCommand
        {
            // Does not change IsSelected itself. It only asks the owner to add or remove the
            // field, based on the current value.
            get { return new RelayCommand(() =>
                {
                    if (!IsSelected)
                    {
                        // Add columns to query
                        Callback.OnAddField(this);
                    }
                    else
                    {
                        // Remove columns from query
                        Callback.OnRemoveField(this);
                    }
                }); }
        }
        public RelayCommand BrowseMainTableCommand
        {
            get
            {
                // Can execute only while a main table is set.
                return new RelayCommand(() => Callback.OnBrowseMainTable(this), () => HasMainTable);
            }
        }
        public RelayCommand<SortOrder> SortCommand
        {
            get
            {
                // This command and the aggregation and date rounding commands write the chosen
                // value into Info.DataProperties directly, without going through the callback.
                return new RelayCommand<SortOrder>(
                    sort =>
                    {
                        Info.DataProperties.SortOrder = sort;
                    });
            }
        }

        public RelayCommand<Aggregation> AggregateCommand
        {
            get
            {
                return new RelayCommand<Aggregation>(
                    aggregation =>
                    {
                        Info.DataProperties.Aggregation = aggregation;
                    });
            }
        }
        public RelayCommand<DataRoundingType> DateRoundingCommand
        {
            get
            {
                return new RelayCommand<DataRoundingType>(
                    round =>
                    {
                        Info.DataProperties.DateRounding = round;
                    });
            }
        }
        public RelayCommand EditPropertiesCommand
        {
            get
            {
                return new RelayCommand(
                    () => Callback.OnEditProperties(this));
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { Set(() => IsActive, ref _isActive, value); }
        }

        public RelayCommand ToggleRenameCommand
        {
            get
            {
                // Only switches label renaming on, and nothing here switches it off.
                return new RelayCommand(
                    () =>
                        {
                            IsRenamingLabel = true;
                        });
            }
        }

        public bool IsRenamingLabel
        {
            get { return _isRenamingLabel; }
            set { Set(() => IsRenamingLabel, ref _isRenamingLabel, value); }
        }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(
                    (customLabel) =>
                     {
                         // Does nothing until Info is loaded. The connection name comes from the
                         // query behind the field, and the controller's GetColumnLabel is passed
                         // in for SetCustomLabel to use.
                         if (Info != null)
                         {
                             string connectionName = Info.DataSource.Query.ConnectionName;
                             NewQueryHelper.SetCustomLabel(Info, customLabel, connectionName, Callback.Atlas.GetColumnLabel);
                         }   
                     });
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }
        #endregion

        /// <summary>
        /// Exposes Info as the output field for IEditOutputField.
        /// </summary>
        public IOutputField Field { get { return Info; } }
    }
}
