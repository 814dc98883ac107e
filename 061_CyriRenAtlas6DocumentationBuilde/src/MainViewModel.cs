/*
 * View model for a WPF tool that keeps an Excel template workbook in the user's Atlas folder and
 * turns it into an XML help file. On construction it applies the Aspose license. If the workbook
 * is missing, it extracts it from an embedded resource and fills its lookup tables with feature
 * codes found by reflection, icon names and data platform names. Commands open or reset the
 * workbook, build the documentation, and delete, import or export the documentation file; each
 * command refreshes the file state through Update. Building reads the "Data Sources" and
 * "Features" sheets into service and feature help, using DataSourceEntry and FeatureEntry to map
 * table rows by header name, and saves the result with a .bak rollback.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.DocumentationBuilder.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The license call comes first so that it runs before any Aspose.Cells workbook is opened
        /// by ResetWorkbook during initialization.
        /// </summary>
        public MainViewModel()
        {
            new CyriRen.Atlas6.Scheduler.MVM.Reporter.API.AsposeLicense().License();
            // A workbook is created only when none exists, so a user's edited workbook survives
            // restarts.
            InitializeDefaultWorkbook();
            // ResetWorkbook already calls Update when it runs; this call makes sure the FileInfo
            // properties are also set when the workbook already existed.
            Update();
        }

        #region initialization
        /// <summary>
        /// Wraps any failure from creating the workbook so that the constructor, and therefore
        /// Sample, throws with a message naming the step.
        /// </summary>
        private void InitializeDefaultWorkbook()
        {
            try
            {
                if (WorkbookFileExists == false)
                {
                    ResetWorkbook();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to initialize the default workbook", e);
            }
        }
        #endregion

        #region public
        public string Title
        {
            get
            {
                return "Atlas Documentation Builder";
            }
        }

        /// <summary>
        /// Backing fields for the FileInfo properties; both stay null until the first Update.
        /// </summary>
        FileInfo _workbookFileInfo;
        FileInfo _documentationFileInfo;

        #endregion

        #region update
        /// <summary>
        /// New FileInfo objects are built each time so their Exists and timestamps reflect the disk
        /// now. InvalidateRequerySuggested makes WPF re-run the CanExecute predicates, which all
        /// depend on file existence.
        /// </summary>
        void Update()
        {
            WorkbookFileInfo = new FileInfo(TemplateWorkbookFileName);
            DocumentationFileInfo = new FileInfo(DocumentationFile);
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// MvvmLight's Set raises PropertyChanged when the value differs. FileInfo uses reference
        /// equality, so each Update that assigns a new instance notifies the view.
        /// </summary>
        public FileInfo WorkbookFileInfo
        {
            get
            {
                return _workbookFileInfo;
            }
            set
            {
                Set(() => WorkbookFileInfo, ref _workbookFileInfo, value);
            }
        }

        public FileInfo DocumentationFileInfo
        {
            get
            {
                return _documentationFileInfo;
            }
            set
            {
                Set(() => DocumentationFileInfo, ref _documentationFileInfo, value);
            }
        }
        #endregion

        #region sample
        /// <summary>
        /// Builds a full instance, touching the disk, for design-time or sample use. Any
        /// constructor exception is rethrown with the inner exception's full ToString text as its
        /// message.
        /// </summary>
        public static MainViewModel Sample
        {
            get
            {
                try
                {
                    return new MainViewModel();
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }
        #endregion

        #region files
        /// <summary>
        /// The template folder is a "DocumentationBuilder" subfolder of the user's Atlas path; the
        /// help file itself sits one level up (see DocumentationFile).
        /// </summary>
        private string TemplateWorkbookFolder
        {
            get
            {
                return System.IO.Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.User), "DocumentationBuilder");
            }
        }

        private string TemplateWorkbookFileName
        {
            get
            {
                return System.IO.Path.Combine(TemplateWorkbookFolder, "Atlas Documentation.xlsx");
            }
        }

        /// <summary>
        /// Read from disk on every access, so command CanExecute checks follow files changed
        /// outside the tool.
        /// </summary>
        private bool WorkbookFileExists
        {
            get
            {
                return System.IO.File.Exists(TemplateWorkbookFileName);
            }
        }

        private System.IO.DirectoryInfo TemplateWorkbookDirectoryInfo
        {
            get
            {
                return new System.IO.DirectoryInfo(TemplateWorkbookFolder);
            }
        }

        /// <summary>
        /// Static so it can initialize the static DocumentationFileDirectory below.
        /// </summary>
        private static string DocumentationFile
        {
            get
            {
                return System.IO.Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.User), "documentation.help.xml");
            }
        }
        private static bool DocumentationFileExists
        {
            get
            {
                return System.IO.File.Exists(DocumentationFile);
            }
        }
        #endregion

        #region commands

        #region translate
        /// <summary>
        /// Each get returns a new RelayCommand. Process.Start with a file path opens the workbook
        /// in the application associated with .xlsx files. The command is enabled only while the
        /// workbook exists.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand OpenWorkbookCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        System.Diagnostics.Process.Start(TemplateWorkbookFileName);
                    }
                    catch (Exception e)
                    {
                        HandleException("Failed to open workbook", e);
                    }
                }, () =>
                {
                    return WorkbookFileExists;
                });
            }
        }

        /// <summary>
        /// The command is always enabled. The user is asked to confirm only when an existing
        /// workbook would be overwritten, and Update runs even when the user declines.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ResetWorkbookCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        var confirmed = true;
                        if (WorkbookFileExists == true)
                        {
                            confirmed = Confirm("Are you sure you want to reset the workbook?");
                        }
                        if (confirmed == true)
                        {
                            ResetWorkbook();
                            ShowInfo("Workbook reset successfully");
                        }
                        Update();
                    }
                    catch (Exception e)
                    {
                        HandleException("Failed to reset workbook", e);
                    }
                });
            }
        }
        /// <summary>
        /// Enabled only when the help file exists; Update afterwards disables this and the export
        /// command.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand DeleteDocumentationCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        if (Confirm("Are you sure you want to delete the documentation labels?"))
                        {
                            System.IO.File.Delete(DocumentationFile);
                            ShowInfo("Documentation file deleted");
                        }
                        Update();
                    }
                    catch (Exception e)
                    {
                        HandleException("Failed to delete documentation labels", e);
                    }
                }, () =>
                {
                    return DocumentationFileExists;
                });
            }
        }

        /// <summary>
        /// The copy overwrites the chosen target (third argument true), which matters because the
        /// save dialog has already asked about overwriting.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ExportDocumentationCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                        saveFileDialog.Filter = "Atlas documentation file(*.help.xml)|*.help.xml";
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            var defaultDocumentationFileName = saveFileDialog.FileName;
                            System.IO.File.Copy(DocumentationFile, defaultDocumentationFileName, true);
                            ShowInfo("Documentation exported");
                        }
                    }
                    catch (Exception e)
                    {
                        HandleException("Failed to export documentation", e);
                    }
                }, () =>
                {
                    return DocumentationFileExists;
                });
            }
        }

        /// <summary>
        /// Always enabled. The selected file replaces the current help file without confirmation,
        /// and Update runs only after a successful copy.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ImportDocumentationCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                        openFileDialog.Filter = "Atlas documentation file(*.help.xml)|*.help.xml";
                        if (openFileDialog.ShowDialog() == true)
                        {
                            var defaultDocumentationFileName = openFileDialog.FileName;
                            System.IO.File.Copy(defaultDocumentationFileName, DocumentationFile, true);
                            ShowInfo("Documentation imported");
                            Update();
                        }
                    }
                    catch (Exception e)
                    {
                        HandleException("Failed to import documentation", e);
                    }
                });
            }
        }

        /// <summary>
        /// The path is quoted so that folders containing spaces reach explorer as one argument.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand BrowseDocumentationFolderCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        System.Diagnostics.Process.Start("explorer", $"\"{DocumentationFileDirectory}\"");
                    }
                    catch (Exception e)
                    {
                        HandleException("Failed to browse to documentation folder", e);
                    }
                }, () =>
                {
                    return System.IO.Directory.Exists(DocumentationFileDirectory);
                });
            }
        }
        /// <summary>
        /// Computed once when the type is initialized, from the static DocumentationFile path.
        /// </summary>
        private static string DocumentationFileDirectory { get; } = System.IO.Path.GetDirectoryName(DocumentationFile);

        /// <summary>
        /// The template folder is created if absent before building. Update runs before the success
        /// message so the view already shows the new file state.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand BuildDocumentationCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    try
                    {
                        if (!TemplateWorkbookDirectoryInfo.Exists)
                        {
                            TemplateWorkbookDirectoryInfo.Create();
                        }
                        BuildDocumentation(TemplateWorkbookFileName, DocumentationFile);
                        Update();
                        ShowInfo("Documentation built");
                    }
                    catch (Exception e)
                    {
                        HandleException("Failed to build documentation", e);
                    }
                }, () =>
                {
                    return WorkbookFileExists;
                });
            }
        }

        #endregion

        #endregion

        #region messages
        /// <summary>
        /// Returns true only when the user presses Yes; closing the box counts as No.
        /// </summary>
        bool Confirm(string message)
        {
            return System.Windows.MessageBox.Show(message, Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
        }
        void ShowInfo(string message)
        {
            System.Windows.MessageBox.Show(message, Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        /// <summary>
        /// Only the outer exception's Message is shown, on a new line after the caller's text;
        /// inner exceptions and stack traces are not displayed.
        /// </summary>
        void HandleException(string message, Exception exception)
        {
            System.Windows.MessageBox.Show(message + "\r\n" + exception.Message, Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
        #endregion

        #region workbook
        /// <summary>
        /// Replaces the workbook with the embedded template and refills its lookup tables. The old
        /// file is deleted first, so if the resource stream is null, the workbook is simply gone
        /// and only Update runs.
        /// </summary>
        private void ResetWorkbook()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            if (System.IO.File.Exists(TemplateWorkbookFileName))
            {
                System.IO.File.Delete(TemplateWorkbookFileName);
            }

            // The manifest resource name is the default namespace followed by the file name.
            var stream = assembly.GetManifestResourceStream("CyriRen.Atlas6.DocumentationBuilder.Atlas Documentation.xlsx");
            if (stream != null)
            {
                if (!TemplateWorkbookDirectoryInfo.Exists)
                {
                    TemplateWorkbookDirectoryInfo.Create();
                }
                // File.OpenWrite does not truncate, so the earlier delete ensures no bytes from an
                // older, longer file remain after the copy.
                using (var fs = System.IO.File.OpenWrite(TemplateWorkbookFileName))
                {
                    stream.CopyTo(fs);
                }
                // The tables are filled only after the stream is closed, because Aspose reopens
                // the file by name.
                PopulateWorkbookTableCodes(TemplateWorkbookFileName);
            }
            Update();
        }

        /// <summary>
        /// Resizes a table's data area to exactly values.Count rows, then writes the values down
        /// its first column from the first data row. Other columns in inserted rows stay empty, and
        /// data in kept rows is overwritten only in the first column.
        /// </summary>
        private static void PopulateTableColumn(Aspose.Cells.Worksheet worksheet, Aspose.Cells.Tables.ListObject listObject, List<string> values)
        {
            var numDataRows = GetNumDataRows(listObject);
            var numValues = values.Count;

            // Positive means the table needs more rows; negative means it has too many.
            var numAdditionalRows = numValues - numDataRows;

            var tableRange = listObject.DataRange;
            var additionalRowsRange = new Aspose.Cells.CellArea()
            {
                StartRow = tableRange.FirstRow,
                EndRow = tableRange.FirstRow + tableRange.RowCount - 1,
                StartColumn = tableRange.FirstColumn,
                EndColumn = tableRange.FirstColumn + tableRange.ColumnCount - 1
            };

            if (numAdditionalRows > 0)
            {
                // Inserts numAdditionalRows rows at the table's data area and shifts the existing
                // cells down, so the table grows to fit every value.
                worksheet.Cells.InsertRange(additionalRowsRange, numAdditionalRows, Aspose.Cells.ShiftType.Down);
            }
            else if (numAdditionalRows < 0)
            {
                // delete rows
                worksheet.Cells.DeleteRange(additionalRowsRange.StartRow + numValues, additionalRowsRange.StartColumn, additionalRowsRange.EndRow, additionalRowsRange.EndColumn, Aspose.Cells.ShiftType.Up);
            }

            // ImportArrayList takes a non-generic ArrayList, so the list is copied into one.
            var arr = new System.Collections.ArrayList(values);

            // The final argument true writes the values vertically, one per row.
            worksheet.Cells.ImportArrayList(arr, listObject.DataRange.FirstRow, listObject.DataRange.FirstColumn, true);
        }

        /// <summary>
        /// Every worksheet is scanned, and tables are matched by display name; tables with any
        /// other name are left as they are. The workbook is saved back over the same file.
        /// </summary>
        private void PopulateWorkbookTableCodes(string workbookFilename)
        {
            var workbook = new Aspose.Cells.Workbook(workbookFilename);
            foreach (var worksheet in workbook.Worksheets)
            {
                foreach (var listObject in worksheet.ListObjects)
                {
                    if (string.Equals(listObject.DisplayName, "FeatureCodesTable"))
                    {
                        var codes = EnumerateHelpCodesFromDll();
                        PopulateTableColumn(worksheet, listObject, codes);
                    }
                    else if (string.Equals(listObject.DisplayName, "IconsTable"))
                    {
                        // An empty string is placed first so that a blank icon is a valid choice;
                        // ReadFeatures later treats a blank icon as "Web".
                        var icons = (new[] { string.Empty }).Concat(Enum.GetNames(typeof(CyriRen.Atlas6.Controls.MVM.Common.DocumentationIcon))).ToList();
                        PopulateTableColumn(worksheet, listObject, icons);
                    }
                    else if (string.Equals(listObject.DisplayName, "DataPlatformsTable"))
                    {
                        string[] ignoreKeywords = { "Mobile", "Management" };
                        // The filter drops any platform name that contains "Mobile" or
                        // "Management", ignoring case.
                        var dataPlatforms = Enum.GetNames(typeof(CyriRen.Atlas6.Common.PCL.DataPlatform)).Where(name => ignoreKeywords.All(keyword => !name.ToLower().Contains(keyword.ToLower()))).ToList();
                        PopulateTableColumn(worksheet, listObject, dataPlatforms);
                    }
                }
            }
            workbook.Save(workbookFilename);
        }
        #endregion

        #region codes
        /// <summary>
        /// Feature codes are the string values declared on HelpFeatureCodes and its nested types.
        /// </summary>
        private static List<string> EnumerateHelpCodesFromDll()
        {
            return EnumerateStaticStringFields(typeof(CyriRen.Atlas6.Controls.MVM.HelpFeatureCodes)).ToList();
        }

        /// <summary>
        /// Walks the nested types depth-first and yields their values before the type's own fields.
        /// The public static string fields include constants, and a null field value becomes an
        /// empty string.
        /// </summary>
        private static IEnumerable<string> EnumerateStaticStringFields(Type type)
        {
            foreach (var subType in type.GetNestedTypes(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // enumerate nested types
                var subvalues = EnumerateStaticStringFields(subType);
                foreach (var code in subvalues)
                {
                    yield return code;
                }
            }

            foreach (var value in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(f => f.FieldType == typeof(string)).Select(f => (f.GetValue(null)?.ToString() ?? string.Empty)))
            {
                yield return value;
            }
        }
        #endregion

        #region documentation
        /// <summary>
        /// Reads services and features from the workbook, then writes them through
        /// Documentation.Save inside SaveWithBak, so a failed write leaves the previous help file
        /// in place.
        /// </summary>
        private void BuildDocumentation(string workbookFileName, string documentationFileName)
        {
            var workbook = new Aspose.Cells.Workbook(workbookFileName);

            var documentation = new CyriRen.Atlas6.CommonClient.Documentation()
            {
                Services = ReadServices(workbook),
                Features = ReadFeatures(workbook)
            };

            SaveWithBak(documentationFileName, fs =>
            {
                documentation.Save(fs);
            });
        }

        /// <summary>
        /// Moves an existing target aside before writing. Example: "documentation.help.xml" becomes
        /// "documentation.help.xml.bak" in the same folder. That backup is deleted on success and
        /// moved back on failure. When no target exists, both callbacks do nothing.
        /// </summary>
        private void SaveWithBak(string fileName, Action<System.IO.Stream> writeCallback)
        {

            Action onSuccess = () => { };
            Action onError = () => { };

            if (System.IO.File.Exists(fileName))
            {
                // rename existing file to prepare for saving new one
                var name = System.IO.Path.GetFileName(fileName);
                var directory = System.IO.Path.GetDirectoryName(fileName);
                var bak = $"{name}.bak";
                // GetDirectoryName returns an empty string for a bare file name, so the backup
                // then goes next to it in the current directory.
                var tempFile = string.IsNullOrEmpty(directory) ? bak : System.IO.Path.Combine(directory, bak);
                // File.Move throws when the destination exists, so a stale backup is removed
                // first.
                if (System.IO.File.Exists(tempFile)) { System.IO.File.Delete(tempFile); }
                System.IO.File.Move(fileName, tempFile);

                // setup rollback or cleanup of temp file
                onSuccess = () =>
                {
                    // done with file -> delete the temp one
                    if (System.IO.File.Exists(tempFile))
                    {
                        System.IO.File.Delete(tempFile);
                    }
                };

                onError = () =>
                {
                    // roll-back existing file
                    if (System.IO.File.Exists(tempFile))
                    {
                        // The partly written new file must be deleted before the backup can be
                        // moved back, for the same File.Move reason.
                        if (System.IO.File.Exists(fileName)) { System.IO.File.Delete(fileName); }
                        System.IO.File.Move(tempFile, fileName);
                    }
                };
            }

            try
            {
                // The old file has been moved away, so OpenWrite here creates a fresh file with no
                // leftover bytes.
                using (var fs = System.IO.File.OpenWrite(fileName))
                {
                    writeCallback(fs);
                }
                onSuccess();
            }
            catch (Exception)
            {
                onError();
                // After rollback the original exception is rethrown with its stack, and the
                // command handler reports it.
                throw;
            }

        }

        /// <summary>
        /// Reads rows from every table on the "Features" sheet and groups them by Code; rows with
        /// an empty code are dropped. Within a group, a later non-empty Description replaces an
        /// earlier one. A row with both Title and Url adds a help source, and a row with a Title
        /// but no Url sets the feature's title, where the last one wins.
        /// </summary>
        private List<CyriRen.Atlas6.CommonClient.FeatureHelp> ReadFeatures(Aspose.Cells.Workbook workbook)
        {

            var sheet = workbook.Worksheets["Features"];
            if (sheet != null)
            {
                var dataSourceCollection = new List<FeatureEntry>();

                foreach (var table in sheet.ListObjects)
                {
                    var headers = GetTableHeaders(table);
                    foreach (var row in EnumerateRows(table))
                    {
                        // Interpolating a null cell yields "", so every value is a string.
                        // FeatureEntry.Create therefore stores every header and returns null only
                        // for a table with no columns.
                        var rowCollection = row.Select(cell => $"{cell?.Value}").ToList();
                        var entry = FeatureEntry.Create(headers, rowCollection);
                        if (entry != null)
                        {
                            dataSourceCollection.Add(entry);
                        }
                    }
                }

                var codeHelpCollection = new List<CyriRen.Atlas6.CommonClient.FeatureHelp>();
                foreach (var group in dataSourceCollection.Where(e => !string.IsNullOrEmpty(e.Code)).GroupBy(e => e.Code))
                {
                    var code = group.Key;
                    var codeHelp = new CyriRen.Atlas6.CommonClient.FeatureHelp
                    {
                        Code = code
                    };
                    codeHelpCollection.Add(codeHelp);

                    foreach (var entry in group)
                    {
                        var title = entry.Title;
                        var url = entry.Url;
                        // A blank or missing icon falls back to "Web".
                        var icon = string.IsNullOrEmpty(entry.Icon) ? "Web" : entry.Icon;

                        var description = entry.Description;
                        if (!string.IsNullOrEmpty(description))
                        {
                            codeHelp.Description = description;
                        }

                        if (!string.IsNullOrEmpty(title))
                        {
                            if (!string.IsNullOrEmpty(url))
                            {
                                var source = new CyriRen.Atlas6.CommonClient.HelpSource()
                                {
                                    Title = title,
                                    Icon = icon,
                                    Url = url
                                };
                                codeHelp.Sources.Add(source);
                            }
                            else
                            {
                                codeHelp.Title = title;
                            }
                        }
                    }
                }
                return codeHelpCollection.Where(f => !string.IsNullOrEmpty(f.Code)).ToList();
            }
            // A workbook without a "Features" sheet yields an empty list rather than null.
            return new List<CyriRen.Atlas6.CommonClient.FeatureHelp>();
        }

        /// <summary>
        /// Maps the four fixed URL columns to help sources, pairing each with its title and icon by
        /// position. Only non-empty URLs produce a source, in the order system, discussion,
        /// documentation, video. The result is lazy and is evaluated when ReadServices adds the
        /// sources.
        /// </summary>
        private IEnumerable<CyriRen.Atlas6.CommonClient.HelpSource> ReadSources(DataSourceEntry entry)
        {
            string[] titles = {
                        "System Url",
                        "Discuss on Yammer",
                        "Get related documentations",
                        "Watch a video"
                    };
            string[] icons = {
                        "Web",
                        "Yammer",
                        "Web",
                        "Video"
                    };
            string[] urls = {
                        entry.SystemURL,
                        entry.DiscussionURL,
                        entry.DocumentationURL,
                        entry.VideoURL
                    };

            foreach (var tuple in titles.Zip(urls, (title, url) => new { title, url }).Zip(icons, (pair, icon) => new { pair.title, pair.url, icon }))
            {
                if (!string.IsNullOrEmpty(tuple.url))
                {
                    var source = new CyriRen.Atlas6.CommonClient.HelpSource()
                    {
                        Title = tuple.title,
                        Url = tuple.url,
                        Icon = tuple.icon
                    };
                    yield return source;
                }
            }
        }

        /// <summary>
        /// Lazily yields each data row as one cell per table column, in column order. Offset row +
        /// 1 skips the header cell at the top of each column's range. Cells that were never set
        /// come back as null.
        /// </summary>
        private IEnumerable<List<Aspose.Cells.Cell>> EnumerateRows(Aspose.Cells.Tables.ListObject table)
        {
            var numDataRows = GetNumDataRows(table);

            for (var row = 0; row < numDataRows; row++)
            {
                var line =
                    table.ListColumns.Select(col => (col.Range.GetCellOrNull(row + 1, 0))).ToList();
                yield return line;
            }
        }

        /// <summary>
        /// Groups the rows of all tables on the "Data Sources" sheet by their System value into one
        /// ServiceHelp each. A row with an Entity adds a new EntityHelp, so repeated entity names
        /// give separate entries; other rows describe the system itself.
        /// </summary>
        private List<CyriRen.Atlas6.CommonClient.ServiceHelp> ReadServices(Aspose.Cells.Workbook workbook)
        {
            var sheet = workbook.Worksheets["Data Sources"];
            var systemHelpCollection = new List<CyriRen.Atlas6.CommonClient.ServiceHelp>();

            if (sheet != null)
            {
                var dataSourceCollection = new List<DataSourceEntry>();

                foreach (var table in sheet.ListObjects)
                {
                    var headers = GetTableHeaders(table);

                    foreach (var row in EnumerateRows(table))
                    {
                        var rowCollection = row.Select(cell => $"{cell?.Value}").ToList();
                        dataSourceCollection.Add(new DataSourceEntry(headers, rowCollection));
                    }
                }

                foreach (var group in dataSourceCollection.GroupBy(r => r.System))
                {
                    var systemHelp = new CyriRen.Atlas6.CommonClient.ServiceHelp(group.Key);
                    systemHelpCollection.Add(systemHelp);

                    foreach (var entry in group)
                    {
                        CyriRen.Atlas6.CommonClient.HelpBase useBase;

                        if (!string.IsNullOrEmpty(entry.Entity))
                        {
                            var entityHelp = new CyriRen.Atlas6.CommonClient.EntityHelp(entry.Entity);
                            systemHelp.Entities.Add(entityHelp);
                            useBase = entityHelp;
                        }
                        else
                        {
                            useBase = systemHelp;
                        }
                        // The description is assigned even when empty, so the last system-level
                        // row for a system decides its description.
                        useBase.Description = entry.Description;

                        foreach (var source in ReadSources(entry))
                        {
                            useBase.Sources.Add(source);
                        }
                    }
                }
            }

            return systemHelpCollection;
        }

        /// <summary>
        /// DataRange excludes the header row, so this counts only data rows; both
        /// PopulateTableColumn and EnumerateRows rely on that.
        /// </summary>
        private static int GetNumDataRows(Aspose.Cells.Tables.ListObject table)
        {
            return table.DataRange.RowCount;
        }

        /// <summary>
        /// The header is the first cell of each column's range. The order matches EnumerateRows, so
        /// headers[i] names row[i].
        /// </summary>
        private static List<string> GetTableHeaders(Aspose.Cells.Tables.ListObject table)
        {
            return table.ListColumns.Select(col => (col.Range.GetCellOrNull(0, 0).StringValue)).ToList();
        }
        #endregion
    }

    /// <summary>
    /// Holds one "Data Sources" row as header-to-value pairs. The static names are the headers the
    /// typed properties look up.
    /// </summary>
    public class DataSourceEntry
    {
        public static string SYSTEM = "System",
            ENTITY = "Entity",
            DESCRIPTION = "Description",
            SYSTEMURL = "SystemURL",
            DISCUSSIONURL = "DiscussionURL",
            DOCUMENTATIONURL = "DocumentationURL",
            VIDEOURL = "VideoURL";

        private List<string> Items { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        public DataSourceEntry() { }

        /// <summary>
        /// Zip stops at the shorter list, and a repeated header keeps the later column's value.
        /// </summary>
        public DataSourceEntry(List<string> headers, List<string> collection)
        {
            Items = collection.ToList();
            foreach (var pair in headers.Zip(collection, (header, value) => new { header, value }))
            {
                Values[pair.header] = pair.value;
            }
        }

        public override string ToString()
        {
            return string.Join(", ", Items);
        }

        public string System => TryGetValue(SYSTEM);
        public string Entity => TryGetValue(ENTITY);
        public string Description => TryGetValue(DESCRIPTION);
        public string SystemURL => TryGetValue(SYSTEMURL);
        public string DiscussionURL => TryGetValue(DISCUSSIONURL);
        public string DocumentationURL => TryGetValue(DOCUMENTATIONURL);
        public string VideoURL => TryGetValue(VIDEOURL);

        /// <summary>
        /// Returns null for a header absent from the table, so a missing column reads as null
        /// rather than as an error.
        /// </summary>
        private string TryGetValue(string key)
        {
            if (Values.ContainsKey(key))
            {
                return Values[key];
            }
            return null;
        }
    }

    /// <summary>
    /// Holds one "Features" row as header-to-value pairs, looked up by the static header names.
    /// </summary>
    public class FeatureEntry
    {
        public static string CODE = "Code",
            DESCRIPTION = "Description",
            TITLE = "Title",
            ICON = "Icon",
            URL = "Url";

        /// <summary>
        /// Values are read by header position, so values must have at least as many entries as
        /// headers or indexing throws. Null values are skipped, a repeated header keeps the later
        /// value, and an entry with nothing stored yields null.
        /// </summary>
        public static FeatureEntry Create(List<string> headers, List<string> values)
        {
            var entry = new FeatureEntry();
            for (var i = 0; i < headers.Count(); i++)
            {
                var header = headers[i];
                var value = values[i];
                if (value != null)
                {
                    entry.Values[header] = value.ToString();
                }
            }
            if (!entry.Values.Any())
            {
                return null;
            }
            return entry;
        }

        public string Code => TryGetValue(CODE);
        public string Description => TryGetValue(DESCRIPTION);
        public string Title => TryGetValue(TITLE);
        public string Icon => TryGetValue(ICON);
        public string Url => TryGetValue(URL);

        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Like DataSourceEntry's lookup, a header absent from the row gives null, which
        /// ReadFeatures treats the same as an empty cell.
        /// </summary>
        private string TryGetValue(string key)
        {
            if (Values.ContainsKey(key))
            {
                return Values[key];
            }
            return null;
        }
    }
}
