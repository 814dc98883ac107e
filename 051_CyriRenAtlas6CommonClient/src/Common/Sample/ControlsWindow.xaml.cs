/*
 * Code-behind for a sample window that shows controls, with static commands for binding enabled
 * and disabled states.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.CommonClient.Common.Sample
{
    public partial class ControlsWindow : Window
    {
        public static RelayCommand EnabledCommand
        {
            // Each read builds a new command that does nothing when run; the two commands differ
            // only in their CanExecute result.
            get { return new RelayCommand(() => { }, () => true); }
        }
        public static RelayCommand DisabledCommand
        {
            get { return new RelayCommand(() => { }, () => false); }
        }

        public ControlsWindow()
        {
            InitializeComponent();
        }
    }
}
