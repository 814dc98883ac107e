/*
 * Shows a balance snapshot for a dataview. Assigning a non-null Dataview, or the control becoming
 * visible while it holds one, rebuilds a snapshot query from the dataview and the host's selected
 * data connection. That query then receives the dataview's range values and is sent to the host
 * client's Balance call. The result fills the title, the data-source tree, a calculation node and
 * the formatted total. Setting Query wraps the query in a new dataview, so it runs through the
 * same refresh path.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;

using AtlasColumn = CyriRen.Atlas40.AtlasCommon.Type.Column;
using AtlasDataView = CyriRen.Atlas40.AtlasCommon.Type.Dataview;
using AtlasFieldString = CyriRen.Atlas40.AtlasCommon.Type.FieldString;
using AtlasQuery = CyriRen.Atlas40.AtlasCommon.Type.Query;
using UserControl = System.Windows.Controls.UserControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlDataviewBalance.xaml
    /// </summary>
    public partial class AtlasUserContentControlDataviewBalance : AtlasUserContentControlBase, IAtlasContentControlDataview
    {
        /// <summary>
        /// Source of every refresh. It stays null until the Dataview setter receives a non-null
        /// value, and both refresh triggers skip their work while it is null.
        /// </summary>
        private AtlasDataView _dataview;

        //string content from lable resources
        private string BALANCE_TITLE = ClientHelper.GetQueryTypeLabel(QueryType.Query);
        private string REPORT_BASED_ON = AtlasLabelResource.GetLabel("@LBL316");//Report based on
        private string SUMMATION_ON_FIELDS = AtlasLabelResource.GetLabel("@LBL125");//Summation on fields
        private string VALUE = AtlasLabelResource.GetLabel("@LBL169");//Value       

        /// <summary>
        /// The tree and label headers can only be set after InitializeComponent has created the
        /// named elements. _host is stored because every refresh reads its DataConnectionSelected
        /// and Client.
        /// </summary>
        public AtlasUserContentControlDataviewBalance(AtlasUserControlBase host)
        {
            ContentType = AtlasContentControlType.SnapshotDataview;

            InitializeComponent();
            _host = host;

            //Set data view contents with labels
            tviDataSource.Header = REPORT_BASED_ON;
            tviCalculation.Header = SUMMATION_ON_FIELDS;
            lblValue.Content = VALUE;
        }

        /// <summary>
        /// Data comparison when control is visible to ensure performance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires when the control hides as well as when it shows, so the
            // IsVisible check limits the costly balance call to the moment it becomes visible.
            if (this.IsVisible && _dataview != null)
            {
                DataviewContentRefresh();
            }
        }

        /// <summary>
        /// Each refresh replaces _query with a fresh snapshot query, discarding any query assigned
        /// through the Query setter. RunBalance runs before the null check and returns 0.0 for a
        /// null query; in that case nothing on screen is updated.
        /// </summary>
        private void DataviewContentRefresh()
        {
            // Create a snapshot query based on the dataview meta data
            _query = AtlasUserControlIO.GetSnapshotQuery(_dataview, _host.DataConnectionSelected);
            // RunBalance applies the dataview's range values to this same query before calling the
            // client. The total is kept both for the result label and for the single-field
            // calculation node.
            double result = RunBalance(_query);

            //At present there is only 1 balance mode
            if (_query != null)
            {
                //Update range fields on the primary data source
                for (int i = 0; i < _dataview.RangeFields.Length; i++)
                {
                    // RangeValues is read at the same index as RangeFields, so the two arrays are
                    // paired entry by entry.
                    string value = _dataview.RangeValues[i] as string;
                    var newRange = new AtlasFieldString(value, _query.PrimaryDataSource, _dataview.RangeFields[i]);
                    // A value starting with "=" is stored as a RefersTo formula, not a literal.
                    // For example, "=Total" goes to RefersTo, while "100" goes to Value.
                    if (value.StartsWith("="))
                    {
                        newRange.Attributes["RefersTo"] = value; //Formula
                    }
                    else
                    {
                        newRange.Value = value;
                    }

                    ((DataSource)_query.PrimaryDataSource).RangeFields[newRange.Key] = newRange;
                }

                // title
                var queryName = _query.Attributes[AtlasQueryAttributeName.Name];
                // Produces "<query type label>: <query name>".
                this.lblTitle.Content = string.Format("{0}: {1}", BALANCE_TITLE, queryName);

                //Update labels
                ClientHelper.ResolveLabelsAndTypes(_query);

                // Structure
                this.tviDataSource.ItemsSource = _query.DataSources;

                // Value
                PopulateCalculationNode(_query, result);

                // Balance calculation
                this.lblResult.Content = result.ToString("N02", Thread.CurrentThread.CurrentCulture);
            }
        }

        #region Populate Calculation Node

        /// <summary>
        /// Calculation and value of each field
        /// </summary>
        /// <param name="query"></param>
        /// <param name="totalBalance"></param>
        private void PopulateCalculationNode(AtlasQuery query, double totalBalance)
        {
            // Only the first calculated-field column is used. When there is none, an empty
            // BalanceCalculation is still bound.
            var column = GetCalculationColumn(query);
            BalanceCalculation calculationResult = new BalanceCalculation();

            if (column != null)
            {
                // no mixing of dimension and non-dimension
                bool hasDimension = column.Fields.Count > 1;
                string calculation;
                // A column with several fields gets a balance per field. A single-field column
                // reuses the total that was already computed, so it makes no further client call.
                if (hasDimension)
                {
                    // Populate the balance on each field
                    calculation = GetBalanceCalculation(query);
                    foreach (FieldOutputField field in column.Fields)
                    {
                        // Each per-field run works on a deep copy. Clearing the output fields and
                        // rewriting the calculation column therefore leaves the displayed query
                        // untouched. For a column with fields A and B, one copy outputs only A
                        // with calculation "A", and another outputs only B.
                        var tmpQuery = ObjectCopier.Clone(query);
                        tmpQuery.ClearAllOutputFields();
                        tmpQuery.GetDataSource(field.DataSourceKey).OutputFields.Add(field.Key, field);
                        var tmpColumn = GetCalculationColumn(tmpQuery);
                        tmpColumn.Calculation = field.Name;
                        tmpColumn.Fields.Clear();
                        tmpColumn.Fields.Add(field);
                        // This is one client balance call per field, on top of the call for the
                        // total. A column with three fields costs four calls in all.
                        double balance = RunBalance(tmpQuery);
                        var balanceValue = new BalanceValue(field, balance);
                        calculationResult.Balance.Add(balanceValue);
                    }
                }
                else
                {
                    // support synonyms
                    var name = column.Fields[0].Label;
                    // Note the swap: the text puts the field's Label first and its Name in
                    // parentheses. A field labelled "Amount" and named "AmountMST" shows "Amount
                    // (AmountMST)".
                    var label = column.Fields[0].Name;
                    var field = column.Fields[0];
                    calculation = string.Format("{0} ({1})", name, label);
                    var balanceValue = new BalanceValue(field, totalBalance);
                    calculationResult.Balance.Add(balanceValue);
                }

                //Calculation
                calculationResult.Calculation = calculation;
            }

            // A one-element array is always bound, so the tree shows exactly one calculation node,
            // even when no column was found.
            this.tviCalculation.ItemsSource = new BalanceCalculation[] { calculationResult };
        }

        /// <summary>
        /// Get Balance calculation
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        string GetBalanceCalculation(AtlasQuery query)
        {
            // Returns an empty string when the query has no calculated-field column.
            string result = string.Empty;
            var columnsCalcType = GetCalculationColumn(query);
            if (columnsCalcType != null)
            {
                result = columnsCalcType.Calculation;
            }
            return result;
        }

        /// <summary>
        /// Get Calculation column from query
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        AtlasColumn GetCalculationColumn(AtlasQuery query)
        {
            // Returns the first column whose type is CalculatedField, or null when there is none.
            // Both callers above check for null before using the column.
            return query.Columns.Find(column =>
            {
                return column.ColumnType.Equals(ColumnType.CalculatedField);
            });
        }

        #endregion

        /// <summary>
        /// Dataview in this control
        /// </summary>
        public AtlasDataView Dataview
        {
            get { return _dataview; }
            set
            {
                // A null dataview only hides the control; the previous dataview and query are
                // kept. A non-null dataview is stored and refreshed immediately.
                if (value == null)
                {
                    this.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.Visibility = Visibility.Visible;
                    this._dataview = value;
                    DataviewContentRefresh();
                }
            }
        }

        /// <summary>
        /// Run balance for this query
        /// </summary>
        private double RunBalance(AtlasQuery query)
        {
            double result = 0.0;
            // Returns 0.0 without calling the client when there is no query or no dataview.
            if (query != null && this.Dataview != null)
            {
                //Apply range field values
                for (int i = 0; i < _dataview.RangeFields.Length; i++)
                {
                    string value = this.Dataview.RangeValues[i] as string;
                    var newRange = new AtlasFieldString(value, query.PrimaryDataSource, this.Dataview.RangeFields[i]);
                    // Only a range value that starts with "=" is stored as RefersTo; others are
                    // stored as the value.
                    if (value.StartsWith("="))
                    {
                        newRange.Attributes["RefersTo"] = value; //Formula
                    }
                    else
                    {
                        newRange.Value = value;
                    }
                    ((DataSource)query.PrimaryDataSource).RangeFields[newRange.Key] = newRange;
                }
                
                //Get all AOTs in query
                var allowedFields =
                    new Dictionary<string, CyriRen.Atlas40.AtlasCommon.AxType.Aot>();
                foreach (var dataSource in query.DataSources)
                {
                    allowedFields.Add(dataSource.Name,
                        _host.Client.AotByName(query.DataConnection.Name,
                            ((DataSource)dataSource).Name));
                }
                
                List<AtlasFieldString> fieldStringCollection;
                string companyField;
                // An empty company field gives the "=dataAreaId" parameter alternative. A missing
                // attribute leaves it unset.
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.QueryCompanyField, out companyField) && companyField == "") 
                    query.Attributes[AtlasQueryAttributeName.QueryCompanyParameterAlternative] = "=dataAreaId";

                // Attribute references are resolved before range references, both after the
                // company parameter alternative above has been set and before the balance call.
                ClientUtility.ResolveAttributeReference(query, true);
                ClientUtility.ResolveRangeReference(query, true, out fieldStringCollection,
                    _host.Client.FieldNameToLabel);
                //Balance
                result = _host.Client.Balance(query);
            }
            return result;
        }

        #region Implementation of IAtlasContentControlBase

        /// <summary>
        /// Query in this control
        /// </summary>
        public AtlasQuery Query
        {
            get
            {
                return _query;
            }
            // The query assigned here is replaced right away. The new dataview triggers a refresh,
            // which rebuilds _query as a snapshot query, so the getter can return a different
            // object than the one set.
            set
            {
                _query = value;
                //Set dataview
                this.Dataview = new AtlasDataView(_query);
            } 
        }
        #endregion
    }
}
