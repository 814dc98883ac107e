/*
 * Provides the FILTER tab node of the field properties editor for one NewFilter, with the same
 * delegate-to-operations adapter as the data field node. The node forwards Criteria and
 * IsPassThrough to the filter. It also listens to every property change on the filter and
 * re-raises a change for all of its own properties whenever the filter changes. Pick, lookup and
 * table browsing are handed to the callback, which the constructor describes as the link to the
 * parent node. Adding and removing the filter goes through the operations object, and the toggle
 * and browse commands report errors through Atlas.
 */
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter
{
    /// <summary>
    /// Each method invokes the matching delegate given to the constructor; a null delegate makes
    /// that call a no-op.
    /// </summary>
    public class FilterEditorCallbacks : IEditFilterNodeOperations
    {
        public FilterEditorCallbacks(Action<NewFilter> onAddCallback, Action<NewFilter> onRemoveCallback)
        {
            OnRemoveCallback = onRemoveCallback;
            OnAddCallback = onAddCallback;
        }

        private Action<NewFilter> OnRemoveCallback { get; }

        private Action<NewFilter> OnAddCallback { get; }

        public void OnAddFilter(NewFilter filter) => OnAddCallback?.Invoke(filter);

        public void OnRemoveFilter(NewFilter filter) => OnRemoveCallback?.Invoke(filter);
    }

    public sealed class EditFilterNode : EditFieldNodeBase
    {
        /// <param name="callback"> 
        ///     This is used to access parent node.
        /// </param>
        public EditFilterNode(IAtlasController atlas, NewFilter info, IEditFilterNodeCallback callback,
            IEditFilterNodeOperations operations)
        {
            Atlas = atlas;
            Filter = info;
            Callback = callback;
            Operations = operations;
            
            if (Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.FilterProperties);

            // Passing string.Empty as the property name subscribes to changes of any property on
            // the filter. Raising with string.Empty tells bindings that every property of this
            // node may have changed.
            PropertyChangedEventManager.AddHandler(Filter, (s, e) => { RaisePropertyChanged(string.Empty); },
                string.Empty);
        }

        private IEditFilterNodeCallback Callback { get; set; }
        private IEditFilterNodeOperations Operations { get; set; }
        public IAtlasController Atlas { get; set; }
        public NewFilter Filter { get; set; }

        /// <summary>
        /// The setter writes through to the filter and then raises a change for all properties, not
        /// just Criteria.
        /// </summary>
        public string Criteria
        {
            get { return Filter.Criteria; }
            set
            {
                Filter.Criteria = value;
                RaisePropertyChanged(string.Empty);
            }
        }

        public bool IsPassThrough
        {
            get { return Filter.IsPassThrough; }
            set
            {
                Filter.IsPassThrough = value;
                RaisePropertyChanged(string.Empty);
            }
        }

        public override string Label => Filter.Label;

        public override bool IsMissing => Filter.IsMissing;

        /// <summary>
        /// Empty unless the filter is missing; otherwise the shared template is filled with the
        /// filter name and its data source name, so DataSource must be set in that case.
        /// </summary>
        public override string ErrorMessage
        {
            get
            {
                NewFilter info = Filter;
                return IsMissing
                    ? string.Format(EditFieldNodeBase.MISSING_FIELD_ERROR_TEMPLATE,
                        info.Name,
                        info.DataSource.Name)
                    : string.Empty;
            }
        }

        public override string TabTitle => "FILTER";

        /// <summary>
        /// Unlike the toggle and browse commands, this command and LookupCommand have no try/catch,
        /// so an exception from the callback reaches whoever executes the command.
        /// </summary>
        public RelayCommand PickCommand
        {
            get
            {
                return new RelayCommand(
                    () => { Callback.OnPick(this); },
                    () => Callback != null);
            }
        }

        public RelayCommand LookupCommand
        {
            get
            {
                return new RelayCommand(
                    () => { Callback.OnLookupFilter(this); },
                    () => Callback != null);
            }
        }

        /// <summary>
        /// Set raises the change notification only when the new value differs from the stored one.
        /// </summary>
        private FieldLookupViewModel _fieldLookupDetails;

        public FieldLookupViewModel FieldLookupDetails
        {
            get { return _fieldLookupDetails; }
            set { Set(() => FieldLookupDetails, ref _fieldLookupDetails, value); }
        }

        /// <summary>
        /// Unlike the data field node's toggle, this command has no can-execute check. With no
        /// operations object the call throws, and the error is shown through Atlas.
        /// </summary>
        public RelayCommand ToggleIsExistCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            if (IsExist)
                                Operations.OnRemoveFilter(Filter);
                            else
                                Operations.OnAddFilter(Filter);
                            RaisePropertyChanged(() => IsExist);
                        }
                        catch (Exception x)
                        {
                            Atlas.ShowErrorMessage($"Unexpected error when toggling filter", x);
                        }
                    });
            }
        }

        /// <summary>
        /// Enabled only when a callback exists and it reports that this node's table can be
        /// browsed.
        /// </summary>
        public RelayCommand BrowseTableCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            Callback.OnBrowseFilterTable(this);
                        }
                        catch (Exception x)
                        {
                            Atlas.ShowErrorMessage($"Unexpected error when browsing table", x);
                        }
                    },
                    () => Callback != null && Callback.CanBrowseFilterTable(this));
            }
        }

        public bool CanAddRemove { get; set; }
    }
}
