/*
 * Upgrades either one source file or every matching file under a source folder into an output
 * folder, and shows progress and results in the view. Upgrade collects the files and runs
 * UpgradeFile for each on a background task. UpgradeFile picks a category folder and calls the
 * matching Upgrade* method, which hands a DocumentUpgrader the file and the entry's log. Each
 * finished entry comes back through a Progress callback to OnProgress, which updates the counters
 * and ProcessedItems. A continuation then writes the XML log through OnUpgradeCompleted and resets
 * the view through OnUpgradeStopped, while the Show* flags and FilterText recompute which entries
 * are visible.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using Atlas.Utility;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Upgrader;
using CyriRen.Atlas6.CommonClient;
using Microsoft.Win32;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
	/// <summary>
	/// Implements IAtlasUpgrader so it can pass itself as the first argument to every
	/// DocumentUpgrader it creates.
	/// </summary>
	public class MainViewModel : ViewModelBase, IAtlasUpgrader
	{
		private IView View { get; set; }

		public MainViewModel(IView view)
		{
			View = view;
		}
		/// <summary>
		/// Matched by substring against a file's lower-cased extension in IsFileExtensionMatch, and
		/// turned into recursive "*.ext" search patterns and open-dialog filters.
		/// </summary>
		readonly string[] ExcelExtensions = { "xlsx", "xlsm", "xltx", "xltm" };
		readonly string[] WordExtensions = { "docx" };

		const string ExcelOutputFolderName = "Excel";
		const string WordOutputFolderName = "Word";
		const string SavedQueriesOutputFolderName = "SavedQueries";

		private void Cancel()
		{
			CancelTokenSource.Cancel();
		}

		/// <summary>
		/// Runs on the calling (UI) thread only up to starting the task; the per-file work runs in
		/// the background and completion is handled by the continuation.
		/// </summary>
		private void Upgrade(string sourcePath, string outputDirPath)
		{

			try
			{
				// Clearing UpgradeLogPath disables the three log commands until this run writes a
				// new log.
				SuccessCount = 0;
				ErrorCount = 0;
				SkippedCount = 0;
				UpgradeLogPath = string.Empty;

				View.SetViewState(true);
				IsBusy = true;

				ProcessedItems.Clear();
				IList<FileInfo> files;
				DirectoryInfo sourceDir;

				// A single file's own folder becomes sourceDir, so its relative path is empty and
				// its output lands directly under the category folder.
				if (!Directory.Exists(sourcePath))
				{

					if (File.Exists(sourcePath))
					{
						var fileInfo = new FileInfo(sourcePath);
						sourceDir = fileInfo.Directory;
						files = new[] { fileInfo };
					}
					else
					{
						throw new Exception(string.Format("Unknown source: '{0}'", sourcePath));
					}

				}
				else
				{

					sourceDir = new DirectoryInfo(sourcePath);
					// Searches recursively in the order Word, Excel, *.Atlas4*, *.Atlas6Snippet,
					// *.atlas6proj, and drops any name beginning with "~".
					files = GetWordDocuments(sourceDir).Concat(GetExcelWorkbooks(sourceDir)).Concat(sourceDir.GetFiles("*.Atlas4*", SearchOption.AllDirectories))
						.Concat(sourceDir.GetFiles("*.Atlas6Snippet",SearchOption.AllDirectories)).Concat(sourceDir.GetFiles("*.atlas6proj", SearchOption.AllDirectories))
						.Where(f => !f.Name.StartsWith("~")).ToArray();
				}


				// Progress captures the synchronization context current at construction, so
				// OnProgress runs on the UI thread and may safely change bound properties and
				// ProcessedItems.
				IProgress<Status> progress = new Progress<Status>(status => OnProgress(status, files));

				var outputDir = new DirectoryInfo(outputDirPath);

				if (!outputDir.Exists)
				{
					outputDir.Create();
				}

				// A fresh source for each run; Cancel signals this instance and the loop and
				// OnUpgradeCompleted read it.
				CancelTokenSource = new CancellationTokenSource();

				Task.Factory.StartNew(() =>
				{
					for (int i = 0; i < files.Count; i++)
					{
						var file = files[i];
						// UpgradeFile records its own exceptions in the entry's log, so one
						// failing file does not end the loop.
						var outputLog = UpgradeFile(i, sourceDir, outputDir, file);

						// Checked only after a file finishes, so the file in progress completes;
						// once cancelled, that last file's result is not reported or counted.
						if(CancelTokenSource.IsCancellationRequested)
							break;
						
						// Index is the 1-based count of finished files, which OnProgress turns
						// into the percentage.
						progress.Report(new Status { Index =  i + 1, UpgradeLog = outputLog});
					}

				}, CancelTokenSource.Token)
				.ContinueWith(task =>
				{
					// Scheduled on the UI context; a fault resets the view and shows the flattened
					// exception, while completion and cancellation both go to OnUpgradeCompleted.
					if (task.IsFaulted && task.Exception != null)
					{
						OnUpgradeStopped(); 
						ShowErrorMessage("Unexpected exception: " + task.Exception.Flatten());
					}
					else
					{
						OnUpgradeCompleted(files, outputDir);
					}
				}, CancellationToken.None, TaskContinuationOptions.AttachedToParent, TaskScheduler.FromCurrentSynchronizationContext());


			}
			catch (Exception e)
			{
				// Catches setup failures before the task starts, such as an unknown source path or
				// a failure creating the output folder.
				OnUpgradeStopped();
				ShowErrorMessage("Failed to upgrade: " + e.Message);
			}
		}

		/// <summary>
		/// Resets the progress display and unlocks the view; every end path of a run calls it.
		/// </summary>
		private void OnUpgradeStopped()
		{
			UpgradePercentage = 0;
			UpgradeStatus = "";
			View.SetViewState(false);
			IsBusy = false;
		}

		private string _outputPath;

		public string OutputPath
		{
			get { return _outputPath; }
			set { Set(() => OutputPath, ref _outputPath, value); }
		}

		private string _sourcePath;

		public string SourcePath
		{
			get { return _sourcePath; }
			set { Set(() => SourcePath , ref _sourcePath, value); }
		}

		private List<FileInfo> GetExcelWorkbooks(DirectoryInfo sourceDir)
		{
			return GetFilesMatchingExtensions(sourceDir, ExcelExtensions);
		}

		private List<FileInfo> GetWordDocuments(DirectoryInfo sourceDir)
		{
			return GetFilesMatchingExtensions(sourceDir, WordExtensions);
		}

		/// <summary>
		/// Writes the XML log and reports whether the run finished or was cancelled.
		/// </summary>
		private void OnUpgradeCompleted(IList<FileInfo> files, DirectoryInfo outputDir)
		{
			// The timestamp in yyMMdd_HHmmss form gives each run its own log file in the output
			// folder.
			var logPath = Path.Combine(outputDir.FullName, string.Format("upgrade_{0}.log.xml", DateTime.Now.ToString("yyMMdd_HHmmss")));

			using (var fs = File.OpenWrite(logPath))
			using (var writer = XmlWriter.Create(fs, new XmlWriterSettings() { Indent = true } ))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("UpgradeLogs");
				// Entries are written in the order their progress reports arrived.
				for (int i = 0; i < ProcessedItems.Count; i++)
				{
					ProcessedItems[i].SerializeLog(writer);
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}

			UpgradeLogPath = logPath;

			if (CancelTokenSource.IsCancellationRequested)
			{
				// With cancellation, ProcessedItems.Count can be lower than the total, e.g. "4 of
				// 10".
				ShowInfoMessage(string.Format("Upgrade cancelled.\r\n {0} of {1} document(s) processed.", ProcessedItems.Count, files.Count));
			}
			else
			{
				ShowInfoMessage(string.Format("Upgrade completed.\r\n {0} document(s) processed.", ProcessedItems.Count));
			}

			OnUpgradeStopped();
		}

		/// <summary>
		/// Filled only by OnProgress and cleared at the start of each Upgrade; the log writer and
		/// FilterResult read it.
		/// </summary>
		private readonly ObservableCollection<DocumentLogViewModel> _processedItems = new ObservableCollection<DocumentLogViewModel>();

		public ObservableCollection<DocumentLogViewModel> ProcessedItems
		{
			get { return _processedItems; }
		}

		private DocumentLogViewModel _selectedItem;

		public DocumentLogViewModel SelectedItem
		{
			get { return _selectedItem; }
			set { Set(() => SelectedItem, ref _selectedItem, value); }
		}

		private double _upgradePercentage;

		public double UpgradePercentage
		{
			get { return _upgradePercentage; }
			set { Set(() => UpgradePercentage, ref _upgradePercentage, value); }
		}

		private string _upgradeStatus;

		public string UpgradeStatus
		{
			get { return _upgradeStatus; }
			set { Set(() => UpgradeStatus, ref _upgradeStatus, value); }
		}


		/// <summary>
		/// Example: status.Index 3 with 12 files gives UpgradePercentage 0.25 and a status text of
		/// "3 of 12" followed by the value formatted as a percentage.
		/// </summary>
		private void OnProgress(Status status, IList<FileInfo> files)
		{
			var current = status.Index;
			UpgradePercentage = (double)current/files.Count;
			UpgradeStatus = string.Format("{0} of {1} ({2:p})", current, files.Count, UpgradePercentage);
			// ErrorCount here does not yet include the current entry, which is counted below.
			View.SetProgress(current, files.Count, ErrorCount > 0);

			var item = status.UpgradeLog;
			UpdateItemVisibility(item);

			ProcessedItems.Add(item);

			if (item.HasErrors)
			{
				ErrorCount++;
			}
			else
			{
				// An entry without errors counts as a success only if the upgrader recorded at
				// least one upgraded item or formula; otherwise it is skipped.
				if (item.UpgradedItems.Concat(item.UpgradedFormulas).Any())
				{
					SuccessCount++;
				}
				else
				{
					SkippedCount ++;
				}	
			}

			// Gives the entry its 1-based position in the list.
			item.Index = ProcessedItems.Count;
			
		}

		CancellationTokenSource CancelTokenSource { get; set; }

		/// <summary>
		/// Builds the log entry for one file: it picks a category folder, mirrors the file's
		/// relative subfolder, and calls the matching upgrader.
		/// </summary>
		private DocumentLogViewModel UpgradeFile(int index,DirectoryInfo sourceDir, DirectoryInfo targetDir,FileInfo file)
		{
			// Excel is tested before Word, and a file matching none of the extensions keeps the
			// "Others" folder.
			var outputFolder = "Others";
			var hasSubDirs = 1;
			if (IsExcelWorkbook(file))
			{
				outputFolder = ExcelOutputFolderName;
			} 
			else if (IsWordDocument(file))
			{
				outputFolder = WordOutputFolderName;
			}
			else if (file.Extension.ToLower().Contains("atlas4"))
			{
				outputFolder = SavedQueriesOutputFolderName;
			}
			else if (file.Extension.ToLower().Contains("atlas6snippet"))
			{
				outputFolder = SavedQueriesOutputFolderName;
			}
			else if (file.Extension.ToLower().Contains("atlas6proj"))
			{
				outputFolder = "Workspaces";
			}

			var tempDir = new DirectoryInfo(Path.Combine(targetDir.FullName, "Temp"));

			var upgradeInfo = new DocumentLogViewModel{ SourceFile = file.FullName };
			// Example: for source folder src and a file in src\a\b, the text "\a\b" loses its
			// leading backslash and becomes "a\b".
			var internalPath = file.DirectoryName.Replace(sourceDir.FullName, "");
			if (!string.IsNullOrEmpty(internalPath) && internalPath.StartsWith(@"\"))
			{
				internalPath = internalPath.Substring(1);
			}

			// Temporary copies and final outputs mirror the source subfolder under the category
			// folder, e.g. Temp\Excel\a\b and Excel\a\b.
			var tempPathItem = hasSubDirs == 1 ? Path.Combine(tempDir.FullName, outputFolder, internalPath) : Path.Combine(tempDir.FullName, outputFolder);
			var fixedPathItem = hasSubDirs == 1 ? Path.Combine(targetDir.FullName, outputFolder, internalPath) : Path.Combine(targetDir.FullName, outputFolder);

			try
			{
				// A *.Atlas4* file whose suffix is not a known query type matches no branch, so
				// the entry returns with only SourceFile set.
				if (IsExcelWorkbook(file) || IsWordDocument(file))
				{
					UpgradeOfficeDocument(file, tempPathItem, upgradeInfo, fixedPathItem);
				}
				else if (IsSavedQueryExtensionSupported(file.Extension))
				{
					UpgradeAtlas5Snippet(file, fixedPathItem, upgradeInfo);
				}
				else if (file.Extension.ToLower().Equals(".atlas6snippet"))
				{
					UpgradeAtlas6Snippet(file, fixedPathItem, upgradeInfo);
				}
				else if (file.Extension.ToLower().Equals(".atlas6proj"))
				{
					UpgradeAtlas6Presentations(file, fixedPathItem, upgradeInfo);
                }
			}
			catch (Exception e)
			{
				// The exception goes into the entry's log instead of propagating, so the loop goes
				// on to the next file.
				upgradeInfo.Log.AddException(e);
			}


			return upgradeInfo;
		}

		/// <summary>
		/// Writes the upgraded workspace as name.atlas6proj in the output folder and never
		/// overwrites an existing file.
		/// </summary>
		private void UpgradeAtlas6Presentations(FileInfo file, string fixedDirectoryPath, DocumentLogViewModel upgradeInfo)
		{
			var fileName = string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(file.Name), "atlas6proj");
			var upgradedFilePath = Path.Combine(fixedDirectoryPath, fileName);
			int i = 1;
			while (File.Exists(upgradedFilePath))
			{
				// Example: if report.atlas6proj exists, it tries report_1.atlas6proj, then
				// report_2.atlas6proj, until it finds a free name.
				upgradedFilePath = Path.Combine(fixedDirectoryPath, string.Format("{0}_{1}.{2}", Path.GetFileNameWithoutExtension(file.Name), i++, "atlas6proj"));
			}

			var fixedDir = new DirectoryInfo(Path.GetDirectoryName(upgradedFilePath));
			if (!fixedDir.Exists)
			{
				fixedDir.Create();
			}

			var upgrader = new DocumentUpgrader(this, file, upgradeInfo.Log);
			upgrader.Upgrade60Presentation(upgradedFilePath);
		}

		/// <summary>
		/// Same naming rule as the other snippet and workspace methods, with the Atlas6Snippet
		/// extension.
		/// </summary>
		private void UpgradeAtlas6Snippet(FileInfo file, string fixedDirectoryPath, DocumentLogViewModel upgradeInfo)
		{
			var fileName = string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(file.Name), "Atlas6Snippet");
			var upgradedFilePath = Path.Combine(fixedDirectoryPath, fileName);
			int i = 1;
			while (File.Exists(upgradedFilePath))
			{
				upgradedFilePath = Path.Combine(fixedDirectoryPath, string.Format("{0}_{1}.{2}", Path.GetFileNameWithoutExtension(file.Name), i++, "Atlas6Snippet"));
			}

			var fixedDir = new DirectoryInfo(Path.GetDirectoryName(upgradedFilePath));
			if (!fixedDir.Exists)
			{
				fixedDir.Create();
			}

			var upgrader = new DocumentUpgrader(this, file, upgradeInfo.Log);
			upgrader.Upgrade60Snippet(upgradedFilePath);
		}

		/// <summary>
		/// Upgrades a copy in the temp folder and moves the copy to the output folder only if
		/// something was upgraded; the source file is never passed to the upgrader.
		/// </summary>
		private void UpgradeOfficeDocument(FileInfo file, string tempDirectoryPath, DocumentLogViewModel upgradeInfo, string fixedDirectoryPath)
		{
			var fileName = System.IO.Path.GetFileName(file.Name);
			var copyFileInfo = new FileInfo(System.IO.Path.Combine(tempDirectoryPath, fileName));

			// A leftover copy from an earlier run is made writable and deleted, because CopyTo
			// without overwrite throws if the target exists.
			if (copyFileInfo.Exists)
			{
				try
				{
					if (copyFileInfo.IsReadOnly)
					{
						copyFileInfo.IsReadOnly = false;
					}
				}
				catch (Exception e)
				{
					throw new Exception("File is readonly. Attempt to enable read-write failed.", e);
				}
				
				try
				{
					copyFileInfo.Delete();
				}
				catch (Exception e)
				{
					throw new Exception("Temporary file already exist. Failed to delete", e);
				}
			}

			var tmpDir = copyFileInfo.Directory;
			if (!tmpDir.Exists)
			{
				tmpDir.Create();
			}

			var documentInfo = file.CopyTo(copyFileInfo.FullName);

			// TargetFile points at the temp copy, which is where the file stays if nothing is
			// upgraded.
			upgradeInfo.TargetFile = copyFileInfo.FullName;

			var documentUpgrader = new DocumentUpgrader(this, documentInfo, upgradeInfo.Log);

			if (IsExcelWorkbook(documentInfo))
			{
				documentUpgrader.UpgradeWorkbook();
			}
			else if (IsWordDocument(documentInfo))
			{
				documentUpgrader.UpgradeWord();
			}

			// If IsUpgraded is false, the copy stays in the temp folder and no file is written to
			// the output folder.
			if (upgradeInfo.IsUpgraded)
			{
				var fixedFilePath = Path.Combine(fixedDirectoryPath, fileName);

				try
				{
					// Unlike the snippet methods, an existing output file with the same name is
					// deleted and replaced, because MoveTo fails if the target exists.
					if (File.Exists(fixedFilePath))
					{
						File.Delete(fixedFilePath);
					}
				}
				catch (Exception e)
				{
					throw new Exception( string.Format("Output file '{0}' already exist. Failed to overwrite",fixedFilePath), e);
				}

				var fixedDir =  new DirectoryInfo(Path.GetDirectoryName(fixedFilePath));
				if(!fixedDir.Exists)
				{
					fixedDir.Create();
				}

				documentInfo.MoveTo(fixedFilePath);

				upgradeInfo.TargetFile = fixedFilePath;
			}
		}
		/// <summary>
		/// Converts a *.Atlas4* saved query into an Atlas6Snippet file, picking a free name with
		/// the _1, _2 suffix rule.
		/// </summary>
		private void UpgradeAtlas5Snippet(FileInfo file, string fixedDirectoryPath, DocumentLogViewModel upgradeInfo)
		{
			var fileName = string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(file.Name), "Atlas6Snippet");
			var upgradedFilePath = Path.Combine(fixedDirectoryPath, fileName);
			int i = 1;
			while (File.Exists(upgradedFilePath))
			{
				upgradedFilePath = Path.Combine(fixedDirectoryPath, string.Format("{0}_{1}.{2}", Path.GetFileNameWithoutExtension(file.Name), i++, "Atlas6Snippet"));
			}

			var fixedDir = new DirectoryInfo(Path.GetDirectoryName(upgradedFilePath));
			if (!fixedDir.Exists)
			{
				fixedDir.Create();
			}

			var upgrader = new DocumentUpgrader(this, file, upgradeInfo.Log);
			upgrader.Upgrade50Snippet(upgradedFilePath);
		}

		private bool IsWordDocument(FileInfo file)
		{
			return IsFileExtensionMatch(file, WordExtensions);
		}

		private bool IsExcelWorkbook(FileInfo file)
		{
			return IsFileExtensionMatch(file, ExcelExtensions);
		}

		/// <summary>
		/// Accepts an extension only if its text after ".Atlas4" exactly matches a QueryType name;
		/// names starting with "Report" are compared with "Report" removed, e.g. a member ReportXyz
		/// matches ".Atlas4Xyz".
		/// </summary>
		private static bool IsSavedQueryExtensionSupported(string extension)
		{
			if (extension.ToLower().Contains("atlas4"))
			{
				var queryTypes = Enum.GetNames(typeof(QueryType)).ToList();
				foreach (var queryType in queryTypes.ToArray())
				{
					if (queryType.StartsWith("Report"))
					{
						queryTypes.Remove(queryType);
						queryTypes.Add(queryType.Replace("Report", ""));
					}
				}

				return queryTypes.Contains(GetExtensionQueryType(extension));
			}
			return false;
		}

		/// <summary>
		/// Removes the first seven characters, the length of ".Atlas4", e.g. ".Atlas4Xyz" becomes
		/// "Xyz"; the only caller reaches this after checking that the extension contains "atlas4".
		/// </summary>
		static string GetExtensionQueryType(string extension)
		{
			return extension.Substring(".Atlas4".Length);
		}

		private string _upgradeLogPath;

		public string UpgradeLogPath
		{
			get { return _upgradeLogPath; }
			set { Set(() => UpgradeLogPath, ref _upgradeLogPath, value); }
		}

		private int _errorCount;

		public int ErrorCount
		{
			get { return _errorCount; }
			set { Set(() => ErrorCount, ref _errorCount, value); }
		}

		private int _skippedCount;

		public int SkippedCount
		{
			get { return _skippedCount; }
			set { Set(() => SkippedCount, ref _skippedCount, value); }
		}

		private int _successCount;

		public int SuccessCount
		{
			get { return _successCount; }
			set { Set(() => SuccessCount, ref _successCount, value); }
		}

		private string _filterText;

		public string FilterText
		{
			// Returns an empty string for null, so callers can trim and split it.
			get { return _filterText ?? ""; }
			set
			{
				Set(() => FilterText, ref _filterText, value);
				FilterResult();
			}
		}

		/// <summary>
		/// Re-evaluates visibility for a snapshot of ProcessedItems on a background task, so items
		/// added later are not covered by this pass.
		/// </summary>
		private void FilterResult()
		{
			Task.Factory.StartNew(() =>
			{
				var items = ProcessedItems.ToList();
				foreach (var item in items)
				{
					UpdateItemVisibility(item);
				}
			});
			
		}

		/// <summary>
		/// Chooses the category flag first (errors, then upgraded, then skipped), then hides the
		/// item unless every filter word occurs in its text.
		/// </summary>
		private void UpdateItemVisibility(DocumentLogViewModel item)
		{

			if (item.HasErrors)
			{
				item.IsVisible = ShowError;
			}
			else if (item.IsUpgraded)
			{
				item.IsVisible = ShowUpgraded;
			}
			else if (!item.IsUpgraded)
			{
				item.IsVisible = ShowSkipped;
			}
			else
			{
				item.IsVisible = true;
			}

			if (item.IsVisible && !string.IsNullOrEmpty(FilterText))
			{
				// Splitting on single spaces can produce empty keys; IndexOf with an empty key
				// returns 0, so they never hide an item. "abc def" hides items that lack either
				// word, ignoring case.
				var keys = FilterText.Trim().Split(new char[] {' '});
				var txt = item.ToString();
				if (keys.Any(key => txt.IndexOf(key, StringComparison.InvariantCultureIgnoreCase) < 0))
				{
					item.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Shows any exception from the action as a message box instead of letting it propagate.
		/// </summary>
		private void SafeAction(System.Action act)
		{
			try
			{
				act();
			}
			catch (Exception e)
			{
				ShowErrorMessage("Unexpected exception: " + e);
			}
		}

		/// <summary>
		/// Each read of a command property builds a new RelayCommand.
		/// </summary>
		public RelayCommand UpgradeCommand
		{
			
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
						// Settings are saved before the run starts, so they are kept even if
						// Upgrade fails at once.
						View.SaveSettings();
						Upgrade(SourcePath, OutputPath);
					}
					catch (Exception e)
					{
						View.ShowError(e);
					}
				});
			}
		}

		public RelayCommand OpenUpgradeLogCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					SafeAction(() =>
					{
						Process.Start(UpgradeLogPath);
					});
				},
					() => !string.IsNullOrEmpty(UpgradeLogPath));
			}
		}

		public RelayCommand CopyUpgradeLogPathCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					SafeAction(() =>
					{
						ApplicationCore.Instance.SetClipboardText(UpgradeLogPath);
					});
				}, () => !string.IsNullOrEmpty(UpgradeLogPath));
			}
		}

		public RelayCommand ShowUpgradeLogInExplorerCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					SafeAction(() =>
					{
						// "/select," makes Explorer open the folder with the log file highlighted.
						Process.Start("explorer", "/select," + UpgradeLogPath);
					});
				}, () => !string.IsNullOrEmpty(UpgradeLogPath));
			}
		}

		public RelayCommand CancelCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
						Cancel();
					}
					catch (Exception e)
					{
						View.ShowError(e);
					}
				});
			}
		}

		public RelayCommand NavigateSourcePathCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
						string path;

						// When the source is a file, Explorer opens the folder that contains it.
						if (File.Exists(SourcePath))
						{
							path = Path.GetDirectoryName(SourcePath);
						}
						else
						{
							path = SourcePath;
						}
						Process.Start("explorer", path);
					}
					catch (Exception e)
					{
						View.ShowError(e);
					}
				});
			}
		}

		public RelayCommand NavigateOutputPathCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
						Process.Start("explorer", OutputPath);
					}
					catch (Exception e)
					{
						View.ShowError(e);
					}
				});
			}
		}

		public RelayCommand BrowseForSourceDirectoryCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
						var folder = View.ShowDirectoryPicker(SourcePath);
						if (folder != null)
						{
							SourcePath = folder.FullName;
						}
					}
					catch (Exception e)
					{
						View.ShowError(e);
					}
				});
			}
		}

		public RelayCommand BrowseForOutputDirectoryCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					try
					{
						var folder = View.ShowDirectoryPicker(OutputPath);
						if (folder != null)
						{
							OutputPath = folder.FullName;
						}
					}
					catch (Exception e)
					{
						View.ShowError(e);
					}
				});
			}
		}

		public RelayCommand BrowseForSourceFileCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					var excelFilter = GenerateDialogExtensionFilters(ExcelExtensions);

					var wordFilter = GenerateDialogExtensionFilters(WordExtensions);

					// Dialog filters alternate label and pattern, e.g. the Excel pattern is
					// "*.xlsx;*.xlsm;*.xltx;*.xltm".
					var filter = string.Format("Excel Workbooks ({0})|{0}|Word Document ({1})|{1}|Atlas 5 Saved Queries|*.Atlas4*|All files (*.*)|*.*",
					                           excelFilter, wordFilter);

					var file = View.ShowOpenFileDialog(filter);
					if (file != null)
					{
						SourcePath = file.FullName;
					}
				});
			}
		}

		private static string GenerateDialogExtensionFilters(string[] extensions)
		{
			return string.Join(";", extensions.Select(ext => string.Format("*.{0}", ext)));
		}

		/// <summary>
		/// Runs one recursive search per extension and joins the results in the array's order.
		/// </summary>
		private static List<FileInfo> GetFilesMatchingExtensions(DirectoryInfo sourceDir, string[] extensions)
		{
			return extensions.SelectMany(ext => sourceDir.GetFiles(string.Format("*.{0}", ext), SearchOption.AllDirectories)).ToList();
		}

		private static bool IsFileExtensionMatch(FileInfo file, string[] extensions)
		{
			// A substring test, so ".xlsx" matches "xlsx" and any longer extension containing it
			// would match as well.
			return extensions.Any(ext => file.Extension.ToLower().Contains(ext.ToLower()));
		}

		private void ShowErrorMessage(string message)
		{
			View.ShowMessageBox(message, AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
		}

		private void ShowInfoMessage(string message)
		{
			View.ShowMessageBox(message, AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
		}

		public string AppTitle
		{
			// The title is the version title followed by " - Upgrade Tool" and is used for every
			// message box.
			get { return string.Format("{0} - Upgrade Tool", CyriRen.Atlas6.Common.PCL.AtlasVersion.VersionTitle(null)); }
		}

		private string _connectionName;

		public string ConnectionName
		{
			get { return _connectionName; }
			set { Set(() => ConnectionName, ref _connectionName, value); }
		}




		private bool _isOverrideConnection;
		/// <summary>
		/// All three flags start true, so every category is visible until the user turns one off.
		/// </summary>
		private bool _showError = true;
		private bool _showSkipped = true;
		private bool _showUpgraded = true;

		public bool IsOverrideConnection
		{
			get { return _isOverrideConnection; }
			set { Set(() => IsOverrideConnection, ref _isOverrideConnection, value); }
		}

		public bool ShowError
		{
			get { return _showError; }
			// Each Show* setter re-runs FilterResult so visibility follows the new flag.
			set
			{ Set(() => ShowError, ref _showError, value);
				FilterResult();
			}
		}

		public bool ShowSkipped
		{
			get { return _showSkipped; }
			set {
				Set(() => ShowSkipped, ref _showSkipped, value);
				FilterResult();
			}
		}

		public bool ShowUpgraded
		{
			get { return _showUpgraded; }
			set
			{ Set(() => ShowUpgraded, ref _showUpgraded, value);
				FilterResult();
			}
		}
	}
}
