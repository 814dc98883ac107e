/*
 * Actions an upload hub item invokes on its host: copy, inspect, runtime view, delete, rename and
 * template preview, each given the item. Paste is a RelayCommand, and design-upload availability
 * is exposed both as a flag and as a WPF Visibility.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Hub
{
    /// <summary>
    /// Provides properties/methods to run an Upload Hub item.
    /// </summary>
    public interface IUploadHubItemCallback
    {
        void CopySnippet(UploadHubItemViewModelBase item);
        RelayCommand PasteSnippetCommand { get; }
        void Inspect(UploadHubItemViewModelBase item);
        void Runtime(UploadHubItemViewModelBase item);
        void Delete(UploadHubItemViewModelBase item);
        void Rename(UploadHubItemViewModelBase item, string newTitle);
        void PreviewTemplate(UploadHubItemViewModelBase item);
        bool CanDesignUpload { get; }
        Visibility DesignUploadVisibility { get; }
    }
}
