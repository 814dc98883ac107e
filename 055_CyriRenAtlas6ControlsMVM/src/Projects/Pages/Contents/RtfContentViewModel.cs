/*
 * Holds a rich text item's document text in the Xaml property, together with whether it is
 * interactive, the last opened file, and the border and background carried by SelectionStyle.
 * ToModel stores the text as Base64 of its UTF-16 bytes and the background as an invariant color
 * string. FromModel reverses both and takes the Title as Id.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows.Media;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class RtfContentViewModel : ContentViewModelBase
    {
        public string Xaml
        {
            // Null is read back as empty, so ToModel never encodes null.
            get { return _rtf ?? string.Empty; }
            set { Set(() => Xaml, ref _rtf, value); }
        }

        public RtfTextStyleViewModel SelectionStyle { get; set; }

        public IRtfContentView RtfView { get; set; }

        public bool IsInteractive
        {
            get { return _isInteractive; }
            set { Set(() => IsInteractive, ref _isInteractive, value); }
        }

        public string LastOpenedFile
        {
            get { return _lastOpenedFile ?? String.Empty; }
            set { Set(() => LastOpenedFile, ref _lastOpenedFile, value); }
        }
        public RtfContentViewModel()
        {
            SelectionStyle = new RtfTextStyleViewModel();
        }

        public RtfContent ToModel()
        {
            // For example the text "A" becomes the UTF-16 bytes 41 00 and then "QQA=".
            string content = Convert.ToBase64String(Encoding.Unicode.GetBytes(Xaml));
            // Written as #AARRGGBB, so an untouched background (the default Color) gives
            // "#00000000".
            string background = new ColorConverter().ConvertToInvariantString(SelectionStyle.Background);

            return new RtfContent
            {
                Title = Id,
                Content = content,
                IsShowBorder = SelectionStyle.IsShowBorder,
                IsInteractive = IsInteractive,
                LastOpenedFile = LastOpenedFile,
                Background = background
            };
        }

        public static RtfContentViewModel FromModel(RtfContent content)
        {
            var source = content.Content;
            string xaml;
            try
            {
                // A null content gives empty text.
                xaml = source == null ? "" : Encoding.Unicode.GetString(Convert.FromBase64String(source));
            }
            catch
            {
                // Text that is not valid Base64 is taken as it is, so plain stored text still
                // loads.
                xaml = source;
            }

            var result = new RtfContentViewModel
            {
                Id = content.Title,
                Xaml = xaml,
                IsInteractive = content.IsInteractive,
                LastOpenedFile = content.LastOpenedFile
            };
            result.SelectionStyle.IsShowBorder = content.IsShowBorder;

            TypeConverter colorConverter = new ColorConverter();

            // An empty background leaves SelectionStyle.Background at its default.
            if (!string.IsNullOrEmpty(content.Background))
            {
                var backColor = (Color) colorConverter.ConvertFromInvariantString(content.Background);
                result.SelectionStyle.Background = backColor;
            }
            return result;
        }

        public void GotFocus()
        {
            this.Handle(new ContentSelectionChangedMessage(this));
        }

        public void LoadContent(string content)
        {
            // Kept so that a failing assignment can be undone after the failure is logged.
            var oldValue = Xaml;
            try
            {
                Xaml = content;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to load rtf", ex, EventLogEntryType.Error);
                Xaml = oldValue;
            }
        }

        private string _lastOpenedFile;
        private string _rtf;
        private bool _isInteractive = true;
    }
}
