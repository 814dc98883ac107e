/*
 * Holds a PDF document's bytes together with its viewer settings: scale mode, zoom, selection
 * mode, scroll offset and a set of toolbar switches. FromModel and ToModel convert between this
 * view model and a stored PdfContent. Enum values are kept as names, and PdfToolBarOptions copies
 * the toolbar switches. The three viewer settings go through SingleInvoke, which shares one flag,
 * so a set made while another of them is still being set is ignored.
 */
using System;
using System.Windows;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class PdfContentViewModel : ContentViewModelBase
    {
        public byte[] Data
        {
            get { return _data; }
            set { Set(() => Data, ref _data, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                SingleInvoke(() => Set(() => SelectionMode, ref _selectionMode, value));
            }
        }

        public ScaleMode ScaleMode
        {
            get { return _scaleMode; }
            set
            {
                SingleInvoke(() => Set(() => ScaleMode, ref _scaleMode, value));
            }
        }

        public double Zoom
        {
            get { return _zoom; }
            set
            {
                SingleInvoke(() => Set(() => Zoom, ref _zoom, value));
            }
        }

        public PdfToolBarOptions ToolBarOptions
        {
            get { return _toolBarOptions; }
            set { Set(() => ToolBarOptions, ref _toolBarOptions, value); }
        }

        public PdfContentViewModel(byte[] data)
        {
            // Options start with every switch on until FromModel copies the stored ones.
            ToolBarOptions = new PdfToolBarOptions();
            Data = data;
        }

        /// <summary>
        /// Guards against re-entry. While one of SelectionMode, ScaleMode or Zoom is being set,
        /// including any change handlers raised during that Set, a nested set of any of the three
        /// returns without effect. The flag is cleared afterwards, so later sets work again.
        /// </summary>
        private void SingleInvoke(Action action)
        {
            if (_isSettingSettings)
            {
                return;
            }

            _isSettingSettings = true;
            action();
            _isSettingSettings = false;
        }

        public override string ToString()
        {
            // For example ScaleMode FitToPage, Zoom 1.5 and SelectionMode Pan give "FitToPage 1.5
            // Pan". The zoom is formatted with the current culture.
            return string.Format("{0} {1} {2}", ScaleMode, Zoom, SelectionMode);
        }

        public static PdfContentViewModel FromModel(PdfContent content)
        {
            var data = content.DocumentData;
            // Missing or unknown names fall back to FitToPage and Pan.
            var scaleMode = TryParse(content.ScaleMode, ScaleMode.FitToPage);
            var selectionMode = TryParse(content.SelectionMode, SelectionMode.Pan);
            // A model without a stored offset gets a fresh AtlasPoint instead of failing on null.
            var offset = (content.ScrollOffset ?? new AtlasPoint());
            var result = new PdfContentViewModel(data)
            {
                SourceFileName = content.SourceFileName, 
                Zoom = content.Zoom, 
                ScaleMode = scaleMode, 
                SelectionMode = selectionMode,
                ScrollOffset = new Point(offset.X, offset.Y)
            };
            // Done after construction because the constructor sets ToolBarOptions to fresh
            // defaults.
            result.ToolBarOptions.FromModel(content);
            return result;
        }
        
        public PdfContent ToModel()
        {
            var model = new PdfContent
            {
                DocumentData = Data,
                SourceFileName = SourceFileName,
                ScaleMode = ScaleMode.ToString(),
                SelectionMode = SelectionMode.ToString(),
                ScrollOffset = new AtlasPoint() { X = ScrollOffset.X, Y = ScrollOffset.Y },
                Zoom = Zoom
            };
            // Writes the toolbar switches into the model just built, filling the fields the
            // initializer left out.
            ToolBarOptions.BuildModel(model);
            return model;
        }

        public string SourceFileName
        {
            get { return _sourceFileName; }
            set { Set(() => SourceFileName, ref _sourceFileName, value); }
        }

        public Point ScrollOffset
        {
            get { return _scrollOffset; }
            set { Set(() => ScrollOffset, ref _scrollOffset, value); }
        }

        public void Load(string fullName, byte[] readAllBytes)
        {
            SourceFileName = fullName;
            Data = readAllBytes;
        }

        public bool IsLoadAsync()
        {
            var message = new GetIsLoadContentAsyncMessage();
            Handle(message);
            // When no handler claims the message, loading is treated as asynchronous.
            if (!message.Handled)
            {
                return true;
            }

            return message.Result;
        }

        /// <summary>
        /// Generic helper for the enum fallbacks in FromModel. Enum.TryParse throws
        /// ArgumentException at runtime if TValue is a struct that is not an enum.
        /// </summary>
        private static TValue TryParse<TValue>(string value, TValue defaultValue) 
            where TValue : struct
        {
            TValue result;
            if (!Enum.TryParse(value, out result))
            {
                result = defaultValue;
            }
            return result;
        }

        private byte[] _data;
        private SelectionMode _selectionMode = Contents.SelectionMode.Pan;
        private bool _isSettingSettings;
        private ScaleMode _scaleMode;
        /// <summary>
        /// Zoom starts at 1 for a view model built without FromModel.
        /// </summary>
        private double _zoom = 1;
        private Point _scrollOffset;
        private string _sourceFileName;
        private PdfToolBarOptions _toolBarOptions;
    }
}
