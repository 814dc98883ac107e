/*
 * Tracks popup windows on a stack so the newest modal one can be found and closed from anywhere.
 * CreateWindow builds a popup centered on its owner and, when modal, registers it. Its Closing
 * handler pops the stack, and CloseWindow and GetCurrentOpenedWindow act on the top entry.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Designer.DB.Views.Windows;
using System.Windows;
using System.ComponentModel;

namespace CyriRen.Atlas6.Designer.DB.Views.Classes {
    public static class WindowsManager {
        /// <summary>
        /// The top entry is the newest registered window, so windows must close newest first for
        /// the pops to match.
        /// </summary>
        static readonly Stack<Window> ModalWindows = new Stack<Window>();

        /// <summary>
        /// Defaults to a 600 by 600 modal popup that cannot be resized.
        /// </summary>
        public static PopupWindow CreateWindow(Window ownerWindow, string title, object content) {
            return CreateWindow(ownerWindow, title, content, 600, 600);
        }
        
        public static PopupWindow CreateWindow(Window ownerWindow, string title, object content, int width, int height, bool modal = true, ResizeMode resizeMode = ResizeMode.NoResize) {
            PopupWindow window = new PopupWindow {
                Owner = ownerWindow,
                Title = title,
                ResizeMode = resizeMode,
                Height = height,
                Width = width,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            if (content != null) {
                window.Content = content;
            }

            if (modal) {
                AddModalWindow(window);
            }

            return window;
        }

        public static void AddModalWindow(Window window) {
            window.Closing += (sender, e) => {
                // Pops whichever window is on top, not necessarily the sender.
                ModalWindows.Pop();
            };
            ModalWindows.Push(window);
        }

        public static void CloseWindow() {
            // Throws when no window is registered.
            ModalWindows.Peek().Close();
        }
        
        public static void CloseWindow(bool dialogResult) {
            Window window = GetCurrentOpenedWindow();
            // An empty stack gives null, so nothing happens.
            if (window != null) {
                window.DialogResult = dialogResult;
                window.Close();
            }
        }
        
        public static Window GetCurrentOpenedWindow() {
            Window window = null;
            if (ModalWindows.Count > 0) {
                window = ModalWindows.Peek();
            }
            return window;
        }
    }
}
