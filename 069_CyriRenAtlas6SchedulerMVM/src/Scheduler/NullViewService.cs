/*
 * Stands in for the real view service when no window exists: display, browse and window actions do
 * nothing, OpenFile returns no files, and Title reports the app title. Methods that must hand back
 * a timer, dispatcher, folder, message box result or window settings throw NotImplementedException
 * instead, so code using this object must not call them.
 */
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
	public class NullViewService : IViewService
	{
		public string Title { get; } = Constants.APP_TITLE;

		public void ShowDialog(ShowDialogParameter parameter)
		{
		}

		public string[] OpenFile(string title, string extension)
		{
			// An empty array lets callers treat the call as a file selection that picked nothing.
			return new string[] { };
		}

		public void BrowseFile(string file)
		{
		}

		public ITimer CreateInterval()
		{
			throw new NotImplementedException("Not supported by null object");
		}

		public Dispatcher GetDispatcher()
		{
			throw new NotImplementedException("Not supported by null object");
		}

		public void ShowInfoMessage(string message)
		{
		}

		public void RevalidateCommandCanExecutes()
		{
		}

		public DirectoryInfo OpenFolder()
		{
			throw new NotImplementedException("Not supported by null object");
		}

		public MessageBoxResult ShowMessageBox(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
		{
			throw new NotImplementedException("Not supported by null object");
		}

		public WindowSettings GetWindowsSettings(ISchedulerWindow schedulerView)
		{
			throw new NotImplementedException("Not supported by null object");
		}

		public void SetWindowsSettings(WindowSettings settings, ISchedulerWindow view)
		{
		}

		public void BrowseFolder(string directory)
		{
		}

		public void ShowError(string message, Exception ex)
		{
		}

		public void ShowErrorExtended(string message, string text)
		{
		}

		/// <summary>
		/// No initializer or setter assigns it, so it is always null.
		/// </summary>
		public ITaskBarStatus TaskBarInfo { get; }

		public void ActivateWindow()
		{
		}

		public void HideWindow()
		{
		}

		public void ShowToast(string message, bool isError, Action clickAction)
		{
		}

		public void Shutdown()
		{
		}

		public void Bundle()
		{
		}
	}
}
