/*
 * Style inspector for PDF content. One command lets the user pick a new PDF file and another
 * reloads the file at the content's recorded source path. Both go through LoadPdfContent, which
 * reads the whole file and hands its path and bytes to Content.Load.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using System;
using System.IO;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class PdfContentStyleInspectorViewModel : ViewModelBase, IStyleInspector
    {
        public PdfContentViewModel Content { get; set; }

        private AtlasController Atlas { get; set; }

        public PdfContentStyleInspectorViewModel(PdfContentViewModel content, AtlasController atlas)
        {
            Content = content;
            Atlas = atlas;
        }

        public string Title
        {
            get { return "Pdf Options"; }
        }

        public RelayCommand ChangePdfCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The dialog's result goes straight to LoadPdfContent, which ignores a
                        // null or missing file.
                        var file = Atlas.View.ShowOpenDialog("Select pdf", "Pdf Files (*.pdf)|*.pdf");

                        LoadPdfContent(file);
                    }
                    catch (Exception)
                    {
                        // The exception's details are dropped and only a fixed message is shown.
                        Atlas.View.ShowErrorMessage("Failed to change pdf document");
                    }
                }
                );
            }
        }

        private void LoadPdfContent(FileInfo file)
        {
            if (file != null && file.Exists)
            {
                // The full file is read into memory and passed together with its path.
                Content.Load(file.FullName, File.ReadAllBytes(file.FullName));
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
                        // Reloads from the same path. If the file no longer exists, LoadPdfContent
                        // does nothing and no error is shown.
                        var file = new FileInfo(Content.SourceFileName);

                        LoadPdfContent(file);
                    }
                    catch (Exception)
                    {
                        Atlas.View.ShowErrorMessage("Failed to reload pdf document");
                    }
                }
                , () => !string.IsNullOrWhiteSpace(Content.SourceFileName));
            }
        }
    }
}
