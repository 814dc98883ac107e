/*
 * Pairs an MVVM Light RelayCommand with a label and a tooltip. The parameterless constructor
 * leaves Command null until it is assigned.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class CommandViewModel
    {
        public RelayCommand Command { get; set; }
        public string Label { get; set; }
        public string ToolTip { get; set; }

        public CommandViewModel(RelayCommand command)
        {
            Command = command;
        }

        public CommandViewModel()
        {
        }
    }
}
