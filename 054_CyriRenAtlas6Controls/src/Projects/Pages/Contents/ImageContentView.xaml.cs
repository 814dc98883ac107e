/*
 * Hosts an image content view model in a user control and reports any mouse press inside the
 * control back to that model as a focus gain.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents {
    public partial class ImageContentView : UserControl {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageContentViewModel), typeof(ImageContentView),
                new PropertyMetadata((sender, e) => ((ImageContentView)sender).OnImageChanged(e)));

        public ImageContentView() {
            InitializeComponent();
            // PreviewMouseDown tunnels from the root, so presses on child elements reach the model
            // before those children handle them; with no model bound, nothing is called.
            PreviewMouseDown += (d, e) => {
                Image?.GotFocused();
            };
        }

        public ImageContentViewModel Image {
            get { return (ImageContentViewModel)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        private void OnImageChanged(DependencyPropertyChangedEventArgs e) {
        }
    }
}
