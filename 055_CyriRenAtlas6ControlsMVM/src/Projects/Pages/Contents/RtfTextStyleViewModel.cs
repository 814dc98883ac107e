/*
 * Adds rich text formatting state to TextStyleViewModel: bullet and numbering flags, border,
 * background, and commands that act on the editor reached through RtfView. Indent, unindent and
 * image insertion are built here as commands whose CanExecute is false while RtfView is null.
 * Hyperlink and bookmark commands are taken from the view itself.
 */
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class RtfTextStyleViewModel : TextStyleViewModel
    {
        public bool IsBullet
        {
            get { return _isBullet; }
            set { Set(() => IsBullet, ref _isBullet, value); }
        }

        public bool IsNumbered
        {
            get { return _isNumbered; }
            set { Set(() => IsNumbered, ref _isNumbered, value); }
        }

        public IRtfContentView RtfView { get; set; }

        public RelayCommand InsertImageCommand
        {
            get
            {
                // A new command object is created on each read, so a binding gets one tied to
                // whatever RtfView is at that moment.
                return new RelayCommand(() =>
                {
                       RtfView.InsertImage();
                }, () => RtfView != null);
            }
        }

        public ICommand InsertHyperlinkCommand
        {
            get {
                // Without a view there is no command to expose, so the binding receives null.
                if (RtfView == null)
                {
                    return null;
                }
                return RtfView.InsertHyperlinkCommand;
            }        
        }

        public bool IsShowBorder
        {
            get { return _isShowBorder; }
            set { Set(() => IsShowBorder, ref _isShowBorder, value); }
        }

        public RelayCommand IndentCommand
        {
            // CanExecute is checked against RtfView at each query, so the command turns usable
            // once a view is assigned.
            get { return new RelayCommand(() => RtfView.Indent(), () => RtfView != null); }
        }

        public RelayCommand UnindentCommand
        {
            get
            {
                return new RelayCommand(() => RtfView.Unindent(), () => RtfView != null);
            }
        }

        public Color Background
        {
            get { return _background; }
            set { Set(() => Background, ref _background, value); }
        }

        public ICommand InsertBookmarkCommand
        {
            get 
            { 
                if (RtfView == null)
                {
                    return null;
                }
                // Null when no view is set, like InsertHyperlinkCommand.
                return RtfView.ManageBookmarksCommand;
            }
        }

        private Color _background;
        private bool _isBullet;
        private bool _isNumbered;
        private bool _isShowBorder;
    }
}
