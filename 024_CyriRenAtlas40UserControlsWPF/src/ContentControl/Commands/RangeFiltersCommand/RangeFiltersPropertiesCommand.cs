using System;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.RangeFiltersCommand
{
    /// <summary> 
    /// A class for a properties query selected command. 
    /// </summary>
    public class RangeFiltersPropertiesCommand : CommandModel
    {
        /// <summary> 
        /// Initializes a new instance of a <see cref="RangeFiltersPropertiesCommand"/>  class. 
        /// </summary> 
        public RangeFiltersPropertiesCommand(string text) : base(text)
        {
        }

        /// <summary> 
        /// Invoked immediately before the CanExecuteChanged is triggered to allow the button to determine if it should become enabled/disabled. 
        /// </summary> 
        /// <param name="sender">The CommandManager for command.</param> 
        /// <param name="e">An event to check if command can be executed.</param> 
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always reported as disabled, so command sources bound to it stay
            // greyed out and the throwing execute handler is not reached through them.
            e.CanExecute = false;
            // Marking the query handled stops the routed CanExecute event from bubbling further,
            // so no outer handler can enable this command.
            e.Handled = true;
        }

        /// <summary> 
        /// Handles the execution of a command 
        /// </summary> 
        /// <param name="sender">The CommandManager for command.</param> 
        /// <param name="e">Event arguments for executed command routed event.</param>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Execution is unsupported; reaching this through a direct call raises
            // NotImplementedException, which callers must not expect to be caught here.
            throw new NotImplementedException("Range Properties not implemented yet");
        }
    }
}
