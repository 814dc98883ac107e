/*
 * Static helpers that let the column formula view models load, export, save, list and delete saved
 * calculation queries through AtlasUserControlIO. They also provide extension methods that read or
 * rewrite a Query's calculated-field column, its visible-fields column and its data source tree.
 * The static constructor sets the saved-calculation file extension and file dialog filter, then
 * initializes the IO layer with the loaded user settings. A failure there is only logged, so the
 * type still initializes. Saved calculations are stored under the "SavedCalcTable" kind and split
 * into shared and non-shared lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using DataSource = CyriRen.Atlas40.AtlasCommon.Type.DataSource;
using FieldOutputField = CyriRen.Atlas40.AtlasCommon.Type.FieldOutputField;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel
{
    public static class ColumnFormulaHelper
    {
        static ColumnFormulaHelper()
        {
            try
            {
                // The extension is read first because the filter on the next line embeds it. For
                // example, an extension of "abc" gives "Saved calculations|*.abc".
                SavedCalculationExtension = AtlasUserControlIO.GetFileExtension("SavedCalcTable");                
                SavedCalculationFilter = string.Format("Saved calculations|*.{0}", SavedCalculationExtension);
                AtlasUserControlIO.Initialize(AtlasUserSettings.Load());
            }
            catch (Exception ex)
            {
                // The exception is swallowed. If the extension lookup threw,
                // SavedCalculationExtension and SavedCalculationFilter stay null.
                AtlasEventLog.Write(string.Format("ColumnFormulaHelper initialisation failed: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Loads by full path alone. GetSavedCalculations instead loads by file name, shared flag
        /// and connection.
        /// </summary>
        public static Query LoadCalculation(FileInfo queryFile)
        {
            return AtlasUserControlIO.LoadQuery(queryFile.FullName);
        }

        public static void ExportCalculation(Query query, string fullFilePath)
        {
            AtlasUserControlIO.SaveFile(fullFilePath, query);
        }

        /// <summary>
        /// Writes the connection name and its local and shared paths into the query's own
        /// DataConnection before saving, so those values are stored with it. This changes the view
        /// model's Query in place. The title becomes the saved name, and IsShared selects shared or
        /// local storage.
        /// </summary>
        public static void SaveCalculation(SavedQueryViewModel savedCalculation, DataConnection dataConnection)
        {
            savedCalculation.Query.DataConnection.Name = dataConnection.ConnectionName;
            savedCalculation.Query.DataConnection.Attributes["LocalPath"] = dataConnection.LocalCustomPath;
            savedCalculation.Query.DataConnection.Attributes["SharedPath"] = dataConnection.SharedPath;

            AtlasUserControlIO.SaveQuery(savedCalculation.Query, savedCalculation.Title, "SavedCalcTable", savedCalculation.IsShared, dataConnection);
        }

        /// <summary>
        /// A saved calculation is identified by file name and shared flag, the same pair
        /// SavedQueryViewModel.AreEqual compares.
        /// </summary>
        public static void DeleteCalculation(SavedQueryViewModel calculation, DataConnection connection)
        {
            string fileName = calculation.FileName;
            bool isShared = calculation.IsShared;

            AtlasUserControlIO.DeleteSavedQuery(fileName, isShared, connection);
        }

        /// <summary>
        /// First does a breadth-first walk from PrimaryDataSource through ChildDataSources. It then
        /// attaches any unreached data source under the collected one whose Key equals its
        /// ParentFieldDataSourceKey, and drops it if no such parent is found. This mutates the
        /// query's tree. Example: primary A has child B, and DataSources lists A, B and C, where
        /// C's parent key is B's key. The result is A, B, C, and B gains C as a child.
        /// </summary>
        public static IEnumerable<DataSource> GetQueryDataSources(this Query query)
        {
            List<DataSource> dataSources = query.DataSources.ToList();
            List<DataSource> dsForTable = new List<DataSource>();
            Queue<DataSource> dsQueue = new Queue<DataSource>();
            dsQueue.Enqueue(query.PrimaryDataSource);
            while (dsQueue.Count > 0)
            {
                DataSource ds = dsQueue.Dequeue();
                foreach (DataSource child in ds.ChildDataSources.Values)
                {
                    dsQueue.Enqueue(child);
                }
                // Duplicates are detected by Key, so a data source reached twice is kept once. Its
                // children are still enqueued every time it is dequeued.
                if (!dsForTable.Exists(xds => xds.Key.Equals(ds.Key)))
                {
                    dsForTable.Add(ds);
                }
            }

            // Runs in DataSources order. A data source is attached only if its parent is already
            // in dsForTable when it is checked, so a child listed before its unreached parent is
            // dropped.
            foreach (var ds in dataSources)
            {
                // This check uses DataSource's own equality, whereas the walk above compares Key.
                if (!dsForTable.Contains(ds))
                {
                    string parentKey = ds.ParentFieldDataSourceKey;
                    DataSource parent = dsForTable.Find(xds => xds.Key.Equals(parentKey));
                    if (parent != null)
                    {
                        // The ContainsKey guard avoids an exception from Dictionary.Add when the
                        // parent already lists this key.
                        if (!parent.ChildDataSources.ContainsKey(ds.Key))
                        {
                            parent.ChildDataSources.Add(ds.Key, ds);
                        }
                        dsForTable.Add(ds);
                    }
                }
            }
            
            return dsForTable;
        }

        /// <summary>
        /// Returns the first CalculatedField column, or null when the query has none.
        /// </summary>
        public static Column GetCalculationColumn(this Query query)
        {
            return query.Columns.Where(col => col.ColumnType == ColumnType.CalculatedField).FirstOrDefault();
        }

        /// <summary>
        /// The IO layer returns file names keyed by the shared flag. Each file is loaded and titled
        /// by its name without extension, so "Margin.abc" gives "Margin". Any exception stops the
        /// loop and is logged, and the calculations gathered so far are still returned.
        /// </summary>
        public static IEnumerable<SavedQueryViewModel> GetSavedCalculations(string dsName, DataConnection dataConnection)
        {
            List<SavedQueryViewModel> savedCalculations = new List<SavedQueryViewModel>();
            try
            {
                Dictionary<bool, List<string>> savedFileList = AtlasUserControlIO.GetSavedQueryFileList("SavedCalcTable", dsName, dataConnection);
                foreach (KeyValuePair<bool,List<string>> isSharedKp in savedFileList)
                {
                    bool isShared = isSharedKp.Key;
                    foreach (string fileName in isSharedKp.Value)
                    {
                        string title = Path.GetFileNameWithoutExtension(fileName);
                        Query query = AtlasUserControlIO.LoadQuery(fileName, isShared, dataConnection);
                        savedCalculations.Add(new SavedQueryViewModel(title, fileName, isShared, query));
                    }
                }                
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to retrieve saved column formulas: " + ex.Message, ex);
            }

            return savedCalculations;
        }

        /// <summary>
        /// Overwrites the text of the existing calculated column, or appends a new CalculatedField
        /// column first. Repeated calls therefore keep a single such column.
        /// </summary>
        public static void SetCalculation(this Query query, string calculation)
        {
            Column column = query.GetCalculationColumn();
            if (column == null)
            {
                column = new Column(ColumnType.CalculatedField, "", 0);
                query.Columns.Add(column);
            }
            column.Calculation = calculation;
        }

        /// <summary>
        /// Returns the column's live Fields list, so caller edits change the query. When there is
        /// no such column, the returned list is new and detached, and edits to it are not kept.
        /// </summary>
        public static List<FieldOutputField> GetVisibleFields(this Query query)
        {
            Column visibleFieldsColumn = query.Columns.Where(c => c.ColumnType == ColumnType.VisibleFields).FirstOrDefault();
            if (visibleFieldsColumn == null)
            {
                return new List<FieldOutputField>();
            }
            return visibleFieldsColumn.Fields;
        }

        /// <summary>
        /// Replaces the fields of the first visible-fields column, or appends a new one when the query has none.
        /// </summary>
        public static void SetVisibleFields(this Query query, IEnumerable<FieldOutputField> visibleFields)
        {
            // The input is copied first. If visibleFields were a lazy sequence over this column's
            // own Fields, the Clear below would empty it before it was read.
            List<FieldOutputField> newFields = visibleFields.ToList();
            Column visibleColumn = query.Columns.Where(c => c.ColumnType == ColumnType.VisibleFields).FirstOrDefault();
            if (visibleColumn == null)
            {
                visibleColumn = new Column(ColumnType.VisibleFields, "", 0);
                query.Columns.Add(visibleColumn);
            }
            else
            {
                visibleColumn.Fields.Clear();
            }
            foreach (FieldOutputField visibleField in newFields)
            {
                visibleColumn.Fields.Add(visibleField);  
            }
        }

        /// <summary>
        /// Goes depth-first, cleaning children before their parent. For each data source it clears
        /// OutputFields, then calls its own CleanDataSource with an empty list. A null argument
        /// does nothing.
        /// </summary>
        public static void CleanDataSource(DataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }
            foreach (DataSource child in dataSource.ChildDataSources.Values)
            {
                CleanDataSource(child);
            }

            dataSource.OutputFields.Clear();

            dataSource.CleanDataSource(new List<string>());
        }

        /// <summary>
        /// Set by the static constructor. These are public, writable fields.
        /// </summary>
        public static string SavedCalculationFilter;
        public static string SavedCalculationExtension;
    }
}
