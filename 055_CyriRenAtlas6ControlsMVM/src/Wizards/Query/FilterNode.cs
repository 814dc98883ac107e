/*
 * Represents one filter of a query wizard as a bindable node that wraps an EntityField and the
 * NewFilter in Info. It watches Info through a weak property-change subscription and keeps
 * CriteriaState in step with the criteria text, asking the controller whether formula references
 * resolve. Add, remove, pick, browse and property-edit commands are forwarded to the
 * IFilterNodeCallback owner. The clear and set-criteria commands change Info directly and then
 * recompute the state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using FilterState = CyriRen.Atlas6.Controls.MVM.ApplicationState;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Implemented by the owner of the filter nodes. Besides the callbacks, it supplies the
    /// controller and the application state whose UnresolvedFilterState is used for missing
    /// references.
    /// </summary>
    public interface IFilterNodeCallback
    {
        void OnBrowseMainTable(FilterNode node);
        void OnAddField(FilterNode node);
        void OnRemoveField(FilterNode node);
        void OnPickFilter(FilterNode node);
        void OnEditProperties(FilterNode node);
        FilterCriteriaState UnresolvedFilterState { get;}
        /// <summary>
        /// Reference to <see cref="IAtlasController"/>
        /// </summary>
        IAtlasController Atlas { get; }
        /// <summary>
        /// Reference to filter node state of <see cref="FilterState"/>
        /// </summary>
        FilterState State { get; }
    }
    public class FilterNode : ViewModelBase , IEditFilter, IEditField
    {
       
        #region Private Properties
        public EntityField EntityField { get; set; }

        #endregion
        #region Public Properties
        public IFilterNodeCallback Callback { get; set; }
        #endregion
        #region Constructor

        /// <summary>
        /// Callback is assigned before LoadInfo because the criteria state is only computed when a
        /// callback is present.
        /// </summary>
        public FilterNode(EntityField entityField, IFilterNodeCallback callback,NewFilter info)
        {
            EntityField = entityField;
            Callback = callback;
            if (EntityField != null)
            {
                Name = EntityField.GetName();
                Label = EntityField.GetLabel();
                Type = EntityField.GetFieldType();
            }
            LoadInfo(info);
        }
        /// <summary>
        /// Never calls LoadInfo, so Info stays null and CriteriaState keeps its default value.
        /// </summary>
        public FilterNode(IFilterNodeCallback callback)
        {
            Callback = callback;
        }

        private Entity _mainTable;
        public Entity MainTable
        {
            get
            {
                return _mainTable;
            }
            set
            {
                Set(()=>MainTable, ref _mainTable, value);
                RaisePropertyChanged(() => HasMainTable);
            }
        }
        public bool HasMainTable
        {
            get { return MainTable != null;  }
        }

        public RelayCommand BrowseMainTableCommand
        {
            get
            {
                return new RelayCommand(() => Callback.OnBrowseMainTable(this),()=>HasMainTable);
            }
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public bool IsAutoReport { get;  set; }

        #endregion
        #region Filter

        /// <summary>
        /// Detaches from the old filter before switching, so changes to a replaced filter no longer
        /// update this node, then computes the state for the new one. The empty property name
        /// subscribes to changes of every property, and the weak event manager keeps Info from
        /// holding the node alive.
        /// </summary>
        public void LoadInfo(NewFilter filter)
        {
            if (Info != null)
            {
                PropertyChangedEventManager.RemoveHandler(
                    Info, OnFilterChanged, string.Empty);
            }

            Info = filter;
            UpdateCriteriaState();

            if (Info != null)
            {
                PropertyChangedEventManager.AddHandler(
                    Info, OnFilterChanged, string.Empty);
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                Set(() => IsSelected, ref _isSelected, value);
            }
        }

        /// <summary>
        /// Any failure, including a missing callback or controller, yields an empty list rather
        /// than an exception.
        /// </summary>
        public List<string> ControlNames
        {
            get
            {
                try
                {
                    return Callback.Atlas.Core.GetControlNames().ToList();
                }
                catch 
                {
                    return new List<string>();
                }
            }
        }

        #endregion

        #region Criteria State
        private void OnFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCriteriaState();
        }
        /// <summary>
        /// Leaves the state unchanged when Info or Callback is missing. Empty criteria give
        /// Warning, and text not starting with = gives Normal. A formula gives Normal only if the
        /// controller finds the reference, so "=Region" with no such reference takes
        /// Callback.State.UnresolvedFilterState.
        /// </summary>
        private void UpdateCriteriaState()
        {
            if (Info != null && Callback != null)
            {
                // empty is warning
                if (String.IsNullOrEmpty(Info.Criteria))
                {
                    CriteriaState = FilterCriteriaState.Warning;
                }
                else 
                {
                    // when it is formula, check for error
                    if (Info.Criteria.StartsWith("="))
                    {
                        // if exists, it is normal
                        if (Callback.Atlas.IsReferenceExist(Info.Criteria))
                        {
                            CriteriaState = FilterCriteriaState.Normal;
                        }
                        else
                        {
                            CriteriaState = Callback.State.UnresolvedFilterState;
                        }
                    }
                    // when it is not a formula
                    else
                    {
                        CriteriaState = FilterCriteriaState.Normal;
                    }
                }
            }
        }

        private FilterCriteriaState _criteriaState;
        /// <summary>
        /// Current state
        /// </summary>
        public FilterCriteriaState CriteriaState
        {
            get { return _criteriaState; }
            set { Set(() => CriteriaState, ref _criteriaState, value); }
        }
        public NewFilter Info { get; set;}

        #region Commands

        public RelayCommand ToggleCommand
        {
            get
            {
                // Does not change IsSelected itself. It asks the owner to add the filter when
                // unselected and to remove it when selected.
                return new RelayCommand(() =>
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
                });
            }
        }

        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(() => Callback.OnRemoveField(this));
            }
        }
        public RelayCommand PickCommand
        {
            get
            {
                return new RelayCommand(() => Callback.OnPickFilter(this));
            }
        }

        public RelayCommand ClearCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Clearing empties the criteria, so the recomputed state becomes Warning when
                    // a callback is present.
                    Info.Criteria = string.Empty;
                    UpdateCriteriaState();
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
        #endregion

        #endregion


        private bool _isEditing;
        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        /// <summary>
        /// Exposes Info for IEditFilter.
        /// </summary>
        public NewFilter Filter { get { return Info; } }

        public RelayCommand<string> SetCriteriaCommand
        {
            get
            {
                return new RelayCommand<string>(
                (name) =>
                {
                    // Turns a name into a formula, so "Total" becomes "=Total", and the state then
                    // depends on whether the controller resolves that reference.
                    Info.Criteria = "="+name;
                    // The state is recomputed explicitly, independent of any change notice Info
                    // may raise.
                    UpdateCriteriaState();
                });
            }
        }
    }
}
