/*
 * Main shell window. It publishes itself as WindowsManager.MainWindow so popups get an owner, and
 * it answers view-model messages to close the app, show a wait cursor or restore the cursor. Wait
 * requests nest through a static cursor stack. Placement and splitter width are restored from user
 * settings on load and saved on close, and the window is moved back onto the primary screen when
 * its caption can't be reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyriRen.Atlas6.ManagementStudio.Classes;
using CyriRen.Atlas6.ManagementStudio.MVM;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using GalaSoft.MvvmLight.Messaging;
using WindowState = System.Windows.WindowState;
using Screen = System.Windows.Forms.Screen;
using SystemInformation = System.Windows.Forms.SystemInformation;
using Point = System.Drawing.Point;
using MessageBox = System.Windows.MessageBox;
using Constants = CyriRen.Atlas6.ManagementStudio.MVM.Constants;

namespace CyriRen.Atlas6.ManagementStudio
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// The stack is shared by all instances and locked on itself. When it is not empty, its top is
    /// the cursor forced on the whole application.
    /// </summary>
    private static readonly Stack<Cursor> s_cursorStack = new Stack<Cursor>();

    public MainWindow()
    {
      Dispatcher.UnhandledException += delegate(object sender, DispatcherUnhandledExceptionEventArgs e)
      {
        AtlasEventLog.Write(e.Exception, AtlasEventLog.EventSource.ManagementStudio);
        MessageBox.Show(e.Exception.ToString());
      };

      InitializeComponent();
      Title = Title + " " + AtlasVersion.VersionNumber();

      WindowsManager.MainWindow = this;

      Closing += delegate(object s, CancelEventArgs e)
      {
        ViewModelLocator.Cleanup();
      };

      // Each handler takes the message string and ignores it; only the token picks the action.
      Messenger.Default.Register<string>(this, Constants.MessageToken.CloseApp, msg => Close());
      Messenger.Default.Register<string>(this, Constants.MessageToken.SetWaitCursor, SetWaitCursor);
      Messenger.Default.Register<string>(this, Constants.MessageToken.RestoreCursor, RestoreCursor);
    }

    internal static int CursorStackCount
    {
      get
      {
        return s_cursorStack.Count;
      }
    }

    internal void SetWaitCursor(string empty)
    {
      var dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
      // Invoke runs synchronously on the UI thread, where Mouse.OverrideCursor has to be set, so
      // the call returns only after the cursor has changed.
      dispatcher.Invoke(new Action((() =>
      {
        lock (s_cursorStack)
        {
          var cursor = Cursors.Wait;
          s_cursorStack.Push(cursor);
          Mouse.OverrideCursor = cursor;
        }
      })));
    }

    internal void RestoreCursor(string empty)
    {
      var dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
      dispatcher.Invoke(new Action((() =>
      {
        lock (s_cursorStack)
        {
          // Each restore must match an earlier SetWaitCursor, since Pop on an empty stack throws.
          // Example: two waits and one restore leave one Wait entry, so the cursor stays busy. The
          // second restore empties the stack, and null gives the per-element cursors back.
          s_cursorStack.Pop();

          var cursor = s_cursorStack.Count > 0 ? s_cursorStack.Peek() : null;
          if (cursor != Mouse.OverrideCursor)
          {
            Mouse.OverrideCursor = cursor;
          }
        }
      })));
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        var settings = new ManagementStudioUserSettings
        {
          WindowPlacement =
          {
            Left = (float)Left,
            Top = (float)Top,
            Width = (float)Width,
            Height = (float)Height,
            WindowState = WindowState
          },
          SplitterPos = splitterGrid.ColumnDefinitions[0].Width.Value
        };
        settings.Save();
      }
      catch (Exception ex)
      {
        // A failed save is only reported and does not keep the window from closing or skip the
        // shutdown command.
        MessageBox.Show(this, ex.Message, null, MessageBoxButton.OK, MessageBoxImage.Hand);
      }

      var viewModel = DataContext as MainViewModel;
      viewModel.ShutdownCommand.Execute(null);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        var settings = ManagementStudioUserSettings.Load();
        // A saved Height of zero means no placement was stored yet, so the XAML sizes and splitter
        // width are kept.
        if (!settings.WindowPlacement.Height.Equals(0d))
        {
          Left = settings.WindowPlacement.Left;
          Top = settings.WindowPlacement.Top;
          Width = settings.WindowPlacement.Width;
          Height = settings.WindowPlacement.Height;
          WindowState = settings.WindowPlacement.WindowState;

          // This runs after the saved position is applied, because a monitor that was there when
          // it was saved may be gone.
          MoveToPrimaryScreenIfHidden();

          splitterGrid.ColumnDefinitions[0].Width = new GridLength(settings.SplitterPos);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.Message, null, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      // The check is repeated on every activation, e.g. after the display layout has changed while
      // the app runs.
      MoveToPrimaryScreenIfHidden();
    }

    /// <summary>
    /// Moves the window to the top left corner of the primary screen when its caption would not be reachable.
    /// </summary>
    private void MoveToPrimaryScreenIfHidden()
    {
      var location = new Point((int)Left, (int)Top);
      var size = new Size((int)Width, (int)Height);
      if (WindowWouldBeVisible(location, size)) return;

      var primaryScreen = Screen.AllScreens.FirstOrDefault(s => s.Primary);
      Left = primaryScreen.Bounds.Left;
      Top = primaryScreen.Bounds.Top;
    }

    protected bool WindowWouldBeVisible(Point wndLocation, Size wndSize)
    {
      // Screen.FromPoint returns the nearest screen when the point lies on none.
      var screen = Screen.FromPoint(wndLocation);
      var captionHeight = SystemInformation.CaptionHeight;

      // The top edge must be on the screen with one caption height below it, and a caption height
      // of the window's width must overlap horizontally. Example on a 1920x1080 screen with
      // caption 23: Top 1070 fails because 1093 exceeds 1080, while Left -700 with Width 800
      // passes since 77 is at least 0.
      return screen.Bounds.Bottom >= wndLocation.Y + captionHeight
             && screen.Bounds.Top <= wndLocation.Y
             && screen.Bounds.Left <= wndLocation.X + wndSize.Width - captionHeight
             && screen.Bounds.Right >= wndLocation.X + captionHeight;
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F5)
      {
        // Recipients registered for the F5Refresh token do the refresh; the window only forwards
        // the key.
        Messenger.Default.Send(string.Empty, Constants.MessageToken.F5Refresh);
      }
    }
  }
}
