namespace CyriRen.Atlas6.Controls.DocumentProperties.Parameters {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Markup;

	using CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters;

	/// <summary>
	/// Converts a sequence of strings into a sequence of menu items.
	/// </summary>
	public class MenuItemSourceConverter : MarkupExtension, IMultiValueConverter {
		/// <summary>
		/// Converts an array of values to a sequence of menu items.
		/// </summary>
		/// <param name="values">The source data being passed to the target.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>The menu item sequence containing the original data.</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			// Only the first bound value is read. When it is not a ParametersPaneViewModel, for
			// example while the binding is still unresolved, the cast yields null.
			var viewModel = values[0] as ParametersPaneViewModel;

			if (null != viewModel) {
				// The Select runs lazily, so a new set of MenuItem instances is created each time
				// the result is enumerated.
				return viewModel.ExistingParameterNames.Select(i => new MenuItem { Header = i });
			}

			// An empty list rather than null, so the target shows an empty menu.
			return new List<MenuItem>();
		}

		/// <summary>
		/// Not used.
		/// </summary>
		/// <param name="value">The integer value that should be converted.</param>
		/// <param name="targetTypes">The array of types to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>Not used.</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns an instance of property value converter for use in a XAML page.
		/// </summary>
		/// <param name="serviceProvider">Current service provider.</param>
		/// <returns>A converter instance object.</returns>
		public override object ProvideValue(IServiceProvider serviceProvider) {
			// Each XAML use of the extension gets its own converter instance.
			return new MenuItemSourceConverter();
		}
	}
}
