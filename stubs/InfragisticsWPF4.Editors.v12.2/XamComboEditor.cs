// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Editors.v12.2): the combo editor, a plain
// WPF ComboBox whose choices come from an items provider, and the provider.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    public class XamComboEditor : ComboBox
    {
        public static readonly DependencyProperty ItemsProviderProperty =
            DependencyProperty.Register("ItemsProvider", typeof(ComboBoxItemsProvider), typeof(XamComboEditor),
                new PropertyMetadata(null, (d, e) =>
                {
                    ComboBoxItemsProvider provider = (ComboBoxItemsProvider)e.NewValue;
                    ((XamComboEditor)d).ItemsSource = provider == null ? null : provider.ItemsSource;
                }));

        /// <summary>
        /// The provider of the choices listed.
        /// </summary>
        public ComboBoxItemsProvider ItemsProvider
        {
            get { return (ComboBoxItemsProvider)GetValue(ItemsProviderProperty); }
            set { SetValue(ItemsProviderProperty, value); }
        }
    }

    /// <summary>
    /// The choices of combo editors, shareable between them.
    /// </summary>
    public class ComboBoxItemsProvider
    {
        public IEnumerable ItemsSource { get; set; }
    }
}
