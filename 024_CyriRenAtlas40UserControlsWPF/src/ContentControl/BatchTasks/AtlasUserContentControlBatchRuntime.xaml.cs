namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;

	using AtlasCommon;

	using AtlasCommonClient.BatchUpload;

	public partial class AtlasUserContentControlBatchRuntime : BatchContentPaneBase
	{
		static AtlasUserContentControlBatchRuntime()
		{
			// Static field initializers run before this body, so the ids below are already set
			// here. The English defaults at the end of the class are overwritten by the localized
			// text. Any id missing from the returned dictionary makes the indexer throw, and the
			// type then fails to initialize.
			Dictionary<string, string> dict = AtlasLabelResource.GetLabels(new List<string>
        {
            STR_RUN_ID,
            STR_RESTART_ID,
            STR_RESUME_ID,
            STR_SKIP_ID,
            STR_RESET_ID,
            STR_START_TIME_ID,
            STR_END_TIME_ID,
            STR_TOTAL_TIME_ID,
            STR_INSERTED_ID,
            STR_UPDATED_ID,
            STR_DELETED_ID,
            STR_RECORDS_ID,
            STR_EXPAND_ID,
            STR_TOOLTIP_RUN_ID,
            STR_TOOLTIP_RESTART_ID,
            STR_TOOLTIP_SKIP_ID,
            STR_TOOLTIP_RESET_ID,
            STR_TOOLTIP_TOGGLE_ID,
            STR_TASK_DETAILS_ID,
            STR_UPLOAD_DETAILS_ID
        });
			STR_RUN = dict[STR_RUN_ID];
			STR_RESTART = dict[STR_RESTART_ID];
			STR_RESUME = dict[STR_RESUME_ID];
			STR_SKIP = dict[STR_SKIP_ID];
			STR_RESET = dict[STR_RESET_ID];
			STR_START_TIME = dict[STR_START_TIME_ID];
			STR_END_TIME = dict[STR_END_TIME_ID];
			STR_TOTAL_TIME = dict[STR_TOTAL_TIME_ID];
			STR_INSERTED = dict[STR_INSERTED_ID];
			STR_UPDATED = dict[STR_UPDATED_ID];
			STR_DELETED = dict[STR_DELETED_ID];
			STR_RECORDS = dict[STR_RECORDS_ID];
			STR_EXPAND = dict[STR_EXPAND_ID];
			STR_TOOLTIP_RUN = dict[STR_TOOLTIP_RUN_ID];
			STR_TOOLTIP_RESTART = dict[STR_TOOLTIP_RESTART_ID];
			STR_TOOLTIP_SKIP = dict[STR_TOOLTIP_SKIP_ID];
			STR_TOOLTIP_RESET = dict[STR_TOOLTIP_RESET_ID];
			STR_TOOLTIP_TOGGLE = dict[STR_TOOLTIP_TOGGLE_ID];
			STR_TASK_DETAILS = dict[STR_TASK_DETAILS_ID];
			STR_UPLOAD_DETAILS = dict[STR_UPLOAD_DETAILS_ID];
		}

		#region Interface

		/// <summary> Gets the batch runtime model. </summary>
		/// <value> The batch runtime model. </value>
		public BatchRuntimeModel BatchRuntimeModel
		{
			get
			{
				return _batchRuntimeModel;
			}
		}

		#endregion Interface

		#region Construstors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AtlasUserContentControlBatchRuntime" /> class.
		/// </summary>
		public AtlasUserContentControlBatchRuntime() : base(null, null)
		{
			// No model is created and DataContext stays unset, so the toolbar bindings have no
			// source.
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AtlasUserContentControlBatchRuntime"/> class.
		/// </summary>
		/// <param name="addin"> The addin. </param>
		/// <param name="navigationPane"> The navigation pane. </param>
		public AtlasUserContentControlBatchRuntime(IBatchAddIn addin, IBatchControlPane navigationPane) : base(addin, navigationPane)
		{
			this.InitializeComponent();

			// The completion callback restores the cursor when a run finishes.
			_batchRuntimeModel = new BatchRuntimeModel(addin, null, OnRunBatchCompleted);
			// The buttons model is assigned before DataContext is set. This way the
			// ButtonsViewModel.* bindings find it on their first evaluation.
			BatchRuntimeModel.ButtonsViewModel = new BatchButtonsViewModel();
			DataContext = BatchRuntimeModel;
		}

		#endregion Construstors and destructors

		#region Overrides of BatchContentPaneBase

		/// <summary>
		/// Handles a batch-wide event
		/// </summary>
		/// <param name="task"> The batch task. </param>
		public override void BatchTaskUpdated(BatchTask task)
		{
			// The model is updated first. The tree is then rebound to its current children. While
			// the view model is null, the previous items stay shown.
			BatchRuntimeModel.BatchTaskUpdated(task);
			if (BatchRuntimeModel.BatchTaskViewModel != null)
			{
				trv.ItemsSource = BatchRuntimeModel.BatchTaskViewModel.Children;
			}
		}

		/// <summary>
		/// Can be overriden to act on events raised by another pane.
		/// </summary>
		/// <param name="content">The content which the other pane has selected; supplied to
		/// this pane.</param>
		public override void OnPaneSelectionChanged(object content)
		{
		}

		/// <summary>
		/// In the event that the pane generated an error, this method will be called with
		/// the task having the IContentFrames belonging to the pane.
		/// </summary>
		/// <param name="task">The batch task being updated.</param> 
		public override void UpdateBatchTask(BatchTask task)
		{
		}

		#endregion Overrides of BatchContentPaneBase

		private readonly BatchRuntimeModel _batchRuntimeModel;

		private void OnRunBatchCompleted(object batchTask, EventArgs<bool> progress)
		{
			// Resets the cursor when the model reports the run finished.
			this.Cursor = Cursors.Arrow;
		}

		#region Events

		/// <summary>
		/// Called when user click on the Restart button.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void Event_Restart(object sender, RoutedEventArgs e)
		{
			// Each toolbar handler catches everything so that a failing model call is reported
			// instead of escaping the click event.
			try
			{
				BatchRuntimeModel.Restart();
			}
			catch (Exception ex)
			{
				ReportException("Restart failed", ex);
			}
		}

		/// <summary>
		/// Called when user click on the Resume button.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void Event_Resume(object sender, RoutedEventArgs e)
		{
			try
			{
				BatchRuntimeModel.Resume();
			}
			catch (Exception ex)
			{
				ReportException("Resume failed", ex);
			}
		}

		/// <summary>
		/// Called when user click on the Skip button.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void Event_Skip(object sender, RoutedEventArgs e)
		{
			try
			{
				BatchRuntimeModel.Skip();
			}
			catch (Exception ex)
			{
				ReportException("Skip failed", ex);
			}
		}

		/// <summary>
		/// Called when user click on the Reset button.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void Event_Reset(object sender, RoutedEventArgs e)
		{
			try
			{
				BatchRuntimeModel.Reset();
			}
			catch (Exception ex)
			{
				ReportException("Reset failed", ex);
			}
		}

		/// <summary>
		/// Called when user click on the Expand/Collapse button.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
		private void Event_ToggleExpansion(object sender, RoutedEventArgs e)
		{
			try
			{
				BatchRuntimeModel.ToggleExpansion();
			}
			catch (Exception ex)
			{
				ReportException("Toggle failed", ex);
			}
		}

		/// <summary>
		/// The entry is logged before the modal box is shown, so it is recorded while the dialog
		/// blocks the UI thread. The user sees only the exception's message under the task-details
		/// title.
		/// </summary>
		private static void ReportException(string message, Exception exception)
		{
			AtlasEventLog.Write("Batch runtime: " + message, exception);

			MessageBox.Show(exception.Message, STR_TASK_DETAILS, MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		#endregion

		#region Labels

		// ReSharper disable InconsistentNaming
#pragma warning disable 1591

		public static string STR_RUN_ID = "@LBL55";
		public static string STR_RESTART_ID = "@LBL257";
		public static string STR_RESUME_ID = "@LBL138";
		public static string STR_SKIP_ID = "@LBL112";
		public static string STR_RESET_ID = "@LBL22";

		public static string STR_START_TIME_ID = "@LBL33";
		public static string STR_END_TIME_ID = "@LBL71";
		public static string STR_TOTAL_TIME_ID = "@LBL136";

		public static string STR_INSERTED_ID = "@LBL282";
		public static string STR_UPDATED_ID = "@LBL3";
		public static string STR_DELETED_ID = "@LBL28";
		public static string STR_RECORDS_ID = "@LBL21";
		public static string STR_EXPAND_ID = "@LBL100";

		/// <summary>
		/// Tooltip ids reuse the button label ids, so each tooltip resolves to the same localized
		/// text as its button.
		/// </summary>
		public static string STR_TOOLTIP_RUN_ID = "@LBL55";
		public static string STR_TOOLTIP_RESTART_ID = "@LBL257";
		public static string STR_TOOLTIP_SKIP_ID = "@LBL112";
		public static string STR_TOOLTIP_RESET_ID = "@LBL22";
		public static string STR_TOOLTIP_TOGGLE_ID = "@LBL100";

		public static string STR_TASK_DETAILS_ID = "@LBL346";
		public static string STR_UPLOAD_DETAILS_ID = "@LBL308";

		public static string STR_RUN = "Run";
		public static string STR_RESTART = "Restart";
		public static string STR_RESUME = "Resume";
		public static string STR_SKIP = "Skip";
		public static string STR_RESET = "Reset";

		public static string STR_START_TIME = "Started:";
		public static string STR_END_TIME = "Ended:";
		public static string STR_TOTAL_TIME = "Total time:";

		public static string STR_INSERTED = "Inserted:";
		public static string STR_UPDATED = "Updated:";
		public static string STR_DELETED = "Deleted:";
		public static string STR_RECORDS = "Record(s)";
		public static string STR_EXPAND = "Expand";

		public static string STR_TOOLTIP_RUN = "Run/resume the batch task.";
		public static string STR_TOOLTIP_RESTART = "Restarts the batch task from the beginning.";
		public static string STR_TOOLTIP_SKIP = "Skips the first failed task.";
		public static string STR_TOOLTIP_RESET = "Resets the batch task without running it.";
		public static string STR_TOOLTIP_TOGGLE = "Toggles the expansion/collapse of all the tasks.";

		public static string STR_TASK_DETAILS = "Task details";
		public static string STR_UPLOAD_DETAILS = "Upload details";
#pragma warning restore

		#endregion

		public class BatchButtonsViewModel : INotifyPropertyChanged
		{
			#region Interface

			/// <summary>
			/// Gets or sets a value indicating whether [skip button is enabled].
			/// </summary>
			/// <value><c>true</c> if [skip button is enabled]; otherwise, <c>false</c>.</value>
			public bool SkipButtonIsEnabled
			{
				// The stored flag is kept apart from IsBusy. A button disabled only by IsBusy
				// comes back with its last stored state once IsBusy is cleared.
				get { return _skipButtonIsEnabled && !IsBusy; }
				set
				{
					_skipButtonIsEnabled = value;
					NotifyPropertyChanged("SkipButtonIsEnabled");
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether [restart button is enabled].
			/// </summary>
			/// <value><c>true</c> if [restart button is enabled]; otherwise, <c>false</c>.</value>
			public bool RestartButtonIsEnabled
			{
				get { return _restartButtonIsEnabled && !IsBusy; }
				set
				{
					_restartButtonIsEnabled = value;
					NotifyPropertyChanged("RestartButtonIsEnabled");
				}
			}

			/// <summary>
			/// Gets or sets the run resume label.
			/// </summary>
			/// <value>The run resume label.</value>
			public string RunResumeLabel
			{
				get { return _runResumeLabel; }
				set
				{
					_runResumeLabel = value;
					NotifyPropertyChanged("RunResumeLabel");
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether [run button is enabled].
			/// </summary>
			/// <value><c>true</c> if [run button is enabled]; otherwise, <c>false</c>.</value>
			public bool RunButtonIsEnabled
			{
				get { return _runButtonIsEnabled && !IsBusy; }
				set
				{
					_runButtonIsEnabled = value;
					NotifyPropertyChanged("RunButtonIsEnabled");
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether [reset button is enabled].
			/// </summary>
			/// <value><c>true</c> if [reset button is enabled]; otherwise, <c>false</c>.</value>
			public bool ResetButtonIsEnabled
			{
				get { return _resetButtonIsEnabled && !IsBusy; }
				set
				{
					_resetButtonIsEnabled = value;
					NotifyPropertyChanged("ResetButtonIsEnabled");
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether this instance is busy.
			/// </summary>
			/// <value>
			/// <c>true</c> if this instance is busy; otherwise, <c>false</c>.
			/// </value>
			public bool IsBusy
			{
				get
				{
					return _isBusy;
				}
				set
				{
					_isBusy = value;
					// A null property name tells WPF bindings that every property changed. This
					// matters because all four enabled getters depend on IsBusy, and each must be
					// re-read when it flips.
					NotifyPropertyChanged(null);
				}
			}

			#region Implementation of INotifyPropertyChanged

			/// <summary>
			/// Occurs when a property value changes.
			/// </summary>
			public event PropertyChangedEventHandler PropertyChanged;

			#endregion Implementation of INotifyPropertyChanged

			#endregion Interface

			#region Construstors and destructors

			/// <summary>
			/// All buttons start disabled with the Run label. No listener is attached yet, so these
			/// setters raise nothing.
			/// </summary>
			public BatchButtonsViewModel()
			{
				RunButtonIsEnabled = false;
				RestartButtonIsEnabled = false;
				SkipButtonIsEnabled = false;
				ResetButtonIsEnabled = false;
				RunResumeLabel = STR_RUN;
			}

			#endregion Construstors and destructors

			#region Methods

			public void UpdateButtonsState(BatchTask batchTask)
			{
				if (batchTask != null)
				{
					ResetButtonIsEnabled = false;

					// Reset is enabled once any task has left Pending. Run stays enabled while any
					// task is neither Completed nor Skipped. For example, statuses Completed,
					// Error and Pending give Reset true and Run true. All Pending gives Reset
					// false and Run true. An empty list leaves both false.
					List<Task> tasks = batchTask.GetAllTasks();
					bool allFinished = true;
					foreach (var task in tasks)
					{
						if (task.TaskStatus.TaskStatus != TaskStatus.Ready)
						{
							ResetButtonIsEnabled = true;
						}

						bool isFinished = task.TaskStatus.TaskStatus == TaskStatus.Success ||
										  task.TaskStatus.TaskStatus == TaskStatus.Skipped;
						if (isFinished == false)
						{
							allFinished = false;
						}
					}

					RunButtonIsEnabled = !allFinished;

					// The label, Restart and Skip follow the batch's own status, not the
					// individual tasks.
					switch (batchTask.TaskStatus.TaskStatus)
					{
						case TaskStatus.Ready:
						case TaskStatus.Success:
							RunResumeLabel = STR_RUN;
							RestartButtonIsEnabled = false;
							SkipButtonIsEnabled = false;
							break;

						case TaskStatus.Failure:
						case TaskStatus.Skipped:
							RunResumeLabel = STR_RESUME;
							RestartButtonIsEnabled = true;
							SkipButtonIsEnabled = true;
							break;

						// Any other batch status throws here, after Run and Reset have already
						// been updated.
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
				else
				{
					RunButtonIsEnabled = false;
					RestartButtonIsEnabled = false;
					SkipButtonIsEnabled = false;
					ResetButtonIsEnabled = false;
				}
			}

			#endregion Methods

			#region Privates

			#region Fields

			private bool _skipButtonIsEnabled;
			private bool _restartButtonIsEnabled;
			private string _runResumeLabel;
			private bool _runButtonIsEnabled;
			private bool _resetButtonIsEnabled;
			private bool _isBusy;
			/// <summary>
			/// Raises only when a listener is attached. A null name means all properties changed.
			/// </summary>
			private void NotifyPropertyChanged(String property)
			{
				if (null != PropertyChanged)
					PropertyChanged(this, new PropertyChangedEventArgs(property));
			}

			#endregion Fields

			#endregion Privates

		}
	}
}
