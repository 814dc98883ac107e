/*
 * Describes how a dialog or pane-modal window should be shown and is built fluently: the
 * constructor fills defaults, and the factory and Set methods adjust them, each returning the same
 * instance. The Window property links the parameter to an open window. Hide, Unhide and Close act
 * on it only while it is set, IsOpen reports whether it is set, and RaiseClosed clears it and runs
 * the close action.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ShowDialogParameter
    {
        /// <summary>
        /// Defaults are a title from AtlasVersion.VersionTitle, docking beside the pane and closing
        /// on Escape; the size limits stay null until they are set.
        /// </summary>
        public ShowDialogParameter(object viewModel)
        {
            Title = AtlasVersion.VersionTitle();
            ViewModel = viewModel;
            IsDockBesidePane = true;
            IsCloseOnEscape = true;
        }

        /// <summary>
        /// Pane-modal at width 300, keeping the constructor's docked default.
        /// </summary>
        public static ShowDialogParameter CreatePaneModal(object viewModel) => new ShowDialogParameter(viewModel).SetWidth(Width300);

        public static ShowDialogParameter CreateWidePaneModal(object viewModel = null) => new ShowDialogParameter(viewModel).SetWidth(Width390);

        /// <summary>
        /// The only factory that turns docking off; its width is 450.
        /// </summary>
        public static ShowDialogParameter CreateWindow(object viewModel) => new ShowDialogParameter(viewModel).SetWidth(Width450).DockBesidePane(false);

        public const int Width300 = 300;
        public const int Width390 = 390;
        public const int Width450 = 450;

        public const int Height400 = 400;
        public const int Height500 = 500;
        public const int Height600 = 600;

        /// <summary>
        /// Null means not open; within this class it is only ever cleared, in RaiseClosed.
        /// </summary>
        public IWindow Window { get; set; }

        public string Title { get; set; }

        public object ViewModel { get; set; }
        
        public IAtlasTaskPane TaskPane { get; set; }

        public int? Width { get; set; }
        public int? Height { get; set; }

        public int? MinWidth { get; set; }
        public int? MinHeight { get; set; }

        public int? MaxWidth { get; set; }
        public int? MaxHeight { get; set; }

        public bool IsDockBesidePane { get; set; }

        public ShowDialogParameter SetTaskPane(IAtlasTaskPane pane)
        {
            TaskPane = pane;
            return this;
        }

        public ShowDialogParameter SetTitle(string title)
        {
            Title = title;
            return this;
        }

        /// <summary>
        /// Delegates to SetWidth and SetHeight, so a null argument clears that dimension instead of
        /// keeping its earlier value.
        /// </summary>
        public ShowDialogParameter SetSize(int? width, int? height)
        {
            SetWidth(width);
            SetHeight(height);
            return this;
        }

        public ShowDialogParameter SetHeight(int? height)
        {
            Height = height;
            return this;
        }

        public ShowDialogParameter SetWidth(int? width)
        {
            Width = width;
            return this;
        }

        public ShowDialogParameter SetMinSize(int? width, int? height)
        {
            MinWidth = width;
            MinHeight = height;
            return this;
        }

        /// <summary>
        /// Called with no arguments, it clears both maximums.
        /// </summary>
        public ShowDialogParameter SetMaxSize(int? width = null, int? height = null)
        {
            MaxWidth = width;
            MaxHeight = height;
            return this;
        }

        public ShowDialogParameter SetViewModel(object viewModel)
        {
            ViewModel = viewModel;
            return this;
        }

        public ShowDialogParameter DockBesidePane(bool isDockBesidePane)
        {
            IsDockBesidePane = isDockBesidePane;
            return this;
        }

        public ShowDialogParameter OnClose(Action closeAction)
        {
            CloseAction = closeAction;
            return this;
        }

        public void RaiseClosed()
        {
            // Cleared before the close action runs, so IsOpen is already false inside that
            // callback.
            Window = null;
            if (CloseAction != null)
            {
                CloseAction();
            }
        }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Does nothing when no window is attached; Unhide and Close follow the same rule.
        /// </summary>
        public void Hide()
        {
            if (Window != null)
            {
                Window.Hide();
            }
        }

        public void Unhide()
        {
            if (Window != null)
            {
                Window.Unhide();
            }
        }

        public void Close()
        {
            if (Window != null)
            {
                Window.Close();
            }
        }

        public bool IsCloseOnEscape { get; set; }

        public ShowDialogParameter CloseOnEscape(bool isCloseOnEscape)
        {
            IsCloseOnEscape = isCloseOnEscape;
            return this;
        }

        public bool IsOpen => Window != null;
    }
}
