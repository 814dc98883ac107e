/*
 * Wraps a task pane: a visibility flag, a dock position and a content view model. The pane size is
 * not known here. GetDimensions sends a RequestPaneSizeMessage through the default Messenger and
 * returns whatever Result a recipient wrote into it. A subscriber must therefore fill Result
 * during Send.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.PaneContent
{
    public class PaneViewModel : ViewModelBase, IAtlasTaskPane
    {
        private ViewModelBase _content;
        private bool _visible;

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                Set(() => Visible, ref _visible, value);
            }
        }

        public PaneDock Dock { get; set; }

        public ViewModelBase Content
        {
            get { return _content; }
            set { Set(() => Content, ref _content, value); }
        }

        public bool IsWrapperFor(object pane)
        {
            // Reference comparison: the pane is its own wrapper.
            return pane == this;
        }

        public void SetViewModel(object viewModel)
        {
            // The cast throws InvalidCastException for anything that is not a ViewModelBase; null
            // is accepted.
            Content = (ViewModelBase)viewModel;
        }

        public object GetViewModel()
        {
            return Content;
        }

        public Rect GetDimensions()
        {
            var message = new RequestPaneSizeMessage(this);

            Messenger.Default.Send(message);

            // If no recipient sets Result, this returns the default Rect value.
            return message.Result;
        }

        public string Title
        {
            get { return AtlasVersion.VersionTitle(); }
        }
    }

    /// <summary>
    /// Request-and-reply message: it carries the asking pane, and the receiver writes the size into
    /// Result.
    /// </summary>
    public class RequestPaneSizeMessage : MessageBase
    {
        public PaneViewModel Pane { get; private set; }

        public RequestPaneSizeMessage(PaneViewModel paneViewModel)
        {
            Pane = paneViewModel;
        }

        public Rect Result { get; set; }
    }
}
