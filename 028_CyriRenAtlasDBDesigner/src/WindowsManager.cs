/*
 * Creates non-resizable 600 by 600 windows and pushes each one onto a stack of open windows, so
 * CloseWindow can close the most recently created window. Each window pops the stack as it closes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas.DBDesigner
{
    public static class WindowsManager
    {
        private static readonly Stack<Window> ModalWindows = new Stack<Window>();

        public static Window CreateWindow(string title, object content)
        {
            Window window = new Window
            {
                Title = title,
                ResizeMode = ResizeMode.NoResize,
                Height = 600,
                Width = 600
            };

            if (content != null)
            {
                window.Content = content;
            }

            window.Closing += (object sender, CancelEventArgs e) =>
            {
                ModalWindows.Pop();
            };
                
            ModalWindows.Push(window);

            return window;
        }

        public static void CloseWindow()
        {
            // Peek throws InvalidOperationException when the stack is empty. The stack entry is
            // removed by the Closing handler, not here.
            ModalWindows.Peek().Close();
        }
    }
}
