/*
 * Supplies a fixed set of shared view models, one for each editor mode, each carrying the label
 * shown to the user, plus a converter that lets WPF bindings switch between an EditorMode value
 * and its view model. Each mode has exactly one instance, reached through the static properties or
 * through Lookup, so any two references to the same mode are the same object. VirtualColumnValues
 * builds the list a mode picker shows and can leave out the managed column mode. The converter
 * uses Lookup for the forward direction and reads Mode for the reverse.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor
{
    public class EditorModeViewModel : ViewModelBase
    {
        public EditorMode Mode { get; private set; }

        public string Label { get; private set; }

        private EditorModeViewModel(EditorMode mode, string label)
        {
            Mode = mode;
            Label = label;
        }

        /// <summary>
        /// Returns a new list on each call, in the order Value, Text, Link, Balance, Percentage,
        /// Rank, ManagedColumn, so callers may change it without affecting other callers; with
        /// false, ManagedColumn is removed and six entries remain.
        /// </summary>
        public static IList<EditorModeViewModel> VirtualColumnValues(bool includeManagedColumn)
        {
            List<EditorModeViewModel> modes = new List<EditorModeViewModel>() { Value, Text, Link, Balance, Percentage, Rank, ManagedColumn };
            if (!includeManagedColumn)
            {
                modes.Remove(ManagedColumn);
            }

            return modes;
        }
        public static EditorModeViewModel Value { get; } = new EditorModeViewModel(EditorMode.Value, "Value");
        public static EditorModeViewModel Text { get; } = new EditorModeViewModel(EditorMode.Text, "Text");
        public static EditorModeViewModel Link { get; } = new EditorModeViewModel(EditorMode.Link, "Hyperlink");
        public static EditorModeViewModel Balance { get; } = new EditorModeViewModel(EditorMode.Balance, "Running Balance");
        public static EditorModeViewModel Percentage { get; } = new EditorModeViewModel(EditorMode.Percentage, "Percentage");
        public static EditorModeViewModel Rank { get; } = new EditorModeViewModel(EditorMode.Rank, "Rank");
        public static EditorModeViewModel ManagedColumn { get; } = new EditorModeViewModel(EditorMode.ManagedColumn, "Managed Column");

        /// <summary>
        /// Static initializers run in textual order, so this dictionary must stay below the seven
        /// instance properties; placed above them, it would store null for every mode.
        /// </summary>
        public static Dictionary<EditorMode, EditorModeViewModel> Lookup { get; } = new Dictionary<EditorMode, EditorModeViewModel>()
        {
            { EditorMode.Value, Value },
            { EditorMode.Text, Text },
            { EditorMode.Link, Link },
            { EditorMode.Balance, Balance },
            { EditorMode.Percentage, Percentage },
            { EditorMode.Rank, Rank },
            { EditorMode.ManagedColumn, ManagedColumn }
        };
    }

    [ValueConversion(typeof(EditorMode), typeof(EditorModeViewModel))]
    public class EditorModeViewModelConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// One converter is shared by every XAML use, created lazily the first time ProvideValue
        /// runs.
        /// </summary>
        static EditorModeViewModelConverter _instance;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new EditorModeViewModelConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is EditorMode)
            {
                var mode = (EditorMode)value;
                // Throws KeyNotFoundException for an EditorMode value that has no entry in Lookup.
                return EditorModeViewModel.Lookup[mode];
            }
            // Binding.DoNothing leaves the target unchanged when the source is not an EditorMode,
            // for example null.
            return Binding.DoNothing;


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var vm = value as EditorModeViewModel;
            if (vm != null)
            {
                return vm.Mode;
            }
            return Binding.DoNothing;
        }
    }

}
