namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput
{
    /// <summary>
    /// The parameter of a menu command: the menu item that triggers it and the value it stands
    /// for (a report style or an aggregation).
    /// </summary>
    public class CommandParameter
    {
        public CommandParameter(object sourceTriggeringCommand, object parameter)
        {
            SourceTriggeringCommand = sourceTriggeringCommand;
            Parameter = parameter;
        }

        public object SourceTriggeringCommand { get; private set; }

        public object Parameter { get; private set; }
    }
}
