// Stand-in for Telerik UI for WPF PDF viewer (Telerik.Windows.Controls.FixedDocumentViewers): the
// viewer on WPF's DocumentViewer. A fixed document's pages become FixedPages with each word at its
// place; scale factor is the viewer's zoom (1.0 = 100%), scale modes use its fit commands, scroll
// offsets its offsets, and changes of each are raised as the suite's events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using Telerik.Windows.Documents.Fixed;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.UI;

namespace Telerik.Windows.Controls
{
    public class RadPdfViewer : DocumentViewer
    {
        private RadFixedDocument _document;
        private PdfDocumentSource _documentSource;
        private ScaleMode _scaleMode;
        private FixedDocumentViewerMode _mode;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public event EventHandler<ScaleFactorChangedEventArgs> ScaleFactorChanged;

        public event EventHandler ScaleModeChanged;

        public event EventHandler ModeChanged;

        public event EventHandler<CurrentPageChangedEventArgs> CurrentPageChanged;

        public PdfDocumentSource DocumentSource
        {
            get { return _documentSource; }
            set
            {
                _documentSource = value;
                Document = value == null ? null : value.Document;
            }
        }

        public new RadFixedDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                base.Document = value == null ? null : ToFixedDocument(value);
                var handler = DocumentChanged;
                if (handler != null)
                    handler(this, new DocumentChangedEventArgs());
            }
        }

        public double ScaleFactor
        {
            get { return Zoom / 100.0; }
            set { Zoom = value * 100.0; }
        }

        public ScaleMode ScaleMode
        {
            get { return _scaleMode; }
            set
            {
                _scaleMode = value;
                switch (value)
                {
                    case ScaleMode.FitToWidth:
                        FitToWidth();
                        break;
                    case ScaleMode.FitToPage:
                        FitToHeight();
                        break;
                    default:
                        Zoom = 100.0;
                        break;
                }
                Raise(ScaleModeChanged);
            }
        }

        public FixedDocumentViewerMode Mode
        {
            get { return _mode; }
            set
            {
                // Mode is only stored and reported here; this stub does not switch between panning
                // and text selection as Telerik's viewer does.
                _mode = value;
                Raise(ModeChanged);
            }
        }

        public double HorizontalScrollOffset
        {
            get { return HorizontalOffset; }
        }

        public double VerticalScrollOffset
        {
            get { return VerticalOffset; }
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            HorizontalOffset = offset;
        }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ZoomProperty)
            {
                var handler = ScaleFactorChanged;
                if (handler != null)
                    handler(this, new ScaleFactorChangedEventArgs());
            }
            else if (e.Property == VerticalOffsetProperty || e.Property == HorizontalOffsetProperty)
            {
                // Any scroll raises CurrentPageChanged here, even within one page, whereas
                // Telerik's viewer raises it when the current page changes.
                var handler = CurrentPageChanged;
                if (handler != null)
                    handler(this, new CurrentPageChangedEventArgs());
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pages show only their words, as text blocks sized by word height, while Telerik's viewer
        /// also draws images, paths and the document's fonts.
        /// </summary>
        private static FixedDocument ToFixedDocument(RadFixedDocument document)
        {
            var fixedDocument = new FixedDocument();
            foreach (var page in document.Pages)
            {
                var fixedPage = new FixedPage { Width = page.Width, Height = page.Height };
                foreach (var word in page.Words)
                {
                    var text = new TextBlock { Text = word.Text, FontSize = Math.Max(1.0, word.Height) };
                    FixedPage.SetLeft(text, word.Left);
                    FixedPage.SetTop(text, word.Top);
                    fixedPage.Children.Add(text);
                }
                var content = new PageContent();
                ((IAddChild)content).AddChild(fixedPage);
                fixedDocument.Pages.Add(content);
            }
            return fixedDocument;
        }
    }
}
