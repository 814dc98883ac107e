/*
 * Backs the filter tab of an upload inspector. LoadQuery wraps each upload template's query in a
 * FilterServerGroup, with this object as both group callbacks, and the base class edits the
 * filters of all groups as one flat list. Filters are added and removed on the data source each
 * filter belongs to, not through the groups. Popups and add-more navigation go to the owning
 * inspector, and duplicating or deleting a query throws NotSupportedException. Deleting a data
 * source is routed through the inspector's upload query.
 */
using System;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Inspectors;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors
{
    public class UploadFilterInspectorViewModel : Atlas6.Controls.MVM.Inspectors.InspectorEditFieldsViewModelBase, IFilterServerGroupCallback, IServerGroupCallback
    {
        public UploadFilterInspectorViewModel(IAtlasController atlas, UploadInspectorViewModel inspector) : base(atlas, inspector,
            Atlas6.Controls.MVM.Inspectors.InspectorTab.Filter)
        {
            Inspector = inspector;
        }

        /// <summary>
        /// Private and set only in the constructor; the explicit callback members below read it.
        /// </summary>
        private UploadInspectorViewModel Inspector { get; set; }

        /// <summary>
        /// Filters are attached to the sample data source after it joins the query; the group is
        /// given no callbacks.
        /// </summary>
        public static UploadFilterInspectorViewModel Sample
        {
            get
            {
                try
                {
                    var vm = new UploadFilterInspectorViewModel(null, null);
                    NewDataSource dataSource;
                    List<NewField> fields;
                    List<NewFilter> filters;
                    NewField.CreateSamples(out dataSource, out fields, out filters);
                    var query = new NewQuery();
                    query.AddDataSource(dataSource);

                    foreach (var filter in filters)
                    {
                        dataSource.AddFilter(filter);
                    }

                    var s = new FilterServerGroup(query, null, null);

                    vm.Templates.Add(s);

                    return vm;
                }
                catch (Exception ex)
                {
                    // Rethrows with the original exception's full text, stack trace included, as
                    // the message.
                    throw new Exception(ex.ToString());
                }
            }
        }

        private readonly ObservableCollection<FilterServerGroup> _templates = new ObservableCollection<FilterServerGroup>();
        public ObservableCollection<FilterServerGroup> Templates
        {
            get
            {
                return _templates;
            }
        }

        public void LoadQuery(NewUploadQuery query)
        {
            // Cleared first so a reload replaces the groups instead of adding to them; a null
            // query leaves the tab empty.
            Templates.Clear();

            if (query != null)
            {
                for (int i = 0; i < query.UploadTemplates.Count; i++)
                {
                    // One group per template, in template order, with this passed for both
                    // callback parameters.
                    var f = new FilterServerGroup(query.UploadTemplates[i].Query, this, this);
                    Templates.Add(f);
                }
            }
        }

        private void AddFilter(NewFilter filter)
        {
            // Goes through the filter's own DataSource, so the filter must already reference one.
            filter.DataSource.AddFilter(filter);
        }

        protected override List<IEditField> GetEditFields()
        {
            // Collects the filters of every group, group by group.
            return Templates.SelectMany(s => s.Filters).Cast<IEditField>().ToList();
        }

        public void OnEditFilter(IEditField filterNode)
        {
            EditField(filterNode);
        }

        public void AddFilterFromAddMore(NewFilter filter)
        {
            AddFilter(filter);
        }

        public void RemoveFilter(NewFilter filter)
        {
            filter.DataSource.RemoveFilter(filter);
        }

        #region IFilterServerGroupCallback implementation
        Atlas6.Controls.MVM.Common.Navigation IServerGroupCallback.AddMoreNavigation
        {
            get { return Inspector.AddMoreNavigation; }
        }
        void IServerGroupCallback.ShowPopup(ShowDialogParameter parameter)
        {
            Inspector.ShowPopup(parameter);
        }
        void IServerGroupCallback.OnDuplicateQuery(NewQuery query)
        {
            throw new NotSupportedException("Duplicate query is not supported for Uploads");
        }
        void IServerGroupCallback.OnDeleteQuery(NewQuery query)
        {
            throw new NotSupportedException("Delete query is not supported for Uploads");
        }
        void IServerGroupCallback.OnDeleteDataSource(NewQuery query, NewDataSource dataSource)
        {
            // Finds the template whose query is the one passed in, compared with ==; if none
            // matches, nothing is deleted.
            var templateQuery = Inspector.UploadQuery.UploadTemplates.FirstOrDefault(item => item.Query == query);
            if (templateQuery != null)
            {
                // The deletion goes through the upload query together with its template, not
                // directly to the query.
                Inspector.UploadQuery.DeleteDataSource(templateQuery, dataSource);
            }
        }
        #endregion
    }
}
