/*
 * Keeps the bound PDF settings and a Telerik fixed document viewer in step in both directions. A
 * new DataBytes value loads a document, asynchronously through a document source or all at once
 * through the PDF format provider, depending on the view model. When the viewer reports the new
 * document, the bound zoom, scale mode, selection mode and scroll offset are pushed into it; after
 * that, viewer events write their values back into the dependency properties. _documentLoaded
 * blocks write-back while a document is loading, and SingleInvoke drops nested updates so a change
 * never echoes back to where it came from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas6.Common;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Fixed;
using Telerik.Windows.Documents.Fixed.FormatProviders;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.UI;
using Telerik.Windows.Documents.UI.Extensibility;
using ScaleMode = CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents.ScaleMode;
using SelectionMode = CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents.SelectionMode;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents {
    public partial class PdfContentView : UserControl {
        /// <summary>
        /// Setting the view model decides whether later byte loads use the asynchronous document
        /// source.
        /// </summary>
        public static readonly DependencyProperty PdfContentProperty =
            DependencyProperty.Register("PdfContent", typeof(MVM.Projects.Pages.Contents.PdfContentViewModel), typeof(PdfContentView),
                new PropertyMetadata((sender, e) => ((PdfContentView)sender).OnViewModelPdfContentChanged(e)));

        /// <summary>
        /// Defaults to 1.0; this value is pushed into the viewer's scale factor when a document
        /// finishes loading.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(PdfContentView),
                new PropertyMetadata(1.0, (sender, e) => ((PdfContentView)sender).OnViewModelZoomChanged(e)));

        /// <summary>
        /// The change handler loads only byte[] values; any other value leaves the viewer
        /// untouched.
        /// </summary>
        public static readonly DependencyProperty DataBytesProperty =
            DependencyProperty.Register("DataBytes", typeof(IList<byte>), typeof(PdfContentView),
                new PropertyMetadata((sender, e) => ((PdfContentView)sender).OnViewModelDataBytesChanged(e)));

        public static readonly DependencyProperty ScaleModeProperty =
            DependencyProperty.Register("ScaleMode", typeof(ScaleMode), typeof(PdfContentView),
                new PropertyMetadata((sender, e) => ((PdfContentView)sender).OnViewModelScaleModeChanged(e)));

        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(PdfContentView),
                new PropertyMetadata((sender, e) => ((PdfContentView)sender).OnViewModelSelectionModeChanged(e)));

        /// <summary>
        /// Holds the viewer's horizontal offset in X and vertical offset in Y.
        /// </summary>
        public static readonly DependencyProperty ScrollOffsetProperty =
            DependencyProperty.Register("ScrollOffset", typeof(Point), typeof(PdfContentView),
                new PropertyMetadata((sender, e) => ((PdfContentView)sender).OnViewModelScrollOffsetChanged(e)));

        /// <summary>
        /// False from the moment new bytes arrive until the viewer raises DocumentChanged; while
        /// false, viewer events are not written back, so a loading viewer cannot overwrite the
        /// bound settings.
        /// </summary>
        private bool _documentLoaded;
        /// <summary>
        /// Reentrancy flag for SingleInvoke; true only while one guarded update is running.
        /// </summary>
        private bool _isUpdatingView;

        /// <summary>
        /// Starts true in the constructor and can be changed by OnViewModelPdfContentChanged; it is
        /// read when DataBytes changes.
        /// </summary>
        private bool IsLoadAsync { get; set; }

        public PdfContentView() {
            IsLoadAsync = true;
            InitializeComponent();

            // Each viewer event below mirrors one viewer setting back into its matching dependency
            // property.
            Doc.DocumentChanged += OnViewDocumentChanged;
            Doc.ScaleFactorChanged += OnViewZoomChanged;
            Doc.ScaleModeChanged += OnViewScaleModeChanged;
            Doc.ModeChanged += OnViewSelectionChanged;
            Doc.CurrentPageChanged += OnViewScrollChanged;
        }

        /// <summary>
        /// Triggered by page changes, not by every scroll, so ScrollOffset follows the viewer only
        /// when the current page changes.
        /// </summary>
        private void OnViewScrollChanged(object sender, CurrentPageChangedEventArgs currentPageChangedEventArgs) {
            if (_documentLoaded) {
                SingleInvoke(() => {
                    var x = Doc.HorizontalScrollOffset;
                    var y = Doc.VerticalScrollOffset;
                    // SetValue triggers OnViewModelScrollOffsetChanged, but its SingleInvoke
                    // returns at once because the flag is still set, so the viewer is not scrolled
                    // again.
                    SetValue(ScrollOffsetProperty, new Point(x, y));
                });
            }
        }

        private void OnViewSelectionChanged(object sender, EventArgs e) {
            if (_documentLoaded) SingleInvoke(() => SetValue(SelectionModeProperty, ToViewModelSelectionMode(Doc.Mode)));
        }

        private void OnViewScaleModeChanged(object sender, EventArgs e) {
            if (_documentLoaded) SingleInvoke(() => SetValue(ScaleModeProperty, ToViewModelScaleMode(Doc.ScaleMode)));
        }

        private void OnViewZoomChanged(object sender, ScaleFactorChangedEventArgs e) {
            if (_documentLoaded) SingleInvoke(() => SetValue(ZoomProperty, Doc.ScaleFactor));
        }

        /// <summary>
        /// The flag is set before the guarded block so viewer events after this point are mirrored
        /// back; events raised by the assignments inside the block are swallowed by SingleInvoke.
        /// </summary>
        private void OnViewDocumentChanged(object sender, DocumentChangedEventArgs e) {
            _documentLoaded = true;

            SingleInvoke(() => {
                // Re-applies the bound settings to the new document; for example Zoom 1.5 becomes
                // the scale factor, and the ScaleFactorChanged it raises is not written back.
                Doc.ScaleFactor = Zoom;
                Doc.ScaleMode = ToViewScaleMode(ScaleMode);
                Doc.Mode = ToViewSelectionMode(SelectionMode);
                ScrollPdfViewer(ScrollOffset);
            });
        }

        /// <summary>
        /// Enter commits the text box's bound Text to its source at once; other keys leave the
        /// binding's normal update timing.
        /// </summary>
        private void OnPageTextKeyDown(object sender, KeyEventArgs e) {
            var tb = sender as TextBox;
            if (tb != null && e.Key == Key.Return) {
                var binding = tb.GetBindingExpression(TextBox.TextProperty);
                binding?.UpdateSource();
            }
        }

        /// <summary>
        /// Horizontal offset is applied before vertical; both come from the one Point.
        /// </summary>
        private void ScrollPdfViewer(Point offset) {
            Doc.ScrollToHorizontalOffset(offset.X);
            Doc.ScrollToVerticalOffset(offset.Y);
        }

        /// <summary>
        /// Nested calls are dropped, not queued. Example: setting Zoom runs OnViewModelZoomChanged,
        /// which sets Doc.ScaleFactor; the viewer raises ScaleFactorChanged, OnViewZoomChanged
        /// calls SingleInvoke, and that returns at once, so the value is not written back.
        /// </summary>
        private void SingleInvoke(Action action) {
            if (_isUpdatingView) return;
            _isUpdatingView = true;
            action();
            _isUpdatingView = false;
        }

        #region To Conversion

        /// <summary>
        /// Maps the view model's scale mode one to one by name; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static Telerik.Windows.Documents.Fixed.UI.ScaleMode ToViewScaleMode(ScaleMode value) {
            switch (value) {
                case ScaleMode.FitToPage:
                    return Telerik.Windows.Documents.Fixed.UI.ScaleMode.FitToPage;
                case ScaleMode.Normal:
                    return Telerik.Windows.Documents.Fixed.UI.ScaleMode.Normal;
                case ScaleMode.FitToWidth:
                    return Telerik.Windows.Documents.Fixed.UI.ScaleMode.FitToWidth;
                default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }

        /// <summary>
        /// Maps selection modes one to one by name; an unknown value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode ToViewSelectionMode(SelectionMode value) {
            switch (value) {
                case SelectionMode.None:
                    return Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode.None;
                case SelectionMode.TextSelection:
                    return Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode.TextSelection;
                case SelectionMode.Pan:
                    return Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode.Pan;
                default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }

        #endregion

        #region From Conversion

        /// <summary>
        /// Reverse of ToViewScaleMode, used when the viewer reports a scale mode change.
        /// </summary>
        private static ScaleMode ToViewModelScaleMode(Telerik.Windows.Documents.Fixed.UI.ScaleMode value) {
            switch (value) {
                case Telerik.Windows.Documents.Fixed.UI.ScaleMode.FitToPage:
                    return ScaleMode.FitToPage;
                case Telerik.Windows.Documents.Fixed.UI.ScaleMode.Normal:
                    return ScaleMode.Normal;
                case Telerik.Windows.Documents.Fixed.UI.ScaleMode.FitToWidth:
                    return ScaleMode.FitToWidth;
                default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }

        private static SelectionMode ToViewModelSelectionMode(Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode value) {
            switch (value) {
                case Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode.None:
                    return SelectionMode.None;
                case Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode.TextSelection:
                    return SelectionMode.TextSelection;
                case Telerik.Windows.Documents.Fixed.UI.FixedDocumentViewerMode.Pan:
                    return SelectionMode.Pan;
                default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }

        #endregion

        #region ViewModel

        /// <summary>
        /// A null model keeps the previous IsLoadAsync. The mode affects only the next DataBytes
        /// change, so PdfContent has to be set before DataBytes to take effect.
        /// </summary>
        private void OnViewModelPdfContentChanged(DependencyPropertyChangedEventArgs e) {
            var model = e.NewValue as MVM.Projects.Pages.Contents.PdfContentViewModel;
            if (model != null) IsLoadAsync = model.IsLoadAsync();
        }

        private void OnViewModelDataBytesChanged(DependencyPropertyChangedEventArgs e) {
            // Write-back stays off until the viewer reports the new document through
            // DocumentChanged.
            _documentLoaded = false;
            try {
                var bytes = e.NewValue as byte[];
                if (bytes != null) {
                    // Async path: the document source reads the stream and the document arrives
                    // later through DocumentChanged.
                    if (IsLoadAsync) {
                        var memoryStream = new MemoryStream(bytes);
                        Doc.DocumentSource = new PdfDocumentSource(memoryStream);
                    }
                    else {
                        // Sync path: the whole file is parsed here and assigned directly as the
                        // viewer's document.
                        var provider = new PdfFormatProvider(new MemoryStream(bytes), FormatProviderSettings.ReadAllAtOnce);
                        RadFixedDocument fixedDocument = provider.Import();
                        Doc.Document = fixedDocument;
                    }
                }
            }
            catch (Exception ex) {
                // Load failures are logged, not rethrown; _documentLoaded stays false, so viewer
                // events are not mirrored until a later document loads.
                AtlasEventLog.Write(ex);
            }
        }

        /// <summary>
        /// Model-to-view direction; skipped when the change came from the viewer inside
        /// SingleInvoke.
        /// </summary>
        private void OnViewModelZoomChanged(DependencyPropertyChangedEventArgs e) {
            SingleInvoke(() => { Doc.ScaleFactor = (double)e.NewValue; });
        }

        private void OnViewModelScaleModeChanged(DependencyPropertyChangedEventArgs e) {
            SingleInvoke(() => { Doc.ScaleMode = ToViewScaleMode((ScaleMode)e.NewValue); });
        }

        private void OnViewModelSelectionModeChanged(DependencyPropertyChangedEventArgs e) {
            SingleInvoke(() => { Doc.Mode = ToViewSelectionMode((SelectionMode)e.NewValue); });
        }

        private void OnViewModelScrollOffsetChanged(DependencyPropertyChangedEventArgs e) {
            // The Point is unboxed before the guarded call, so the lambda captures a value.
            var offset = (Point)e.NewValue;
            SingleInvoke(() => ScrollPdfViewer(offset));
        }
        #endregion

        public MVM.Projects.Pages.Contents.PdfContentViewModel PdfContent {
            get { return (MVM.Projects.Pages.Contents.PdfContentViewModel)GetValue(PdfContentProperty); }
            set { SetValue(PdfContentProperty, value); }
        }

        public IList<byte> DataBytes {
            get { return (byte[])GetValue(DataBytesProperty); }
            set { SetValue(DataBytesProperty, value); }
        }

        public double Zoom {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public ScaleMode ScaleMode {
            get { return (ScaleMode)GetValue(ScaleModeProperty); }
            set { SetValue(ScaleModeProperty, value); }
        }

        public SelectionMode SelectionMode {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public Point ScrollOffset {
            get { return (Point)GetValue(ScrollOffsetProperty); }
            set { SetValue(ScrollOffsetProperty, value); }
        }
    }
}
