/*
 * Builds PopupWindow instances centred on an owner and tracks modal ones on a stack, so
 * CloseWindow can end the topmost with a result. The overloads without an owner use MainWindow,
 * which MainWindow's constructor sets.
 */
using System.Collections.Generic;
using System.Windows;
using CyriRen.Atlas6.ManagementStudio.Windows;

namespace CyriRen.Atlas6.ManagementStudio
{
  /// <summary>
  /// Windows manager. Popup child windows from main window..
  /// </summary>
  public static class WindowsManager
  {
    /// <summary>
    /// Default window with Modal.
    /// </summary>
    public static PopupWindow CreateWindow(string title, object content)
    {
      // The default popup is 600 by 600, modal and not resizable.
      return CreateWindow(MainWindow, title, content, 600, 600);
    }

    /// <summary>
    /// Window with modal.
    /// </summary>
    public static PopupWindow CreateWindow(string title, object content, int width, int height, bool modal = true, ResizeMode resizeMode = ResizeMode.NoResize)
    {
      return CreateWindow(MainWindow, title, content, width, height, modal, resizeMode);
    }

    public static PopupWindow CreateWindow(Window owner, string title, object content, int width, int height, bool modal = true, ResizeMode resizeMode = ResizeMode.NoResize)
    {
      var window = new PopupWindow
      {
        Owner = owner,
        Title = title,
        ResizeMode = resizeMode,
        Height = height,
        Width = width,
        WindowStartupLocation = WindowStartupLocation.CenterOwner
      };

      // in some cases : content is bind using x:name ..
      if (content != null)
      {
        window.Content = content;
      }

      if (modal)
      {
        // Nothing is shown here; modal only registers the window on the stack.
        AddModalWindow(window);
      }

      return window;
    }

    public static void AddModalWindow(Window window)
    {
      // Pop removes the top entry whichever window closed, so tracked windows have to close
      // last-in first-out to keep the stack matched.
      window.Closed += (sender, e) => ModalWindows.Pop();
      ModalWindows.Push(window);
    }

    public static void CloseWindow(bool dialogResult)
    {
      var window = GetCurrentOpenedWindow();
      if (window == null) return;
      // DialogResult is what the caller's ShowDialog returns.
      window.DialogResult = dialogResult;
      window.Close();
    }

    public static Window GetCurrentOpenedWindow()
    {
      Window window = null;
      if (ModalWindows.Count > 0)
      {
        window = ModalWindows.Peek();
      }

      return window;
    }

    public static Window MainWindow { get; set; }
    private static readonly Stack<Window> ModalWindows = new Stack<Window>();
  }
}
