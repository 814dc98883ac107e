/*
 * Backs the links tab of the inspector. LoadQuery attaches to a NewClientQuery and builds one
 * LinkBuilderViewModel for each sub-query that has a Relation, and validation, validity and the
 * visualisation all read from that query. Weak event handlers keep things in step: a change to the
 * query's output fields rebuilds every builder, and a change to the query's AreLinksValid
 * re-raises this model's AreLinksValid. Query stays null until LoadQuery runs.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Wizards;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using CyriRen.Atlas6.Contracts;
using System.ComponentModel;
using System.Collections.Specialized;
using CyriRen.Atlas6.Controls.MVM.LinkVisualisation;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public class LinkInspectorViewModel : ViewModelBase, IInspectorTabValidation, ILinkVisualisationCallback
    {
        private readonly ObservableCollection<LinkBuilderViewModel> _links = new ObservableCollection<LinkBuilderViewModel>();
        public LinkInspectorViewModel(InspectorViewModel inspector, IAtlasController atlas)
        {
            Inspector = inspector;
            Atlas = atlas;
            
            // Validation calls InnerValidate when it runs, so the issues come from whichever query
            // is loaded at that moment.
            Validation = new InspectorValidation(InnerValidate);
        }

        InspectorViewModel Inspector { get; set; }
        public IAtlasController Atlas { get; set; }

        public override void Cleanup()
        {
            // Detaches the weak handlers from the previous query; on the first load Query is still
            // null, so nothing is removed.
            if (Query != null)
            {
                CollectionChangedEventManager.RemoveHandler(Query.OutputFields, OnOutputFieldsChanged);
                PropertyChangedEventManager.RemoveHandler(Query, OnLinksValidityChanged, GetPropertyName(() => Query.AreLinksValid));
            }
        }

        public bool HasLinks
        {
            get { return Links.Count > 0; }
        }

        public string Title
        {
            get
            {
                return AtlasLabel.Instance.Links;
            }
        }

        private List<string> InnerValidate()
        {
            try
            {
                // If the check throws, for example because no query is loaded yet, the tab reports
                // no issues instead of failing.
                return NewQueryValidation.CheckLinkIssues(Query, Atlas);
            }
            catch (Exception)
            {
                //do nothing if failed
                return new List<string>();
            }
        }

        public InspectorValidation Validation { get; }

        private void OnOutputFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RebuildLinks(Query);
        }

        public NewClientQuery Query { get; private set; }
        public ObservableCollection<LinkBuilderViewModel> Links
        {
            get { return _links; }
        }

        public bool AreLinksValid
        {
            // All returns true when Links is empty, so a query with no related sub-queries counts
            // as valid.
            get { return Links.All(link => link.AreLinksValid); }
        }

        public void LoadQuery(NewClientQuery query)
        {
            // Cleanup runs first so that handlers attached to a previously loaded query stop
            // firing for it.
            Cleanup();

            Query = query;

            PropertyChangedEventManager.AddHandler(Query, OnLinksValidityChanged, GetPropertyName(() => Query.AreLinksValid));
            CollectionChangedEventManager.AddHandler(Query.OutputFields, OnOutputFieldsChanged);
            RebuildLinks(query);

            RaisePropertyChanged(() => AreLinksValid);
            RaisePropertyChanged(() => HasLinks);
        }

        private void OnLinksValidityChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => AreLinksValid);
        }

        private void RebuildLinks(NewClientQuery query)
        {
            // Link fields are collected once, and each builder then receives only the fields whose
            // Query is not its own target sub-query.
            List<LinkField> allLinks = query.GetLinkFields().ToList();

            Links.Clear();

            // DisplayIndex is the one-based position in Queries, and skipped sub-queries still use
            // up a number: for Queries [A without Relation, B, C], B gets 2 and C gets 3.
            for (int i = 0; i < query.Queries.Count; i++)
            {
                NewQuery targetQuery = query.Queries[i];

                if (targetQuery.Relation == null)
                {
                    continue;
                }

                IEnumerable<LinkField> targetLinks = allLinks.Where(link => link.Query != targetQuery);

                var linkBuilder = new LinkBuilderViewModel(Atlas, targetLinks.ToList(), targetQuery);
                linkBuilder.DisplayIndex = i + 1;

                Links.Add(linkBuilder);

                foreach (var link in Links)
                {
                    // Any property change on a builder raises change notification on this view
                    // model, so bindings to AreLinksValid and the other properties refresh.
                    PropertyChangedEventManager.AddHandler(link, (a, b) =>
                    {
                        RaisePropertyChanged("");
                    }, string.Empty);
                }
            }

            RaisePropertyChanged(() => AreLinksValid);
        }

        public RelayCommand ShowVisualisationCommand
        {
            get
            {

                return new RelayCommand(() =>
                {
                    try
                    {
                        // The window receives this view model as its ILinkVisualisationCallback,
                        // and any failure while building or showing it is reported through Atlas
                        // instead of propagating.
                        var parameter = ShowDialogParameter.CreateWindow(new LinkVisualisationViewModel(Atlas, Query, this))
                                      .SetSize(800, 600)
                                      .SetMaxSize()
                                      .SetTitle("Query Visualisation");

                        Inspector.ShowPopup(parameter);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to show visualisation", ex);
                    }
                });
            }
        }

        public List<LinkBuilderViewModel> GetLinkBuilders()
        {
            // ToList returns a separate list, so callers can change it without touching Links.
            return Links.ToList();
        }
    }
}
