/*
 * Sets up the WPF application, its global exception handling and its startup sequence. The
 * constructor hooks handlers for unhandled exceptions on the AppDomain and on the Dispatcher,
 * registers this assembly's view templates and sets the UI language. The startup handler parses
 * command-line options, builds a SimpleIoc container that ServiceLocator returns, and registers
 * services and the main view model. It then initializes and loads projects, optionally imports a
 * project and selects a page, and binds and shows the maximized window. Both exception handlers
 * write to the event log, show a message box and exit with code 1.
 */
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.DesktopClient.MVM;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using CyriRen.Atlas6.DesktopClient.Shared;
using CyriRen.Atlas6.DesktopClient.Shared.Services;
using CyriRen.Atlas6.DesktopClient.Shared.View;
using CommonServiceLocator;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace CyriRen.Atlas6.DesktopClient
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private const string MessagePrefix = "Atlas has encountered an unexpected exception";

		public App()
		{
			// These handlers are attached before InitializeComponent, so failures while the XAML
			// loads are also reported.
			AppDomain.CurrentDomain.UnhandledException += OnAppDomainException;
			Dispatcher.UnhandledException += OnDispatcherException;
			ViewModelDataTemplateSelector.RegisterAssembly(typeof(DesktopClientContent).Assembly);

			InitializeComponent();

			// Every FrameworkElement's default Language now follows the current culture, so bound
			// numbers and dates are formatted for the user's locale.
			FrameworkElement.LanguageProperty.OverrideMetadata(
				typeof(FrameworkElement),
				new FrameworkPropertyMetadata(
						XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		private void OnDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			var exception = e.Exception;
			var exceptionMessage = $"{MessagePrefix} in WPF's Dispatcher\r\n\r\n{exception.Message}\r\n\r\n{exception.StackTrace}";
			AtlasEventLog.Write(exceptionMessage, exception, EventLogEntryType.Error);

			// The inner exception's full text goes only into the message box; the event log entry
			// written above holds just the outer message.
			if (exception.InnerException != null)
				exceptionMessage = $"{exception.InnerException}\r\n============\r\n" + exceptionMessage;

			MessageBox.Show(exceptionMessage, "Atlas", MessageBoxButton.OK, MessageBoxImage.Asterisk);

			// Safety shutdown
			Environment.Exit(1);
		}

		private void OnAppDomainException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject can be an object that is not an Exception, and then only the generic
			// prefix is shown.
			var exception = e.ExceptionObject as Exception;
			if (exception != null)
			{
				var exceptionMessage = $"{MessagePrefix} on the AppDomain\r\n\r\n{exception.Message}\r\n\r\n{exception.StackTrace}";
				AtlasEventLog.Write(exceptionMessage, exception, EventLogEntryType.Error);
				MessageBox.Show(exceptionMessage, "Atlas", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				MessageBox.Show($"{MessagePrefix} on the AppDomain", "Atlas");
			}

			// Safety shutdown
			Environment.Exit(1);
		}

		private async void OnAppStartup(object sender, StartupEventArgs e)
		{
			try
			{
				var options = new ApplicationOptions(e.Args);

				// setup our DI
				var ioc = new SimpleIoc();
				ServiceLocator.SetLocatorProvider(() => ioc);

				// Register services with the DI
				var window = new MainWindow();
				window.WindowState = WindowState.Maximized;

				ioc.Register<IDialogService>(() => new DialogService());
				ioc.Register<IMainWindow>(() => window);
				ioc.Register<IAddInView>(() => new DesktopAddInView());

				// The view model gets the container after the dialog service, window and add-in
				// view are registered, so it can resolve them.
				var mainViewModel = new MainViewModel(ioc);
				ioc.Register(() => mainViewModel);

				window.Closing += (w, s) => mainViewModel.OnShutdown();

				// Initialization has to finish before projects are loaded or a project file is
				// imported.
				await mainViewModel.InitializeAsync();
				mainViewModel.LoadAllProjects();

				// Check to see if the user just wants to open a project
				if (!string.IsNullOrEmpty(options.OpenProject) && mainViewModel.ImportProjectFile(options.OpenProject, false))
				{
					// they may also want to select a page
					if (options.ShowPage.HasValue)
						mainViewModel.SetActivePage((int)options.ShowPage.Value);
				}

				// set the main window data context (bindings)
				window.DataContext = mainViewModel;

				// done - show our ui
				window.Show();
			}
			catch (ArgumentException ae)
			{
				// Bad options, such as "/p" with no valid number after it, end here with exit code
				// 0 before the window is shown.
				MessageBox.Show(ae.Message, AtlasVersion.VersionTitle("Desktop Client"));
				Environment.Exit(0);
			}
		}
	}
}
