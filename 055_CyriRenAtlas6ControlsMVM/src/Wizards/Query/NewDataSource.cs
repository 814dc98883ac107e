/*
 * View model for one data source in the query wizard. It carries labels, the join to a parent data
 * source, child data sources, fields and filters. A tree of these is copied with Duplicate and
 * turned into the metadata DataSource with BuildModel. Both walk from parent to child through a
 * shared lookup, so a parent must be handled before its children. The Key of a child is built from
 * its parent's Key, which makes every key in the tree depend on the chain of parents up to the
 * root.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewDataSource : ViewModelBase
    {
        #region Members
        private readonly ObservableCollection2<NewField> _fields = new ObservableCollection2<NewField>();
        private readonly ObservableCollection2<NewFilter> _filters = new ObservableCollection2<NewFilter>();
        /// <summary>
        /// Backing field for Label; its setter also notifies DisplayLabel.
        /// </summary>
        private string _label;

        public string Name { get; set; }

        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                Set(() => Label, ref _label, value);
                // DisplayLabel is derived from Label, so bindings to it are refreshed whenever
                // Label changes.
                RaisePropertyChanged(() => DisplayLabel);
            }
        }

        public string SystemLabel { get; set; }

        /// <summary>
        /// Picks the first non-empty of Label, then SystemLabel, then the name in brackets. For
        /// example, with no labels and Name "CustTrans" this returns "(CustTrans)".
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(Label))
                {
                    return Label;
                }

                if (!string.IsNullOrEmpty(SystemLabel))
                {
                    return SystemLabel;
                }

                return $"({Name})";
            }
        }

        public DataSourceType DsType { get; set; }

        /// <summary>
        /// True when the join goes through a named relation on the parent (ParentFieldName set)
        /// rather than a field-to-field match (RelatedFieldName also set). A root data source with
        /// neither name set is not a relation join.
        /// </summary>
        public bool IsRelationJoin
        {
            get
            {
                return !string.IsNullOrEmpty(ParentFieldName) && string.IsNullOrEmpty(RelatedFieldName);
            }
        }

        public NewDataSource ParentDataSource { get; set; }
        public string ParentFieldName { get; set; }
        public string RelatedFieldName { get; set; }
        public DataSourceJoinMode JoinMode { get; set; }
        public DataSourceFetchMode FetchMode { get; set; }

        /// <summary>
        /// Empty for a root data source. A relation join shows only the relation name. A field join
        /// shows both sides, for example "AccountNum = CustAccount".
        /// </summary>
        public string RelationToolTip
        {
            get
            {
                string relationName = string.Empty;
                if (ParentDataSource != null)
                {
                    if (IsRelationJoin)
                    {
                        relationName = ParentFieldName;
                    }
                    else
                    {
                        relationName = $"{ParentFieldName} = {RelatedFieldName}";
                    }
                }

                return relationName;
            }
        }

        /// <summary>
        /// A root key comes from the type and name alone. A child key is built from its parent's
        /// field key for ParentFieldName, and that in turn uses the parent's own Key, so the call
        /// recurses up to the root.
        /// </summary>
        public string Key
        {
            get
            {
                if (ParentDataSource != null)
                {
                    return Constants.CreateChildDataSourceKey(Constants.CreateFieldKey(ParentDataSource.Key, ParentFieldName), DsType, Name);
                }

                return Constants.CreateDataSourceKey(DsType, Name);
            }
        }

        public ObservableCollection2<NewField> Fields
        {
            get
            {
                return _fields;
            }
        }

        /// <summary>
        /// Child data sources joined to this one; Duplicate walks them recursively.
        /// </summary>
        public List<NewDataSource> ChildDataSources { get; set; }

        public ObservableCollection2<NewFilter> Filters
        {
            get
            {
                return _filters;
            }
        }

        public NewQuery Query { get; set; }

        public bool IsMissing { get; set; }

        public string RefersTo { get; set; }
        #endregion

        public NewDataSource()
        {
            this.ChildDataSources = new List<NewDataSource>();
        }

        /// <summary>
        /// Design-time helper that uses the same text for both the custom and the system label.
        /// </summary>
        public static NewDataSource CreateSample(string name, string label)
        {
            return new NewDataSource() { Name = name, Label = label, SystemLabel = label };
        }

        #region Queries
        /// <summary>
        /// Deep-copies this data source, its fields, filters and children, and records every copy
        /// in the shared lookup. Calling it again for a source already in the lookup returns the
        /// existing copy instead of a second one.
        /// </summary>
        public NewDataSource Duplicate(DuplicateLookup lookup)
        {
            if (lookup.DsLookup.ContainsKey(this))
            {
                return lookup.DsLookup[this];
            }

            NewDataSource dataSourceNew = new NewDataSource();

            dataSourceNew.Name = Name;
            dataSourceNew.Label = Label;
            dataSourceNew.SystemLabel = SystemLabel;
            dataSourceNew.DsType = DsType;

            // The parent must already be in DsLookup, so a tree has to be duplicated starting from
            // its root.
            if (ParentDataSource != null)
            {
                dataSourceNew.ParentDataSource = lookup.DsLookup[this.ParentDataSource];
            }

            dataSourceNew.ParentFieldName = ParentFieldName;
            dataSourceNew.RelatedFieldName = RelatedFieldName;
            dataSourceNew.JoinMode = JoinMode;
            dataSourceNew.FetchMode = FetchMode;
            dataSourceNew.IsMissing = IsMissing;
            dataSourceNew.RefersTo = RefersTo;

            // Registered before the children are copied, so each child's lookup of its parent
            // (this) succeeds when the recursion reaches it.
            lookup.DsLookup.Add(this, dataSourceNew);

            foreach (NewField field in Fields)
            {
                NewField fieldDup = field.Duplicate(dataSourceNew);
                dataSourceNew.Fields.Add(fieldDup);

                // Maps each old field to its copy so that NewRelation.Duplicate can later point
                // its join targets at the new fields.
                lookup.FieldsLookup.Add(field, fieldDup);
            }

            foreach (NewFilter filter in this.Filters)
            {
                NewFilter filterDup = filter.Duplicate(dataSourceNew);
                dataSourceNew.AddFilter(filterDup);
            }

            foreach (NewDataSource childDs in this.ChildDataSources)
            {
                NewDataSource childDup = childDs.Duplicate(lookup);
                dataSourceNew.ChildDataSources.Add(childDup);
            }

            return dataSourceNew;
        }

        #endregion

        #region Filters

        /// <summary>
        /// Filters are kept in the order they are added; duplicates are not checked.
        /// </summary>
        public void AddFilter(NewFilter filter)
        {
            Filters.Add(filter);
        }

        public void RemoveFilter(NewFilter filter)
        {
            Filters.Remove(filter);
        }

        /// <summary>
        /// Case-insensitive match on Name; returns null when no filter matches.
        /// </summary>
        public NewFilter GetFilter(string filterName)
        {
            return Filters.FirstOrDefault(item => item.Name.Equals(filterName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Looks up a field, not a filter, by case-insensitive Name; returns null when none
        /// matches.
        /// </summary>
        public NewField GetField(string filterName)
        {
            return Fields.FirstOrDefault(item => item.Name.Equals(filterName, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion

        #region Relations

        /// <summary>
        /// Creates a child joined through a relation: only ParentFieldName is set, so
        /// IsRelationJoin is true for it.
        /// </summary>
        public NewDataSource CreateRelationChild(string dsName, string dsLabel, DataSourceType dsType, string relationName)
        {
            return new NewDataSource() { Name = dsName, Label = dsLabel, SystemLabel = dsLabel, DsType = dsType, ParentDataSource = this, ParentFieldName = relationName };
        }

        /// <summary>
        /// Creates a child joined field-to-field: setting RelatedFieldName makes IsRelationJoin
        /// false and BuildModel use a field join.
        /// </summary>
        public NewDataSource CreateMainTableChild(string dsName, string dsLabel, DataSourceType dsType,
            string parentFieldName, string relatedFieldName)
        {
            return new NewDataSource()
            {
                Name = dsName, Label = dsLabel, SystemLabel = dsLabel, DsType = dsType,
                ParentDataSource = this, ParentFieldName = parentFieldName, RelatedFieldName = relatedFieldName
            };
        }
        #endregion

        #region Build

        /// <summary>
        /// Builds the view model from a metadata DataSource. The model label fills both Label and
        /// SystemLabel; parent, fields, filters and children are not read here.
        /// </summary>
        public static NewDataSource BuildFromModel(DataSource dataSource)
        {
            return new NewDataSource()
            {
                Name = dataSource.Name, Label = dataSource.Label, SystemLabel = dataSource.Label,
                DsType = dataSource.DataSourceType, JoinMode = dataSource.JoinMode, FetchMode = dataSource.FetchMode
            };
            }

            /// <summary>
            /// The dictionary must already map ParentDataSource to its built model, so callers
            /// build parents before children. The new child model is also added to its parent
            /// model's ChildDataSources under its own Key.
            /// </summary>
            public DataSource BuildModel(Dictionary<NewDataSource, DataSource> dataSourceLookupByViewModel)
            {
                DataSource dataSource;
                if (ParentDataSource == null)
                {
                    dataSource = DataSource.Create(DsType, Name, Label, -1);
                }
                else
                {
                    DataSource parentDataSource = dataSourceLookupByViewModel[ParentDataSource];
                    // A non-empty RelatedFieldName chooses a field join, otherwise a relation join
                    // through ParentFieldName, which matches the rule in IsRelationJoin.
                    if (!string.IsNullOrEmpty(RelatedFieldName))
                    {
                        dataSource = DataSource.CreateByFieldJoin(DsType, Name, ParentFieldName, parentDataSource, RelatedFieldName);
                    }
                    else
                    {
                        dataSource = DataSource.CreateByRelationJoin(DsType, Name, ParentFieldName, parentDataSource);
                    }

                    parentDataSource.ChildDataSources.Add(dataSource.Key, dataSource);
                }

                // The label, join mode, fetch mode and RefersTo are set after creation, so they
                // apply to root and child models in the same way.
                dataSource.RefersTo = RefersTo;
                dataSource.Label = Label;
                dataSource.JoinMode = JoinMode;
                dataSource.FetchMode = FetchMode;

                return dataSource;
            } // BuildModel

            /// <summary>
            /// Only the system label is filled from the entity; a null entity leaves everything
            /// unchanged.
            /// </summary>
            public void LoadDefaultFromEntity(Entity entity)
            {
                if (entity != null)
                {
                    SystemLabel = entity.GetLabel();
                }
            } 
        #endregion
    }
}
