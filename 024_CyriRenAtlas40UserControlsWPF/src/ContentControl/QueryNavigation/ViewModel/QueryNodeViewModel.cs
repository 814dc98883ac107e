/*
 * Tree node for the query navigation view that carries the Query it represents, alongside the
 * label and document content passed to the base node.
 */
using System;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.QueryNavigation.ViewModel
{
    /// <summary>
    /// classe node
    /// </summary>
    public class QueryNodeViewModel : DocumentContentNodeViewModel
    {
        public Query Query { get; set; }

        public QueryNodeViewModel(String label, Query query, DocumentContent content)
            : base(label, content)
        {
            Query = query;
            Label = label;
        }
    }
}
