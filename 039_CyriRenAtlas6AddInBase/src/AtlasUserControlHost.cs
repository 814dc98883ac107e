/*
 * Embeds WPF content in a Windows Forms control through an ElementHost that fills the whole
 * control, and records the id and Office window object passed in at construction. The view model
 * is read and written as the DataContext of the hosted WPF child.
 */
using System.Windows;
using System.Windows.Forms.Integration;

namespace CyriRen.Atlas6.AddIn.Base
{
    public partial class AtlasUserControlHost : System.Windows.Forms.UserControl
    {
        private readonly ElementHost _elementHost = new ElementHost();

        public AtlasUserControlHost(string id, object window)
        {
            InitializeComponent();

            ElementHost.Dock = System.Windows.Forms.DockStyle.Fill;

            Controls.Add(ElementHost);

            Id = id;
            OfficeWindow = window;
        }

        public object OfficeWindow { get; private set; }
        public string Id { get; private set; }

        public ElementHost ElementHost
        {
            get { return _elementHost; }
        }

        /// <summary>
        /// ElementHost.Child must already be a FrameworkElement: a null child throws
        /// NullReferenceException and any other type throws InvalidCastException.
        /// </summary>
        public void SetViewModel(object viewModel)
        {
            ((FrameworkElement)ElementHost.Child).DataContext = viewModel;
        }

        public object GetViewModel()
        {
            return ((FrameworkElement)ElementHost.Child).DataContext;
        }
    }
}
