using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Runtime.Serialization.Formatters.Binary;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public static class AtlasUserControlIO
    {
        public enum SavedQueryLocation { Local, Shared };

        public delegate Query GetSnapshotQueryDelegate(Dataview query, DataConnection dataConnection);
        public delegate Dictionary<Dataview.SnapshotLocation, List<Query>> GetSnapShotQueryListDelegate();
        public delegate QueryResult GetSnapshotDataDelegate(Dataview dataview, Query query);
        /// <summary>
        /// This is a delegate function that will call the ReportViewer control to regenerate the snapshot for the given data view
        /// </summary>
        public static GetSnapshotQueryDelegate GetSnapshotQuery { get; set; }
        /// <summary>
        /// This is a call back delegate. It is will be assigned as a delegate to the ReportViewer control. The ReportViewer will call this to get the list of
        /// queries used to generate each snapshot in the report documents
        /// </summary>
        public static GetSnapShotQueryListDelegate GetSnapShotQueriesInDocument { get; set; }
        /// <summary>
        /// Get the Snapshot data base on dataview and query
        /// </summary>
        public static GetSnapshotDataDelegate GetSnapshotData { get; set; }

        const string BatchDirName = "BatchTasks";
        const string SavedQueriesDirName = "SavedQueries";
        const string AtlasExtension = "Atlas4";

        /// <summary>
        /// Save filters extension key
        /// </summary>
        public const string FiltersExtKey = "SavedFilters";
        /// <summary>
        /// Save balance formula extension key
        /// </summary>
        public const string BalanceFormulaExtKey = "SavedCalcBalance";
        /// <summary>
        /// Save column formula extension key
        /// </summary>
        public const string ColumnFormulaExtKey = "SavedCalcTable";
        /// <summary>
        /// Save batch task extension key
        /// </summary>
        public const string BatchTaskExtKey = "BatchTaskKey";


        /// <summary>
        /// map of siginificant object type/file extension pairs
        /// </summary>
        static readonly Dictionary<string, string> _typeExtensionMap =
             new Dictionary<string, string>
             {
                { QueryType.Balance.ToString(), string.Format("{0}{1}", AtlasExtension, "Balance") },
                { QueryType.Table.ToString(), string.Format("{0}{1}", AtlasExtension, "Table") },
                 { QueryType.ReportList.ToString(), string.Format("{0}{1}", AtlasExtension, "List") },
                { QueryType.ReportSummary.ToString(), string.Format("{0}{1}", AtlasExtension, "Summary") },
                { QueryType.Lookup.ToString(), string.Format("{0}{1}", AtlasExtension, "Lookup") },
                 { QueryType.CrossTab.ToString(), string.Format("{0}{1}", AtlasExtension, "CrossTab") },
                { QueryType.PivotTable.ToString(), string.Format("{0}{1}", AtlasExtension, "Pivot") },
                 { QueryType.Cache.ToString(), string.Format("{0}{1}", AtlasExtension, "Cache") },
                 { QueryType.TopN.ToString(), string.Format("{0}{1}", AtlasExtension, "TopN") },
                 { QueryType.SumBalance.ToString(), string.Format("{0}{1}", AtlasExtension, QueryType.SumBalance) },
                 { QueryType.SumMovement.ToString(), string.Format("{0}{1}", AtlasExtension, QueryType.SumMovement) },
                 { QueryType.MissingRecords.ToString(), string.Format("{0}{1}", AtlasExtension, QueryType.MissingRecords) },
                 { QueryType.AGE.ToString(), string.Format("{0}{1}", AtlasExtension, QueryType.AGE) },
                 { QueryType.JournalUpload.ToString(), string.Format("{0}{1}", AtlasExtension, "Journal") },
                 { AtlasContentControlType.Snapshot.ToString(),  string.Format("{0}{1}", AtlasExtension, "Snapshot") },
                 { FiltersExtKey, string.Format("{0}{1}", AtlasExtension, "Filter") },
                 { BalanceFormulaExtKey, string.Format("{0}{1}", AtlasExtension, "CaclBalance") },
                 { ColumnFormulaExtKey, string.Format("{0}{1}", AtlasExtension, "CaclTable") },
                 { BatchTaskExtKey, string.Format("{0}{1}", AtlasExtension, "Batch") },
             };


        private static AtlasUserSettings _userSettings;
        //string serialization and deserialization for saving and restoring queries
        private static bool SerializeObject(Stream stream, object obj)
        {
            bool result = false;
            if (stream != null)
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Initializes this class with the user's settings file. This function must be called when loading Atlas
        /// </summary>
        /// <param name="userSettings">Atlas user settings</param>
        public static void Initialize(AtlasUserSettings userSettings)
        {
            _userSettings = userSettings;
            if (!AtlasFile.DirectoryExists(SavedQueriesDirName))
            {
                AtlasFile.CreateDirectory(SavedQueriesDirName);
            }
        }


        private static Query DeserializeQuery(Stream stream)
        {
            Query query = null;
            if (stream != null)
            {
                BinaryFormatter formatter = new BinaryFormatter { Binder = new AtlasTypeBinder() };
                query = formatter.Deserialize(stream) as Query;
            }
            return query;
        }

        #region Private functions
        /// <summary>
        /// Open a read stream to the specified file.
        /// If isUseAtlasStream is true, open a read stream of the specified filename
        /// by given lower level plugin(if exist).
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="isUseAtlasStream"></param>
        /// <returns></returns>
        private static Stream OpenReadStream(string filename, bool isUseAtlasStream)
        {
            Stream stream = null;
            if (isUseAtlasStream)
            {
                if (AtlasFile.FileExists(filename))
                {
                    stream = AtlasFile.OpenStream(filename, FileMode.Open, FileAccess.Read);
                }
            }
            else
            {
                stream = OpenReadStream(filename);
            }
            return stream;
        }

        /// <summary>
        /// Open a read stream to the specified file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static Stream OpenReadStream(string filename)
        {
            Stream stream = null;
            if (File.Exists(filename))
            {
                stream = File.OpenRead(filename);
            }
            return stream;
        }

        /// <summary>
        /// Open a write stream to the specified file.
        /// If the given isUseAtlasStream is true, a call will be
        /// made to AtlasFile to determine if the file exist via lower level plugins(if they exist)
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isUseAtlasStream"></param>
        /// <returns></returns>
        private static Stream OpenWriteStream(string fileName, bool isUseAtlasStream)
        {
            Stream stream = null;
            try
            {
                if (!isUseAtlasStream)
                {
                    stream = OpenWriteStream(fileName);
                }
                else
                {
                    bool fileExist = AtlasFile.FileExists(fileName);
                    if (fileExist)
                    {
                        if (GetOverwriteConfirmation(fileName))
                        {
                            AtlasFile.Delete(fileName);
                            stream = AtlasFile.OpenStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        }
                    }
                    else
                    {
                        stream = AtlasFile.OpenStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Failed to open stream to save batch task", e);
                ShowErrorMessage(e.Message);
                stream = null;
            }
            return stream;
        }

        /// <summary>
        /// Open a write stream to the specifed file on disk.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static Stream OpenWriteStream(string fileName)
        {
            Stream stream = null;
            //check the existance of directory
            FileInfo fileInfo = new FileInfo(fileName);
            DirectoryInfo dir = fileInfo.Directory;
            if (!dir.Exists)
            {
                dir.Create();
            }

            //file exists
            if (fileInfo.Exists)
            {
                if (GetOverwriteConfirmation(fileName))
                {
                    fileInfo.Delete();
                    stream = File.OpenWrite(fileName);
                }
            }
            else
            {
                stream = File.OpenWrite(fileName);
            }
            return stream;
        }

        /// <summary>
        /// Delete a specified file by given lower level plugin for Atlas file system(if exist).
        /// If the given isUseAtlasStream is false., this will call the standard deletion function to delete the specified file 
        /// </summary>
        /// <param name="fileName">File name to be deleted</param>
        /// <param name="isUseAtlasStream">Indicating if the given fileName is of form
        /// that should be passed on a lower level plugin for Atlas</param>
        private static void DeleteFile(string fileName, bool isUseAtlasStream)
        {
            if (isUseAtlasStream)
            {
                AtlasFile.Delete(fileName);
            }
            else
            {
                DeleteFile(fileName);
            }
        }

        /// <summary>
        /// Get the full path of the batch task directory for the given data source
        /// </summary>
        /// <param name="isShared"></param>
        /// <param name="batchDirSavePath"></param>
        /// <returns></returns>
        private static DirectoryInfo GetSavedBatchTaskDirectory(bool isShared, out string batchDirSavePath)
        {
            batchDirSavePath = Path.Combine(SavedQueriesDirName, BatchDirName, isShared ? "Shared" : "Private");
            return AtlasFile.GetDirectory(batchDirSavePath);
        }

        private static bool GetOverwriteConfirmation(string fileName)
        {
            string message = AtlasLabelResource.GetLabel("@LBL205");
            string captionCommon = AtlasLabelResource.GetLabel("@LBL183");
            return MessageBox.Show(message.Replace("%1", string.Format("'{0}'", fileName)), captionCommon, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private static void ShowErrorMessage(string message)
        {
            MessageBox.Show(message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Get the full path of the saved queries directory according to the specification and given data connection
        /// </summary>
        /// <param name="isShared"></param>
        /// <param name="connection"></param>
        /// <param name="saveQueriesDirPath"></param>
        /// <returns></returns>
        private static bool GetAtlasSaveDirectory(bool isShared, DataConnection connection, out string saveQueriesDirPath)
        {
            bool result = false;
            if (isShared)
            {
                //The [Shared] is not specified in Atlas40.config
                if (string.IsNullOrEmpty(connection.SharedPath))
                {
                    result = true;
                    saveQueriesDirPath = SavedQueriesDirName;
                }
                else
                {
                    result = false;
                    saveQueriesDirPath = Path.Combine(connection.SharedPath, SavedQueriesDirName);
                }
            }
            else
            {
                //The [Local] is not specified in Atlas40.config
                if (string.IsNullOrEmpty(connection.LocalCustomPath))
                {
                    result = true;
                    saveQueriesDirPath = SavedQueriesDirName;
                }
                else
                {
                    result = false;
                    saveQueriesDirPath = Path.Combine(connection.LocalCustomPath, SavedQueriesDirName);
                }
            }
            return result;
        }

        /// <summary>
        /// Search for the files with the specific extensions in the specific folder as well as its subfolders.
        /// </summary>
        /// <param name="dirPath">The relative directory path</param>
        /// <param name="dir">The directory info.</param>
        /// <param name="fileExtension">The extension of the target file.</param>
        /// <returns></returns>
        private static List<string> GetFilesRecursive(string dirPath, DirectoryInfo dir, string fileExtension)
        {
            List<string> files = new List<string>();
            dirPath = dirPath ?? string.Empty;
            if (dir != null && dir.Exists)
            {
                string searchPattern = string.Format("*.{0}", fileExtension);
                try
                {
                    files.AddRange(dir.GetFiles(searchPattern, SearchOption.TopDirectoryOnly).Select(file => Path.Combine(dirPath, file.Name)));
                }
                catch (Exception err)
                {
                    AtlasEventLog.Write(string.Format("Failed to search for files ({0}) in {1}: {2}", searchPattern, dir.FullName, err.Message), err);
                    //do nothing, return original
                }
                try
                {
                    //get files from sub directory
                    foreach (DirectoryInfo subDir in dir.GetDirectories())
                    {
                        files.AddRange(GetFilesRecursive(Path.Combine(dirPath, subDir.Name), subDir, fileExtension));
                    }
                }
                catch (Exception err)
                {
                    AtlasEventLog.Write(string.Format("Failed to search for files ({0}) in sub directories of {1}: {2}", searchPattern, dir.FullName, err.Message), err);
                }
            }
            return files;
        }

	    #endregion Private methods

        private static string GetValidFilename(string nameIn)
        {
            StringBuilder sb = new StringBuilder();

            char[] nameChars = nameIn.ToCharArray();
            char[] invalidChars = Path.GetInvalidFileNameChars();

            for (int i = 0; i < nameChars.Length; i++)
            {
                string strTmp = nameIn.Substring(i, 1);

                foreach (char c in invalidChars)
                {
                    if (nameChars[i].Equals(c))
                    {
                        strTmp = "~";
                        break;
                    }

                }
                sb.Append(strTmp);
            }
            return sb.ToString();
        }

        #region BatchTask

        /// <summary>
        /// Loads a list of batch tasks.
        /// </summary>
        /// <remarks>
        /// Checks for tasks saved as public or private.
        /// </remarks>
        public static List<KeyValuePair<AtlasSavedQuery, BatchTask>> LoadBatchTasks(
            ClientServiceResilientProxy client, TaskParameter taskParameter)
        {
            List<KeyValuePair<AtlasSavedQuery, BatchTask>> batchTasks = new List<KeyValuePair<AtlasSavedQuery, BatchTask>>();
            try
            {
                //get all files search fromt the private and shared directories
                foreach (KeyValuePair<bool, List<AtlasSavedQuery>> pair in GetSavedBatchTaskList(client))
                {
                    bool isShared = pair.Key;
                    List<AtlasSavedQuery> batchTasksList = pair.Value;
                    string batchDir;
                    GetSavedBatchTaskDirectory(isShared, out batchDir);
                    foreach (AtlasSavedQuery batchTaskListItem in batchTasksList)
                    {
                        //get the full path of the file
                        try
                        {
                            string fileName = Path.Combine(batchDir, batchTaskListItem.QueryName);
                            //get the the batch task info from stream
                            using (Stream stream = OpenReadStream(fileName, true))
                            {
                                if (stream != null)
                                {
                                    BatchTaskDetails batchTaskDetails = Task.LoadFromStream(stream, taskParameter) as BatchTaskDetails;
                                    if (batchTaskDetails != null)
                                    {
                                        BatchTask batchTask = new BatchTask(batchTaskDetails);
                                        batchTask.SavedInfo = batchTaskListItem;
                                        batchTasks.Add(new KeyValuePair<AtlasSavedQuery, BatchTask>(batchTaskListItem, batchTask));
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            AtlasEventLog.Write(string.Format("Failed to load saved batch '{0}': {1}", batchTaskListItem, err.Message));
                            continue;
                        }
                    }

                }


            }
            catch (Exception err)
            {
                AtlasEventLog.Write("Unexpected error when calling AtlasUserControlIO.LoadBatchTasks", err);
            }
            return batchTasks;
        }

        public static Dictionary<bool, List<AtlasSavedQuery>> GetSavedBatchTaskList(ClientServiceResilientProxy client)
        {
            Dictionary<bool, List<AtlasSavedQuery>> files = new Dictionary<bool, List<AtlasSavedQuery>>();
            try
            {
                List<AtlasSavedQuery> privateList = new List<AtlasSavedQuery>();
                List<AtlasSavedQuery> sharedList = new List<AtlasSavedQuery>();
                files.Add(false, privateList);
                files.Add(true, sharedList);

                #region Search for files in the local directory

                string fileExtension = GetFileExtension(BatchTaskExtKey);
                string filePath;
                //Task directory
                DirectoryInfo dir = GetSavedBatchTaskDirectory(false, out filePath);
                //Queries in the private directory

                privateList.AddRange(GetFilesRecursive(string.Empty, dir, fileExtension).Select(file => new AtlasSavedQuery(file, false, QueryType.None)));

                #endregion Search for files in the local directory

                #region Search for files in the Shared directory

                string sharedPath;
                DirectoryInfo sharedDir = GetSavedBatchTaskDirectory(true, out sharedPath);
                if (sharedDir != null && sharedDir.Exists)
                {

                    sharedList.AddRange(GetFilesRecursive(string.Empty, sharedDir, fileExtension).Select(file => new AtlasSavedQuery(file, true, QueryType.None)));

                }
                #endregion
            }
            catch (Exception err)
            {
                AtlasEventLog.Write(err);
            }
            return files;
        }

        /// <summary>
        /// Save a batch task.
        /// </summary>
        public static bool SaveBatchTask(BatchTask batchTask, bool isShared, string fileName, TaskParameter taskParameter)
        {
            bool result = true;
            try
            {
                BatchTask batchTaskClone = ObjectCopier.Clone(batchTask);

                string saveDir;
                GetSavedBatchTaskDirectory(isShared, out saveDir);
                string filePathName = Path.Combine(saveDir, string.Format("{0}.{1}", fileName, GetFileExtension(BatchTaskExtKey)));
                using (Stream fs = OpenWriteStream(filePathName, true))
                {
                    if (fs != null)
                    {
                        try
                        {
                            batchTaskClone.ExportToStream(fs, taskParameter);
                        }
                        catch (Exception err)
                        {
                            AtlasEventLog.Write("Failed to save batch task", err);
                            ShowErrorMessage(err.Message);
                            result = false;
                        }

                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception err)
            {
                result = false;
                AtlasEventLog.Write(string.Format("Unexpected error when calling SaveBatchTask: {0}", err.Message), err);
            }
            return result;
        }

        /// <summary>
        /// Delete a saved batch task from disk if exist.
        /// </summary>
        /// <param name="batchName"></param>
        public static void DeleteBatchTask(string batchName, bool isShared)
        {
            try
            {
                string filePathName = null;
                if (!string.IsNullOrEmpty(batchName))
                {
                    //Private batch task directory
                    string batchDir;
                    GetSavedBatchTaskDirectory(isShared, out batchDir);

                    string fileName = batchName;
                    string extension = GetFileExtension(BatchTaskExtKey);

                    //Find out if incoming file name that we need to delete contains an extension
                    if (Path.HasExtension(batchName))
                    {
                        string inExt = Path.GetExtension(batchName);

                        //Validates if incoming file name extension is already what we are expecting
                        if (!extension.Equals(inExt))
                            fileName = Path.ChangeExtension(batchName, extension);
                    }
                    else
                    {
                        fileName = Path.ChangeExtension(batchName, extension);
                    }

                    //Build physical full file path
                    filePathName = Path.Combine(batchDir, fileName);
                }
                else
                {
                    AtlasEventLog.Write(new Exception("The given batch name is empty/null."));
                }

                //Use the global delete
                DeleteFile(filePathName, true);
            }
            catch (Exception err)
            {
                AtlasEventLog.Write("Unexpected exception when calling DeleteBatchTask", err);
            }
        }
        #endregion Batch task

        #region Public specific Queries/Filters

        /// <summary>
        /// Save the query to the Atlas directory as specified in the Atlas40.config file. If Public subdirectory is not specifed, save the query to
        /// the Atlas root. If local subdirectory is not specified, save the query to Local folder in Atlas root.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="fileName">File name to save query to</param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static bool SaveQuery(Query query, string fileName, string extensionKey, bool isShared, DataConnection connection)
        {
            bool fSaved = false;
            if (connection == null)
            {
                throw new NullReferenceException(string.Format("Unable to save query (Data connection: {0})", query.DataConnection.Name));
            }

            Query newQuery = ObjectCopier.Clone(query);

            if (!newQuery.Attributes.ContainsKey(AtlasQueryAttributeName.SnapshotSourceName))
            {
                newQuery.Attributes[AtlasQueryAttributeName.SnapshotSourceName] = Guid.NewGuid().ToString();
            }

            if (!newQuery.OutputObjects.Count.Equals(0))
            {
                newQuery.OutputObjects = new List<string>();
            }

            foreach (Column c in newQuery.Columns)
            {
                c.ColumnFormat.Clear();
            }

            string dataSource = newQuery.PrimaryDataSource.Name;

            if (newQuery.QueryType.Equals(QueryType.JournalUpload) && newQuery.JournalHeaderDataSource != null)
            {
                dataSource = newQuery.JournalHeaderDataSource.Name;
            }

            string path;
            bool usePluginStream = GetAtlasSaveDirectory(isShared, connection, out path);
            string extension = GetFileExtension(extensionKey);
            string validFieldName = GetValidFilename(fileName);
            string filepath = Path.Combine(path, dataSource, string.Format("{0}.{1}", validFieldName, extension));
            try
            {
                using (Stream fsWriteStream = OpenWriteStream(filepath, usePluginStream))
                {
                    if (fsWriteStream != null)
                    {
                        fSaved = SerializeObject(fsWriteStream, newQuery);
                    }
                }
            }
            catch (Exception err)
            {
                AtlasEventLog.Write("Failed to save object in AtlasUserControlIO:SaveQuery()", err);
                throw;
            }
            return fSaved;
        }

        /// <summary>
        /// Load query from Local Directory or Public path
        /// </summary>
        /// <params name="filename">File name of query to retrieve</param>
        /// <params name = "connection">The connection for the paths;</params>
        /// <returns>A cloned query object</returns>
        public static Query LoadQuery(string fileName, bool isShared, DataConnection dataConnection)
        {
            Query query = null;

            try
            {
                string path;
                bool usePluginStream = GetAtlasSaveDirectory(isShared, dataConnection, out path);
                string filepath = Path.Combine(path, fileName);
                using (Stream fs = OpenReadStream(filepath, usePluginStream))
                {
                    query = DeserializeQuery(fs);
                }
            }
            catch (Exception err)
            {
                AtlasEventLog.Write("Error retrieving local query in AtlasUserControlIO:LoadQuery()", err);
                throw;
            }
            if (query != null)
            {
                //Attach the dataconnection. We want to keep a minimal size for this object
                query.DataConnection = new CyriRen.Atlas40.AtlasCommon.Type.DataConnection() { Name = dataConnection.ConnectionName };
                query.Attributes[AtlasQueryAttributeName.DataConnectionLocation] = ((SavedQueryLocation)(isShared ? 1 : 0)).ToString();
            }
            return query;
        }

        /// <summary>
        /// Delete filter from Local or Public
        /// </summary>
        /// <params name="filename">name of query or filter to delete</params>
        /// <returns></returns>
        public static bool DeleteSavedQuery(string filename, bool isShared, DataConnection connection)
        {
            try
            {
                string path;
                bool usePluginStream = GetAtlasSaveDirectory(isShared, connection, out path);
                string filepath = Path.Combine(path, filename);
                DeleteFile(filepath, usePluginStream);
            }
            catch (Exception err)
            {
                AtlasEventLog.Write("Failed to delete object in Delete:DeleteSingleObject()", err);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Load serialized query from a line file system.
        /// </summary>
        /// <param name="filename">The file.</param>
        /// <returns>The sq.</returns>
        public static Query LoadQuery(string filename)
        {
            Query query = null;
            try
            {
                using (Stream readStream = OpenReadStream(filename))
                {
                    query = DeserializeQuery(readStream);
                }
            }
            catch (Exception err)
            {
                AtlasEventLog.Write("Error loading file in AtlasUserControlIO:LoadFile()", err);
                throw;
            }
            return query;
        }

        /// <summary>
        /// Generally save any object to the Atlas40/Work directory/Private directory. This method is used from Calculate Balance to save our private formulae to the work directory
        /// </summary>
        /// <params name="filename">.abf object name to save under</params>
        /// <params name="obj">object to save</params>
        /// <returns>True if object saved</returns>
        public static bool SaveFile(string filename, object obj)
        {
            bool success = false;
            try
            {
                using (Stream stream = OpenWriteStream(filename))
                {
                    success = SerializeObject(stream, obj);
                }
            }
            catch (Exception err)
            {
                AtlasEventLog.Write("Error saving file object in AtlasUserControlIO:SaveFile()", err);
                throw;
            }
            return success;
        }

        /// <summary>
        /// Delete a specified file through a file system.
        /// </summary>
        /// <param name="filename">The file to delete.</param>
        /// <returns>If the file is deleted, returns true. Otherwise, returns false.</returns>
        public static bool DeleteFile(string filename)
        {
            bool success = true;
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception err)
            {
                AtlasEventLog.Write(string.Format("Failed to delete file '{0}': {1}", filename, err.Message), err);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Load a list of queries from the private and public save folders.
        /// </summary>
        /// <param name="extensionKey">Extension key</param>
        /// <param name="queryType">The query type.</param>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <returns>List of saved ABJ Query file names</returns>        
        public static Dictionary<bool, List<AtlasSavedQuery>> GetSavedQueryList(string extensionKey, QueryType queryType, string dataSourceName, DataConnection dataConnection)
        {
            Dictionary<bool, List<AtlasSavedQuery>> queryListDict = new Dictionary<bool, List<AtlasSavedQuery>>();

            Dictionary<bool, List<string>> fileListDict = GetSavedQueryFileList(extensionKey, dataSourceName, dataConnection);
            queryListDict[true] = fileListDict[true].Select(file => new AtlasSavedQuery(file, true, queryType)).ToList();
            queryListDict[false] = fileListDict[false].Select(file => new AtlasSavedQuery(file, false, queryType)).ToList();
            return queryListDict;
        }

        /// <summary>
        /// Load a list ov file path from the private and public save folders.
        /// </summary>
        /// <param name="extensionKey">Extension key</param>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <returns>List of saved ABJ Query file names</returns>        
        public static Dictionary<bool, List<string>> GetSavedQueryFileList(string extensionKey, string dataSourceName, DataConnection dataConnection)
        {
            Dictionary<bool, List<string>> filesListdict = new Dictionary<bool, List<string>>();
            string fileExtension = GetFileExtension(extensionKey);

            if (fileExtension == null)
            {
                return filesListdict;
            }

            string savePathShared;
            string savePathPrivate;
            bool usePluginStreamShared = GetAtlasSaveDirectory(true, dataConnection, out savePathShared);
            bool usePluginStreamPrivate = GetAtlasSaveDirectory(false, dataConnection, out savePathPrivate);

            if (!string.IsNullOrEmpty(dataSourceName))
            {
                savePathShared = Path.Combine(savePathShared, dataSourceName);
                savePathPrivate = Path.Combine(savePathPrivate, dataSourceName);
            }

            DirectoryInfo dir = usePluginStreamShared ? AtlasFile.GetDirectory(savePathShared) : new DirectoryInfo(savePathShared);

            DirectoryInfo dirPrivate = usePluginStreamPrivate ? AtlasFile.GetDirectory(savePathPrivate) : new DirectoryInfo(savePathPrivate);

            List<string> sharedFilesList = GetFilesRecursive(dataSourceName, dir, fileExtension);
            List<string> privateFilesList = GetFilesRecursive(dataSourceName, dirPrivate, fileExtension);

            filesListdict[true] = sharedFilesList;
            filesListdict[false] = privateFilesList;

            return filesListdict;
        }

        public static string GetFileExtension(string extensionKey)
        {
            string extensionValue;
            if (!_typeExtensionMap.TryGetValue(extensionKey, out extensionValue))
            {
                AtlasEventLog.Write(string.Format("AtlasUserControlIO.GetFileExtension(): Attempt to retrieve non-existing extension key: '{0}'", extensionKey));
                return null;
            }
            return extensionValue;
        }

        public static QueryType GetQueryTypeFromExtension(string extension)
        {
            QueryType queryType;
            string extKey = _typeExtensionMap.Where(entry => entry.Value.Equals(extension, StringComparison.InvariantCultureIgnoreCase)).Select(entry => entry.Key).FirstOrDefault();
            Enum.TryParse(extKey, true, out queryType);
            return queryType;
        }
        #endregion

        /// <summary>
        /// 1.Get the default drilldown query for the current data source
        /// 2.If query doesn't present in the user setting file, try to retrieve from 
        /// the data source setting file under Work directory for backward compatible reason
        /// </summary>
        /// <param name="client"></param>
        /// <param name="query"></param>
        /// <returns>The dirll-down query</returns>
        public static Query GetDefaultDrillDownQuery(ClientServiceResilientProxy client, Query query)
        {
            Query drillDown = null;
            string primaryDataSourceName = query.PrimaryDataSource.Name;
            try
            {
                string connectionName = query.DataConnection.Name;
                string configPath = client.ConfigName();

                AtlasSavedQuery drillDownQuery = _userSettings.ReportSettings.GetDrillDownQuery(configPath, connectionName, primaryDataSourceName);

                DataConnection connection = client.GetDataConnection(connectionName);

                if (drillDownQuery == null && connection != null)
                {
                    string sourceDataPath = _userSettings.DataSource.ConnectionDataSource(configPath, connection);
                    var dataSourceSettings = AtlasDataSourceSettings.LoadOrCreate(sourceDataPath);
                    if (dataSourceSettings != null)
                    {
                        var dataSourceEntry = dataSourceSettings.GetDataSourceEntry(primaryDataSourceName);
                        if (dataSourceEntry != null)
                        {
                            drillDownQuery = dataSourceEntry.DefaultDrillDownQuery;
                        }
                    }
                }

                //load the query
                if (drillDownQuery != null)
                {
                    drillDown = LoadQuery(drillDownQuery.QueryName, drillDownQuery.IsShared, connection);
                }
            }
            catch (Exception err)
            {
                //there is no harm to fail to get the default drilldown of the seciton, just return null
                AtlasEventLog.Write(string.Format("Failed to retrieve default drill down for {0}: {1}", primaryDataSourceName, err.Message), err);
                drillDown = null;
            }
            return drillDown;
        }

        #region dataview/snapshot load

        public static Query LoadDataView(Dataview dataView, ClientServiceResilientProxy client, DataConnection dataConnection)
        {
            Dictionary<Dataview.SnapshotLocation, List<AtlasSavedQuery>> lib = LoadSnapshotList(client, dataConnection);
            List<AtlasSavedQuery> tmp = lib[dataView.Location];
            Query dataViewQuery = null;
            string dataViewName = string.Empty;
            QueryType dvQueryType;
            Enum.TryParse(dataView.QueryType.ToString(), out dvQueryType);
            if (tmp != null)
            {
                foreach (var t in tmp)
                {
                    dataViewName = Path.GetFileNameWithoutExtension(t.QueryName) ?? string.Empty;
                    QueryType queryType = t.QueryType;
                    if (dataViewName.Equals(dataView.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (dvQueryType == QueryType.None || dvQueryType.Equals(queryType))
                        {
                            dataViewQuery = LoadQuery(t.QueryName, t.IsShared, dataConnection);
                            break;
                        }
                    }
                }
            }
            if (dataViewQuery != null)
            {
                dataViewQuery.Attributes[AtlasQueryAttributeName.DataViewName] = dataViewName;
            }
            return dataViewQuery;
        }

        public static Dictionary<Dataview.SnapshotLocation, List<AtlasSavedQuery>> LoadSnapshotList(ClientServiceResilientProxy client, DataConnection dataConnection)
        {
            Dictionary<Dataview.SnapshotLocation, List<AtlasSavedQuery>> returnDict = new Dictionary<Dataview.SnapshotLocation, List<AtlasSavedQuery>>();
            //make sure both private and shared snapshot directories will always present.
            returnDict.Add(Dataview.SnapshotLocation.Local, new List<AtlasSavedQuery>());
            returnDict.Add(Dataview.SnapshotLocation.Shared, new List<AtlasSavedQuery>());

            List<string> dvNames = Enum.GetNames(typeof(Dataview.DataviewQueryType)).ToList();
            dvNames.Remove(Dataview.DataviewQueryType.None.ToString());
            dvNames.Remove(Dataview.DataviewQueryType.Dataview.ToString());
            dvNames.Remove(Dataview.DataviewQueryType.Olap.ToString());

            foreach (string name in dvNames)
            {
                QueryType queryType = (QueryType)Enum.Parse(typeof(QueryType), name);
                Dictionary<bool, List<AtlasSavedQuery>> fileList = GetSavedQueryList(name, queryType, null, dataConnection);
                returnDict[Dataview.SnapshotLocation.Local].AddRange(fileList[false]);//load private queries
                returnDict[Dataview.SnapshotLocation.Shared].AddRange(fileList[true]);//load shared queries
            }
            return returnDict;
        }

        public static Dictionary<Dataview.SnapshotLocation, Dictionary<QueryType, List<Query>>> LoadSnapshotQueries(AtlasUserControlBase host, DataConnection dataConnection)
        {
            Dictionary<Dataview.SnapshotLocation, Dictionary<QueryType, List<Query>>> returnDict = new Dictionary<Dataview.SnapshotLocation, Dictionary<QueryType, List<Query>>>();
            Dictionary<QueryType, List<Query>> privDict = new Dictionary<QueryType, List<Query>>();
            Dictionary<QueryType, List<Query>> shareDict = new Dictionary<QueryType, List<Query>>();
            returnDict.Add(Dataview.SnapshotLocation.Local, privDict);
            returnDict.Add(Dataview.SnapshotLocation.Shared, shareDict);

            List<QueryType> validQueryType = new List<QueryType>() { QueryType.Balance, QueryType.Table, QueryType.ReportList, QueryType.ReportSummary };

            Dictionary<Dataview.SnapshotLocation, List<AtlasSavedQuery>> files = LoadSnapshotList(host.Client, dataConnection);
            foreach (var fileList in files)
            {
                Dataview.SnapshotLocation snapshotLocation = fileList.Key;
                bool isShared = snapshotLocation == Dataview.SnapshotLocation.Shared;
                if (!returnDict.ContainsKey(snapshotLocation))
                {
                    returnDict.Add(snapshotLocation, new Dictionary<QueryType, List<Query>>());
                }
                foreach (AtlasSavedQuery abj in fileList.Value)
                {
                    Query query = LoadQuery(abj.QueryName, isShared, host.DataConnectionSelected);
                    if (query != null && validQueryType.Contains(query.QueryType))
                    {
                        if (!query.Attributes.ContainsKey(AtlasQueryAttributeName.DataViewName) || string.IsNullOrEmpty(query.Attributes[AtlasQueryAttributeName.DataViewName]))
                        {
                            query.Attributes[AtlasQueryAttributeName.DataViewName] = GetValidFilename(Path.GetFileNameWithoutExtension(abj.QueryName));
                        }
                        if (!returnDict[snapshotLocation].ContainsKey(query.QueryType))
                        {
                            returnDict[snapshotLocation].Add(query.QueryType, new List<Query>());
                        }
                        returnDict[snapshotLocation][query.QueryType].Add(query);
                    }
                }

            }
            return returnDict;
        }
        #endregion
    }
}
