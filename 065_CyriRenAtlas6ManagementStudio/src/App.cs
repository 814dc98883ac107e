/*
 * Sets up app-wide crash handling and display culture. The static constructor prepares the MVVM
 * Light dispatcher helper once per process. The instance constructor sends unhandled exceptions
 * from the UI dispatcher and the AppDomain to the Atlas event log and a message box. Both handlers
 * then end the process with exit code 1.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using GalaSoft.MvvmLight.Threading;
using CyriRen.Atlas6.Common;
using System.Globalization;
using System.Windows.Threading;
using System.Diagnostics;

namespace CyriRen.Atlas6.ManagementStudio
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private const string MessagePrefix = "Atlas Management Studio has encountered an unexpected exception";
    private const string AppTitle = "Atlas Management Studio";

    static App()
    {
      try
      {
        // This runs in the static constructor, before any App instance exists, so DispatcherHelper
        // captures the dispatcher of the thread that creates the application.
        DispatcherHelper.Initialize();
      }
      catch (Exception ex)
      {
        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Designer);          
        // A rethrow from a static constructor surfaces as a TypeInitializationException, so the
        // App type stays unusable and startup fails.
        throw;
      }
    }
    
    public App()
    {
      // trap unhandled exceptions
      AppDomain.CurrentDomain.UnhandledException += OnAppDomainException;
      Dispatcher.UnhandledException += OnDispatcherException;
      // Make sure that Converter and data context fields (e.g. dates) handle culture dependencies.
      InitializeComponent();
      // WPF's default Language is en-US whatever the system culture is. Overriding the metadata on
      // FrameworkElement makes every element inherit the user's tag, e.g. de-DE.
      FrameworkElement.LanguageProperty.OverrideMetadata(
        typeof(FrameworkElement),
        new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
    }

    /// <summary>
    /// Handle exceptions in WPF's main thread...
    /// </summary>
    private void OnDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      var exceptionToLog = e.Exception;
      var formattedMessage = $"{MessagePrefix} in WPF's Dispatcher\r\n\r\n{exceptionToLog.Message}\r\n\r\n{exceptionToLog.StackTrace}";
      AtlasEventLog.Write(formattedMessage, exceptionToLog, EventLogEntryType.Error);

      if (exceptionToLog.InnerException != null)
      {
        // The inner exception goes only into the message box text, ahead of a separator. The log
        // already received the whole exception object.
        formattedMessage = exceptionToLog.InnerException + "\r\n============\r\n" + formattedMessage;
      }
      MessageBox.Show(formattedMessage, AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);

      Environment.Exit(1);
    }

    /// <summary>
    /// Handle exceptions in the AppDomain...
    /// </summary>
    private void OnAppDomainException(object sender, UnhandledExceptionEventArgs e)
    {
      // ExceptionObject need not be an Exception. In that case only the generic prefix is shown
      // and nothing is logged.
      var exceptionToLog = e.ExceptionObject as Exception;
      if (exceptionToLog != null)
      {
        var formattedMessage = $"{MessagePrefix} on the AppDomain\r\n\r\n{exceptionToLog.Message}\r\n\r\n{exceptionToLog.StackTrace}";
        AtlasEventLog.Write(formattedMessage, exceptionToLog, EventLogEntryType.Error);
        MessageBox.Show(formattedMessage, AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
      else
      {
        MessageBox.Show(string.Format("{0} on the AppDomain", MessagePrefix), AppTitle);
      }

      Environment.Exit(1);
    }
  }
}
