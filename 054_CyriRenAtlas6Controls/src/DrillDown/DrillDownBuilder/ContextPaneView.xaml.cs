/*
 * Code-behind for the view paired with ContextPaneViewModel. Besides loading its XAML, it gives a
 * popup a custom placement.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;

namespace CyriRen.Atlas6.Controls.DrillDown.DrillDownBuilder
{
    /// <summary>
    /// Interaction logic for ContextPaneView.xaml
    /// </summary>
    [ViewModelDataType(typeof(ContextPaneViewModel))]
    public partial class ContextPaneView : UserControl
    {
        public ContextPaneView()
        {
            InitializeComponent();
        }

        private void OnPopupInitialized(object sender, System.EventArgs e)
        {
            var popup = (Popup)sender;
            // Example with zero popup offsets: a 200×100 popup over a 40-high target moves by
            // (-200, -60). Its right edge then meets the target's left edge and the bottoms line
            // up.
            popup.CustomPopupPlacementCallback = (size, targetSize, offset) =>
            {
                // Places the popup to the left and to the top
                offset.Offset(-size.Width, -size.Height + targetSize.Height);
                var placement = new CustomPopupPlacement(offset, PopupPrimaryAxis.None);
                return new[] { placement };
            };
        }
    }
}
