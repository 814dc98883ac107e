/*
 * Static helpers shared by the stand-alone controls. They provide a lazily created service proxy
 * and a pass that copies labels and types from each table's AOT onto a query's fields. They also
 * provide lookups that turn query types and aggregations into localized label text. The static
 * constructor fills both label maps once, before any lookup can run.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using System.Windows;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class ClientHelper
    {
        private static ClientServiceResilientProxy _client;
        /// <summary>
        /// The proxy is created on first read with ClientService.Client(true). Assigning a value
        /// replaces it, and assigning null makes the next read create a new one.
        /// </summary>
        public static ClientServiceResilientProxy Client
        {
            get
            {
                if (_client == null)
                {
                    _client = ClientService.Client(true);
                }
                return _client;
            }
            set { _client = value; }
        }

        private static Dictionary<QueryType, string> QueryTypeLabel;
        private static Dictionary<Aggregation, string> AggregationLabel;

        static ClientHelper()
        {
            QueryTypeLabel = new Dictionary<QueryType, string>();
            AggregationLabel = new Dictionary<Aggregation, string>();
            InitQueryTypeLabels();
            InitAggregationLabel();
        }

        public static void ResolveLabelsAndTypes(Query query)
        {
            ResolveLabelsAndTypes(query, false);
        }

        /// <summary>
        /// For each data source, fetches the AOT by connection and data source name and takes the
        /// table label from it. It then overwrites Label and Type on every range field and output
        /// field with the values of the AOT field that has the same name.
        /// </summary>
        public static void ResolveLabelsAndTypes(Query query, bool isForceRefresh)
        {
            foreach (DataSource ds in query.DataSources)
            {
                AtlasCommon.AxType.Aot aot = Client.AotByName(query.DataConnection.Name, ds.Name);
                ds.Label = aot.Attributes["Label"];
                foreach (Field field in ds.RangeFields.Values)
                {
                    string fieldLabel = aot.Fields[field.Name].Attributes["Label"];
                    string fieldType = aot.Fields[field.Name].Attributes["Type"];
                    field.Attributes["Label"] = fieldLabel;
                    field.Attributes["Type"] = fieldType;
                }
                foreach (FieldOutputField field in ds.OutputFields.Values)
                {
                    string fieldLabel = aot.Fields[field.Name].Attributes["Label"];
                    string fieldType = aot.Fields[field.Name].Attributes["Type"];
                    field.Type = fieldType;
                    field.Label = fieldLabel;
                }
            }
        }
        
        /// <summary>
        /// Maps each listed query type to a label resource key; the key is resolved to text only
        /// when a label is requested.
        /// </summary>
        private static void InitQueryTypeLabels()
        {
            QueryTypeLabel[QueryType.all] = "@LBL44";
            QueryTypeLabel[QueryType.exists_join] = "@LBL84";
            QueryTypeLabel[QueryType.not_exists_join] = "@LBL142";
            QueryTypeLabel[QueryType.outer_join] = "@LBL225";
            QueryTypeLabel[QueryType.inner_join] = "@LBL40";
            QueryTypeLabel[QueryType.nested] = "@LBL1";
            QueryTypeLabel[QueryType.None] = "@LBL162";
            QueryTypeLabel[QueryType.minmax] = "@LBL353";
            QueryTypeLabel[QueryType.any] = "@LBL275";
            QueryTypeLabel[QueryType.Lookup] = "@LBL176";
            QueryTypeLabel[QueryType.exists] = "@LBL342";
            QueryTypeLabel[QueryType.not_exists] = "@LBL90";
            QueryTypeLabel[QueryType.multi_selection] = "@LBL103";
        }

        private static void InitAggregationLabel()
        {
            AggregationLabel[Aggregation.Count] = "@LBL156";
            AggregationLabel[Aggregation.Sum] = "@LBL211";
            AggregationLabel[Aggregation.Average] = "@LBL65";
            AggregationLabel[Aggregation.None] = "@LBL291";
        }

        /// <summary>
        /// A query type with no entry in the map yields an empty string.
        /// </summary>
        public static string GetQueryTypeLabel(QueryType queryType)
        {
            string label = "";
            if (QueryTypeLabel.ContainsKey(queryType))
            {
                label = AtlasLabelResource.GetLabel(QueryTypeLabel[queryType]);
            }
            return label;
        }

        /// <summary>
        /// An aggregation with no entry in the map yields the literal text AGGREGATION_LABEL
        /// instead of an empty string.
        /// </summary>
        public static string GetAggregationLabel(Aggregation label)
        {
            string aggregationLabel = "AGGREGATION_LABEL";
            if (AggregationLabel.ContainsKey(label))
            {
                aggregationLabel = AtlasLabelResource.GetLabel(AggregationLabel[label]);
            }
            return aggregationLabel;
        }
    }
}
