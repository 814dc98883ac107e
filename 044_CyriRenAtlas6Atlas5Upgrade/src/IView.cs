/*
 * Declares the window operations used during an upgrade: switching the upgrading state, reporting
 * progress, saving settings, and showing errors, message boxes and directory or file pickers.
 */
using System;
using System.IO;
using System.Windows;

namespace CyriRen.Atlas6.Atlas5Upgrade
{
    public interface IView
    {
        void SetViewState(bool isUpgrading);
        void SetProgress(int index, int count, bool hasError);
        void SaveSettings();
        void ShowError(Exception exception);
        /// <summary>
        /// Called with only a message, this shows an OK-only box with an empty title and no icon.
        /// </summary>
        MessageBoxResult ShowMessageBox(string message, string title = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None);
        DirectoryInfo ShowDirectoryPicker(string initialPath);
        FileInfo ShowOpenFileDialog(string filter);
    }
}
