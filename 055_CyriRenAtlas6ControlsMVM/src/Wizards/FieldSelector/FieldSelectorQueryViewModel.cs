/*
 * Lets the user link source-query fields to fields of a target query. LinkBuilderViewModel mirrors
 * the target relation's field joins as FieldJoinViewModel rows and wraps each candidate source
 * field in a LinkFieldViewModel, grouped in its default collection view by source query index. A
 * row writes its NewFieldJoin directly and reports source changes back to the builder, which may
 * ask to clear joins that use a different source query or else revert the change. The builder also
 * watches each row's SourceField notifications to refresh which source fields are active and
 * whether every link is complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector
{
    /// <summary>
    /// Group key for the source field list; equality rests only on Index through the hash code, so
    /// every field with the same source query index lands in one group whatever its query or field.
    /// </summary>
    public class LinkGroupNode : ViewModelBase
    {
        public int Index { get; set; }
        public NewQuery SourceQuery { get; set; }
        public LinkFieldViewModel Field { get; set; }
        public LinkGroupNode(int index, NewQuery sourceQuery, LinkFieldViewModel field)
        {
            Index = index;
            SourceQuery = sourceQuery;
            Field = field;
        }
        public override int GetHashCode()
        {
            return Index.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return obj != null && GetHashCode().Equals(obj.GetHashCode());
        }
    }
    class LinkFieldGroupDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
        {
            // Builds a fresh node per item and relies on node equality to merge them; items that
            // are not a LinkFieldViewModel get a null group.
            var fieldViewModel = item as LinkFieldViewModel;
            if (fieldViewModel != null)
            {
                return new LinkGroupNode(
                    fieldViewModel.Field.SourceQueryIndex,
                    fieldViewModel.Field.Query,
                    fieldViewModel
                    );
            }
            return null;
        }
    }
    public class LinkBuilderViewModel : ViewModelBase
    {

        private readonly ObservableCollection<LinkFieldViewModel> _sourceFields = new ObservableCollection<LinkFieldViewModel>();
        private readonly ObservableCollection<FieldJoinViewModel> _fieldJoins = new ObservableCollection<FieldJoinViewModel>();

        /// <summary>
        /// Chains to the private constructor first so grouping is set on the SourceFields view
        /// before fields arrive, and fills SourceFields before TargetQuery is set because
        /// LoadQueryRelation hands that collection to each row and updates its items' active flags.
        /// </summary>
        public LinkBuilderViewModel(IAtlasController atlas, IList<LinkField> sources, NewQuery targetQuery)
        : this()
        {
            SourceFields.AddRange(sources.Select((field) => new LinkFieldViewModel(field)));

            Atlas = atlas;
            // Subscribed before TargetQuery is assigned so the rows added by LoadQueryRelation
            // already trigger the SourceField subscriptions; the weak event manager keeps the
            // collection from holding this view model alive.
            CollectionChangedEventManager.AddHandler(FieldJoins, OnFieldJoinsCollectionChanged);

            TargetQuery = targetQuery;
        }
        private void OnFieldJoinsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var fieldJoin = item as FieldJoinViewModel;
                    if (fieldJoin != null)
                    {
                        PropertyChangedEventManager.RemoveHandler(fieldJoin, OnSourceFieldChanged, GetPropertyName(() => fieldJoin.SourceField));
                    }
                }
            }
            // Every current row is unsubscribed and resubscribed on each change, so a row keeps
            // exactly one handler however many times this runs.
            foreach (var fieldJoinItem in FieldJoins)
            {
                if (fieldJoinItem != null)
                {
                    var sourceFieldName = GetPropertyName(() => fieldJoinItem.SourceField);

                    PropertyChangedEventManager.RemoveHandler(fieldJoinItem, OnSourceFieldChanged, sourceFieldName);
                    PropertyChangedEventManager.AddHandler(fieldJoinItem, OnSourceFieldChanged, sourceFieldName);
                }
            }
        }

        /// <summary>
        /// Grouping is applied only when the default view supports it; the sample factory calls
        /// this constructor alone, so samples have no controller in Atlas.
        /// </summary>
        private LinkBuilderViewModel()
        {
            var collectionView = CollectionViewSource.GetDefaultView(SourceFields);
            if (collectionView != null && collectionView.CanGroup)
            {
                collectionView.GroupDescriptions.Clear();
                collectionView.GroupDescriptions.Add(new LinkFieldGroupDescription());
            }
        }

        public IAtlasController Atlas { get; set; }

        private NewQuery _targetQuery;
        public NewQuery TargetQuery
        {
            get
            {
                return _targetQuery;
            }
            set
            {
                _targetQuery = value;
                // Rebuilds the join rows before notifying, so bindings to TargetQuery see rows
                // that match the new relation.
                LoadQueryRelation(value);
                RaisePropertyChanged(() => TargetQuery);
            }
        }

        /// <summary>
        /// Discards all rows and recreates one per NewFieldJoin in the relation, in order; a null
        /// query or relation leaves no rows but still refreshes active flags and AreLinksValid.
        /// </summary>
        private void LoadQueryRelation(NewQuery targetQuery)
        {
            FieldJoins.Clear();

            if (targetQuery != null)
            {
                var relation = targetQuery.Relation;
                if (relation != null)
                {
                    for (var i = 0; i < relation.FieldJoins.Count; i++)
                    {
                        var fieldJoin = new FieldJoinViewModel(relation.FieldJoins[i], this, SourceFields);
                        FieldJoins.Add(fieldJoin);
                    }
                }
            }

            UpdateActiveSourceFields();

            RaisePropertyChanged(() => AreLinksValid);
        }

        private void OnSourceFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateActiveSourceFields();
            RaisePropertyChanged(() => AreLinksValid);
        }

        /// <summary>
        /// Counts joins on the model relation rather than the rows, and takes the primary index
        /// from GetSourceQueryIndex.
        /// </summary>
        private void UpdateActiveSourceFields()
        {
            var primarySource = TargetQuery != null ? TargetQuery.Relation : null;
            var primarySourceIndex = primarySource != null ? primarySource.GetSourceQueryIndex() : -1;
            var fieldJoinCount = primarySource != null ? primarySource.FieldJoins.Count : 0;
            foreach (var viewModel in SourceFields)
            {
                // Narrowing applies only with more than one join and a valid index: with two joins
                // and index 1, fields from query 0 become inactive; with one join or index -1
                // every field stays active.
                if (fieldJoinCount > 1 && primarySourceIndex >= 0)
                {
                    viewModel.IsActive = viewModel.Field.SourceQueryIndex == primarySourceIndex;
                }
                else
                {
                    viewModel.IsActive = true;
                }
            }
        }
        public int DisplayIndex { get; set; }


        ObservableCollection<LinkFieldViewModel> SourceFields { get { return _sourceFields; } }

        /// <summary>
        /// Reads and writes the target relation directly, so TargetQuery and its Relation must both
        /// be set before use.
        /// </summary>
        public DataSourceJoinMode JoinMode
        {
            get
            {
                return TargetQuery.Relation.JoinMode;
            }
            set
            {
                TargetQuery.Relation.JoinMode = value;
                RaisePropertyChanged(() => JoinMode);
            }
        }

        public static LinkBuilderViewModel CreateSample(bool hasSource, bool hasTarget)
        {
            return CreateSample(new SampleJoinRow(hasSource, hasTarget));
        }

        public static SamplesGenerator Samples { get { return new SamplesGenerator(); } }

        /// <summary>
        /// The indexer parses a code of underscore-separated sections, each two booleans split by
        /// '|'; for example True|False_False|True yields two rows, the first with only a source and
        /// the second with only a target.
        /// </summary>
        public class SamplesGenerator
        {
            public LinkBuilderViewModel this[string code]
            {
                get
                {
                    try
                    {
                        var sections = code.Split('_');
                        var joins = new List<SampleJoinRow>();
                        foreach (var section in sections)
                        {
                            var parts = section.Split('|');
                            // Sections without exactly two parts are skipped; a bool.Parse failure
                            // is rethrown as an Exception carrying the original exception text in
                            // its message.
                            if (parts.Length == 2)
                            {
                                var hasSource = bool.Parse(parts[0]);
                                var hasTarget = bool.Parse(parts[1]);
                                joins.Add(new SampleJoinRow(hasSource, hasTarget));
                            }
                        }
                        return CreateSample(joins.ToArray());
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Samples failed: " + e.ToString());
                    }
                }
            }
        }
        public class SampleJoinRow
        {
            public bool HasSource { get; set; }
            public bool HasTarget { get; set; }
            public SampleJoinRow(bool hasSource, bool hasTarget)
            {
                HasSource = hasSource;
                HasTarget = hasTarget;
            }
        }
        /// <summary>
        /// Builds a view model with four source fields, the first two reporting source query index
        /// 0 and the last two index 1, so the list shows two groups; NewField.CreateSamples must
        /// return at least four fields.
        /// </summary>
        private static LinkBuilderViewModel CreateSample(params SampleJoinRow[] joinSamples)
        {
            var selectedQuery = new NewQuery();
            selectedQuery.Connection = NewDataConnection.Create(
                ServiceViewModel.CreateSample(DataPlatform.Ax2012R3,
                "AX2012"));
            selectedQuery.AddDataSource(NewDataSource.CreateSample("CustTrans", "Customer Transactions"));

            var viewModel = new LinkBuilderViewModel();
            // Setting TargetQuery runs LoadQueryRelation on the new relation before any sample
            // rows are added.
            viewModel.TargetQuery = new NewQuery { Relation = new NewRelation() };

            NewDataSource newsource;
            List<NewField> newfields;
            NewField.CreateSamples(out newsource, out newfields);
            viewModel.TargetQuery.SelectedFields.AddRange(newfields);

            Func<NewQuery, int> sourceQueryLocator = (_) => 0;
            Func<NewQuery, int> otherQueryLocator = (_) => 1;

            viewModel.SourceFields.AddRange(new[] {
                new LinkField(selectedQuery, newfields[0], sourceQueryLocator),
                new LinkField(selectedQuery, newfields[1], sourceQueryLocator),
                new LinkField(selectedQuery, newfields[2], otherQueryLocator),
                new LinkField(selectedQuery, newfields[3], otherQueryLocator),
            }.Select((field) => new LinkFieldViewModel(field)));

            foreach (var join in joinSamples)
            {
                var hasSource = join.HasSource;
                var hasTarget = join.HasTarget;
                // Sample rows go into FieldJoins only, not into the target relation; HasSource
                // picks the first source field and HasTarget the first selected field.
                var model = new FieldJoinViewModel(new NewFieldJoin(), viewModel, viewModel.SourceFields);
                viewModel.FieldJoins.Add(model);
                if (hasSource)
                {
                    model.SourceField = viewModel.SourceFields.First();
                }
                if (hasTarget)
                {
                    model.TargetField = viewModel.TargetQuery.SelectedFields.First();
                }
            }

            return viewModel;
        }

        /// <summary>
        /// True when every row has both a source and a target field, and also when there are no
        /// rows, since All is true on an empty sequence.
        /// </summary>
        public bool AreLinksValid
        {
            get
            {
                return FieldJoins.All((join) => join.IsValidLink);
            }
        }

        public static LinkBuilderViewModel Sample
        {
            get
            {
                return CreateSample(true, false);
            }
        }

        public RelayCommand BeginRenameDataSourceLabelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsRenameDataSourceLabel = true;
                });
            }
        }
        private bool _isRenameDataSourceLabel = false;
        public bool IsRenameDataSourceLabel
        {
            get { return _isRenameDataSourceLabel; }
            set { Set(() => IsRenameDataSourceLabel, ref _isRenameDataSourceLabel, value); }
        }
        public RelayCommand<string> RenameDataSourceLabelCommand
        {
            get
            {
                return new RelayCommand<string>((label) =>
                {
                    // Does nothing when there is no target query or primary data source.
                    if (TargetQuery != null && TargetQuery.PrimaryDataSource != null)
                    {
                        TargetQuery.PrimaryDataSource.Label = label;
                    }
                });
            }
        }
        public ObservableCollection<FieldJoinViewModel> FieldJoins { get { return _fieldJoins; } }
        public RelayCommand AddFieldJoinCommand
        {
            get
            {
                // Adds the join to the model first, then rebuilds every row from the relation, so
                // the new row appears last and existing rows are recreated.
                return new RelayCommand(() =>
                {
                    var newFieldJoin = new NewFieldJoin();

                    TargetQuery.Relation.FieldJoins.Add(newFieldJoin);

                    LoadQueryRelation(TargetQuery);
                });
            }
        }
        public RelayCommand<DataSourceJoinMode> SetJoinModeCommand
        {
            get
            {
                return new RelayCommand<DataSourceJoinMode>((join) =>
                {
                    JoinMode = join;
                });
            }
        }


        /// <summary>
        /// Blocks reentry while OnSourceFieldChanged runs; the SourceField writes it makes report
        /// back only after the row's 100 ms delay, by which time the flag is clear and the new
        /// state is checked again.
        /// </summary>
        private bool _isUpdatingSourceField;
        public void OnSourceFieldChanged(FieldJoinViewModel fieldJoin, LinkFieldViewModel previousSourceField)
        {
            if (_isUpdatingSourceField)
            {
                return;
            }
            _isUpdatingSourceField = true;

            if (fieldJoin != null)
            {
                var sourceField = fieldJoin.SourceField;
                if (sourceField != null)
                {
                    // Collects the other rows whose source field comes from a different source
                    // query; rows without a source are ignored.
                    var sourceQueryIndex = sourceField.Field.SourceQueryIndex;
                    var otherFieldJoins = new List<FieldJoinViewModel>();
                    foreach (var join in FieldJoins)
                    {
                        if (join != fieldJoin && join.SourceField != null && join.SourceField.Field.SourceQueryIndex != sourceQueryIndex)
                        {
                            otherFieldJoins.Add(join);
                        }
                    }

                    // Example: rows A and B both use query 0 and the user moves A to a query-1
                    // field; B conflicts, so the prompt mentions 1 other join, Yes clears B's
                    // source and No restores A's previous field.
                    if (otherFieldJoins.Any())
                    {
                        var confirmResult = Atlas.View.ShowMessage(
                                string.Format("This will clear the source fields from {0} other join(s)",
                                otherFieldJoins.Count),
                                "Clear source fields?",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);

                        if (confirmResult == MessageBoxResult.Yes)
                        {
                            foreach (var join in otherFieldJoins)
                            {
                                join.SourceField = null;
                            }
                            UpdateActiveSourceFields();
                        }
                        else
                        {
                            fieldJoin.SourceField = previousSourceField;
                        }
                    }
                }
            }
            _isUpdatingSourceField = false;
        }

        /// <summary>
        /// Removes the row and its model join together so FieldJoins stays aligned with the
        /// relation; the collection change also detaches the row's SourceField handler.
        /// </summary>
        public void DeleteFieldJoin(FieldJoinViewModel fieldJoin)
        {
            if (fieldJoin != null)
            {
                FieldJoins.Remove(fieldJoin);
                TargetQuery.Relation.RemoveFieldJoin(fieldJoin.FieldJoin);
                UpdateActiveSourceFields();
                RaisePropertyChanged(() => AreLinksValid);
            }
        }

        /// <summary>
        /// Keeps at least one row, whatever row is passed.
        /// </summary>
        public bool CanDeleteFieldJoin(FieldJoinViewModel fieldJoin)
        {
            return FieldJoins.Count > 1;
        }

        /// <summary>
        /// Maps a model LinkField to its wrapper by IsEqual, returning the first match, or null
        /// when the input is null or has no wrapper.
        /// </summary>
        public LinkFieldViewModel GetSourceField(LinkField sourceField)
        {
            if (sourceField != null)
            {
                return SourceFields.FirstOrDefault((field) =>
                {
                    return field.Field.IsEqual(sourceField);
                });
            }
            return null;
        }
    }


    public class FieldJoinViewModel : ViewModelBase
    {
        public FieldJoinViewModel(NewFieldJoin fieldJoin, LinkBuilderViewModel callback, ObservableCollection<LinkFieldViewModel> sourceFields)
        {
            FieldJoin = fieldJoin;
            Callback = callback;
            SourceFields = sourceFields;
        }
        public NewFieldJoin FieldJoin { get; set; }
        public LinkBuilderViewModel Callback { get; set; }
        public ObservableCollection<LinkFieldViewModel> SourceFields { get; set; }
        /// <summary>
        /// Resolved through the builder on every read, so it is null when the model's source field
        /// has no wrapper in the source list.
        /// </summary>
        public LinkFieldViewModel SourceField
        {
            get
            {
                var sourceField = FieldJoin.SourceField;
                LinkFieldViewModel viewModel = null;
                if (sourceField != null)
                {
                    viewModel = Callback.GetSourceField(sourceField);
                }
                return viewModel;
            }
            set
            {
                // The old value is looked up before overwriting so the builder can restore it if
                // the user declines to clear other joins.
                var newSourceField = FieldJoin.SourceField;
                var previousSourceField = newSourceField != null ? Callback.GetSourceField(newSourceField) : null;
                FieldJoin.SourceField = value != null ? value.Field : null;
                RaisePropertyChanged(() => SourceField);
                RaisePropertyChanged(() => TargetField);

                OnSourceFieldChanged(previousSourceField);
            }
        }
        /// <summary>
        /// async void with a 100 ms delay: the builder's check runs later, on the captured
        /// synchronization context, after bindings have already been notified of the new value.
        /// </summary>
        private async void OnSourceFieldChanged(LinkFieldViewModel previousSourceField)
        {
            await Task.Delay(100);
            Callback.OnSourceFieldChanged(this, previousSourceField);
        }
        public NewField TargetField
        {
            get
            {
                return FieldJoin.TargetField;
            }
            set
            {
                FieldJoin.TargetField = value;
                // Both properties are raised whichever side changes, so bindings that depend on
                // the pair refresh together.
                RaisePropertyChanged(() => SourceField);
                RaisePropertyChanged(() => TargetField);
            }
        }
        public bool IsValidLink
        {
            get
            {
                // Uses the resolved SourceField, so a source field missing from the list counts as
                // no link.
                return SourceField != null && TargetField != null;
            }
        }
        public RelayCommand DeleteCommand
        {
            get
            {
                // CanExecute defers to the builder, so deletion is disabled while this is the only
                // row.
                return new RelayCommand(() =>
                {
                    Callback.DeleteFieldJoin(this);
                },
                () =>
                {
                    return Callback.CanDeleteFieldJoin(this);
                });
            }
        }
    }
    /// <summary>
    /// Wraps one candidate source field; IsActive is set by the builder's UpdateActiveSourceFields
    /// and stays false until that runs.
    /// </summary>
    public class LinkFieldViewModel : ViewModelBase
    {
        public LinkFieldViewModel(LinkField field)
        {
            Field = field;
        }
        public LinkField Field { get; set; }
        private bool _isActive;
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                Set(() => IsActive, ref _isActive, value);
            }
        }
    }
}
