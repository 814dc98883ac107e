/*
 * Collects a hyperlink address, display text and anchor flag in a modal popup and hands the result
 * to caller-supplied callbacks. ShowDialog builds a fresh instance from the current hyperlink
 * data, wraps it in a PopupDialog2 and wires CloseAction to close that popup. OK validates the
 * address, builds a new HyperlinkInfo, invokes the OK callback and closes. Cancel reports through
 * the cancel callback only if OK has not already run. The control is its own DataContext, so its
 * properties raise PropertyChanged to refresh the bound fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI.Extensibility;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents {
    [CustomInsertHyperlink]
    public partial class InsertHyperlinkDialog : UserControl, IInsertHyperlinkDialog, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Receives the display text and the new link info once OK passes validation.
        /// </summary>
        private Action<string, HyperlinkInfo> OkCallback;
        /// <summary>
        /// Set when OK succeeds, so the cancel path does not also report cancellation for the same
        /// dialog.
        /// </summary>
        private bool IsOkCalled;
        private Action CancelCallback;
        private bool _isLinkInDocument;
        private string _address;

        private HyperlinkInfo HyperlinkInfo { get; set; }

        public InsertHyperlinkDialog() {
            InitializeComponent();
            // Binding source is the control itself, which is why Address and IsAnchor notify on
            // change.
            DataContext = this;
            Loaded += (d, e) => {
                AddressText.Focus();
            };
        }

        /// <summary>
        /// Used only by ShowDialog to build the instance that is actually displayed; bookmarkNames
        /// must not be null, since ToList would throw.
        /// </summary>
        private InsertHyperlinkDialog(string displayText, HyperlinkInfo info, IEnumerable<string> bookmarkNames,
            Action<string, HyperlinkInfo> okCallback, Action cancelCallback)
            : this() {

            BookmarkNames = bookmarkNames.ToList();
            HyperlinkInfo = info;
            OkCallback = okCallback;
            CancelCallback = cancelCallback;
            DisplayText.Text = displayText;

            // With no existing hyperlink, IsAnchor stays false and Address stays null, so the form
            // starts empty.
            if (HyperlinkInfo != null) {
                IsAnchor = HyperlinkInfo.IsAnchor;
                Address = HyperlinkInfo.NavigateUri;
            }
        }

        private void OnCancelClose() {
            if (!IsOkCalled && CancelCallback != null) {
                CancelCallback();
            }
        }

        /// <summary>
        /// The receiving instance acts only as a factory: each call builds a new dialog from the
        /// arguments, so no state carries over between calls.
        /// </summary>
        public void ShowDialog(string text, HyperlinkInfo currentHyperlinkInfo, IEnumerable<string> bookmarkNames, Action<string, HyperlinkInfo> insertHyperlinkCallback, Action cancelCallback, RadRichTextBox owner) {
            var dialog = new InsertHyperlinkDialog(text, currentHyperlinkInfo, bookmarkNames, insertHyperlinkCallback, cancelCallback);
            var popup = new PopupDialog2 {
                                      MainGrid = { Content = dialog },
                                      Title = "INSERT HYPERLINK",
                                      SizeToContent = SizeToContent.WidthAndHeight,
                                      WindowStartupLocation = WindowStartupLocation.CenterScreen
                                  };

            // Links the inner dialog to its popup; OnOk relies on this being set before the popup
            // is shown.
            dialog.CloseAction = () => { popup.Close(); };
            popup.ShowDialog();
        }

        private void OnOk(object sender, RoutedEventArgs e) {
            // A blank or whitespace address, for example "  ", leaves the dialog open and calls no
            // callback.
            if (!string.IsNullOrWhiteSpace(Address)) {
                // Flag is set before the callback runs, so cancel handling already sees that OK
                // happened.
                IsOkCalled = true;
                var info = new HyperlinkInfo { NavigateUri = Address, IsAnchor = IsAnchor };
                // A null display text is passed on as an empty string.
                OkCallback(DisplayText.Text ?? "", info);

                CloseAction();
            }
        }

        private void OnBrowseFile(object sender, RoutedEventArgs e) {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true, meaning a file was
            // chosen, replaces Address, and the bound text box updates through PropertyChanged.
            if (result == true) {
                Address = dlg.FileName;
            }
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public List<string> BookmarkNames { get; private set; }

        /// <summary>
        /// Mirrors HyperlinkInfo.IsAnchor, both when an existing link is loaded and when OK builds
        /// the result.
        /// </summary>
        public bool IsAnchor {
            get { return _isLinkInDocument; }
            set {
                _isLinkInDocument = value;
                OnPropertyChanged();
            }
        }

        public string Address {
            get { return _address; }
            set {
                _address = value;
                OnPropertyChanged();
            }
        }

        public Action CloseAction { get; set; }

        /// <summary>
        /// Goes through OnCancelClose, which skips the cancel callback if OK has already run.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e) {
            OnCancelClose();
        }
    }
}
