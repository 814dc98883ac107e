/*
 * Style inspector for rich-text content. The open and reload commands import an RTF file with the
 * Telerik RtfFormatProvider into a RadDocument. That document is exported to a XAML string with
 * XamlFormatProvider and handed to Content.LoadContent. The file's full path is kept in
 * Content.LastOpenedFile, which enables the reload command and tells it which file to read again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using System;
using System.IO;
using Telerik.Windows.Documents.FormatProviders.Rtf;
using Telerik.Windows.Documents.FormatProviders.Xaml;
using Telerik.Windows.Documents.Model;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class RtfContentStyleInspectorViewModel : ViewModelBase, IStyleInspector
    {
        public RtfContentViewModel Content { get; private set; }

        public IAtlasController Atlas { get; private set; }

        public RtfContentStyleInspectorViewModel(RtfContentViewModel content, IAtlasController atlas)
        {
            Atlas = atlas;

            Content = content;
        }

        public RelayCommand OpenCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A null result from the dialog is ignored by LoadFile, so nothing is
                        // loaded.
                        var file = Atlas.View.ShowOpenDialog("", "Rich text files (*.rtf)|*.rtf");

                        LoadFile(file);
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to load rich text file", ex);
                    }
                }
                );
            }
        }

        private void LoadFile(FileInfo file)
        {
            if (file != null)
            {
                // The path is recorded before the import. A failed import therefore still leaves
                // it set, and Reload stays enabled for that file.
                Content.LastOpenedFile = file.FullName;

                var provider = new RtfFormatProvider();

                RadDocument document;
                // The stream is closed once the import finishes, before the export runs.
                using (var stream = file.OpenRead())
                {
                    document = provider.Import(stream);
                }

                var xamlProvider = new XamlFormatProvider();

                // The content receives XAML, not the original RTF text.
                string content = xamlProvider.Export(document);

                Content.LoadContent(content);
            }
        }

        public RelayCommand ReloadCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Unlike the PDF inspector, the existence check happens here. A missing
                        // file is silently skipped.
                        var file = new FileInfo(Content.LastOpenedFile);

                        if (file.Exists)
                        {
                            LoadFile(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to reload rich text file", ex);
                    }
                }
                , () => !string.IsNullOrEmpty(Content.LastOpenedFile));
            }
        }

        public string Title
        {
            get
            {
                return "Rich Text Options";
            }
        }
    }
}
