/*
 * View models for a relation between queries. NewRelation owns a list of NewFieldJoin pairs, each
 * linking a source LinkField to a target NewField. A collection handler keeps each join's Relation
 * back-reference pointing at its owner. Through that back-reference, a change to a join's source
 * or target is reported to the owning query's ClientQuery. Duplicate maps target fields through
 * the lookup filled by NewDataSource.Duplicate, so data sources must be duplicated first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewRelation : ViewModelBase
    {
        private DataSourceJoinMode _joinMode;
        private readonly ObservableCollection<NewFieldJoin> _fieldJoins = new ObservableCollection<NewFieldJoin>();

        public NewRelation()
        {
            // CollectionChangedEventManager subscribes through a weak event, so the collection
            // does not keep this relation alive.
            CollectionChangedEventManager.AddHandler(FieldJoins, OnFieldJoinsCollectionChanged);
        }

        /// <summary>
        /// Removed joins lose their back-reference. Every join still in the list is then pointed at
        /// this relation again, which also covers adds and resets.
        /// </summary>
        private void OnFieldJoinsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Update sourceRelation
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems.OfType<NewFieldJoin>())
                {
                    oldItem.Relation = null;
                }
            }

            foreach (NewFieldJoin fieldJoin in FieldJoins)
            {
                fieldJoin.Relation = this;
            }
        }

        public ObservableCollection<NewFieldJoin> FieldJoins
        {
            get
            {
                return _fieldJoins;
            }
        }

        public DataSourceJoinMode JoinMode
        {
            get { return _joinMode; }
            set { Set(() => JoinMode, ref _joinMode, value); }
        }

        /// <summary>
        /// All returns true for an empty list, so a relation with no joins counts as valid.
        /// </summary>
        public bool IsValidRelation
        {
            get
            {
                return FieldJoins.All(f => f.IsValidLink);
            }
        }

        public NewQuery Query { get; set; }

        #region Build

        /// <summary>
        /// JoinMode and the joins are copied, but Query is left unset on the copy. Each target
        /// field must already be in FieldsLookup, while the source LinkField instance is shared
        /// with the original rather than copied.
        /// </summary>
        public NewRelation Duplicate(DuplicateLookup lookup)
        {
            NewRelation relation = new NewRelation { JoinMode = JoinMode };

            foreach (NewFieldJoin fieldJoinOld in FieldJoins)
            {
                NewField targetField = fieldJoinOld.TargetField != null ? lookup.FieldsLookup[fieldJoinOld.TargetField] : null;
                NewFieldJoin joinFieldNew = new NewFieldJoin() { SourceField = fieldJoinOld.SourceField, TargetField = targetField};

                relation.FieldJoins.Add(joinFieldNew);
            }

            return relation;
        }

        /// <summary>
        /// Clears the given field from each join's source or target but keeps the join, which then
        /// reads as an invalid link.
        /// </summary>
        public void RemoveFieldUsage(NewField field)
        {
            foreach (NewFieldJoin fieldJoin in FieldJoins)
            {
                fieldJoin.RemoveFieldUsage(field);
            }
        }
        #endregion

        #region Metadata
        public bool IsUsingField(NewField field)
        {
            return FieldJoins.Any(f => f.IsUsingField(field));
        }

        public List<NewFieldJoin> GetJoinsUsingField(NewField field)
        {
            return FieldJoins.Where(join => join.IsUsingField(field)).ToList();
        }

        /// <summary>
        /// Uses the first join that has a source field; returns -1 when none does, for example when
        /// there are no joins.
        /// </summary>
        public int GetSourceQueryIndex()
        {
            NewFieldJoin join = FieldJoins.FirstOrDefault(f => f.SourceField != null);
            if (join != null)
            {
                return join.SourceField.SourceQueryIndex;
            }

            return -1;
        }

        /// <summary>
        /// Notifies the client query directly because, once removed, the join no longer reaches the
        /// query through its back-reference.
        /// </summary>
        public void RemoveFieldJoin(NewFieldJoin fieldJoin)
        {
            FieldJoins.Remove(fieldJoin);
            if (Query != null && Query.ClientQuery != null)
            {
                Query.ClientQuery.OnRelationChanged();
            }
        }
        #endregion
    }

    public class NewFieldJoin : ViewModelBase
    {
        private LinkField _sourceField;
        private NewField _targetField;

        public LinkField SourceField
        {
            get
            {
                return _sourceField;
            }

            set
            {
                if (Set(() => SourceField, ref _sourceField, value))
                {
                    RaiseRelationChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing when the join is not yet attached to a relation, or the relation has no
        /// query or client query.
        /// </summary>
        private void RaiseRelationChanged()
        {
            if (Relation != null && Relation.Query != null && Relation.Query.ClientQuery != null)
            {
                Relation.Query.ClientQuery.OnRelationChanged();
            }
        }

        public NewField TargetField
        {
            get { return _targetField; }
            set
            {
                if (Set(() => TargetField, ref _targetField, value))
                {
                    RaiseRelationChanged();
                }
            }
        }

        public bool IsValidLink
        {
            get
            {
                return SourceField != null && TargetField != null;
            }
        }

        public NewRelation Relation { get; set; }

        /// <summary>
        /// Both sides are compared by reference.
        /// </summary>
        public bool IsUsingField(NewField field)
        {
            return ((SourceField != null && ReferenceEquals(SourceField.Field, field)) || ReferenceEquals(TargetField, field));
        }

        public void RemoveFieldUsage(NewField field)
        {
            // The source side uses NewField.IsEqual (same name, key and query instance), while the
            // target side uses reference equality.
            if (SourceField != null && SourceField.Field.IsEqual(field))
            {
                SourceField = null;
            }

            if (ReferenceEquals(TargetField, field))
            {
                TargetField = null;
            }
        }
    } // NewFieldJoin
} // NS
