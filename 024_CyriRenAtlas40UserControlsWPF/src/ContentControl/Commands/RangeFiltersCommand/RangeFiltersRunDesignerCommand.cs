using System;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.RangeFiltersCommand
{
    /// <summary> 
    /// A class for a properties run designer selected command. 
    /// </summary>
    public class RangeFiltersRunDesignerCommand : CommandModel
    {
        /// <summary> 
        /// Initializes a new instance of a <see cref="RangeFiltersRunDesignerCommand"/> class. 
        /// </summary> 
        public RangeFiltersRunDesignerCommand(string text) : base(text)
        {
        }

        /// <summary> 
        /// Invoked immediately before the CanExecuteChanged is triggered to allow the button to determine if it should become enabled/disabled. 
        /// </summary> 
        /// <param name="sender">The CommandManager for command.</param> 
        /// <param name="e">An event to check if command can be executed.</param> 
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always disabled, so buttons or menu items bound to this command cannot invoke the
            // throwing execute handler.
            e.CanExecute = false;
            // Handling the query ends routing here, keeping ancestors from overriding the disabled
            // state.
            e.Handled = true;
        }

        /// <summary> 
        /// Handles the execution of a command 
        /// </summary> 
        /// <param name="sender">The CommandManager for command.</param> 
        /// <param name="e">Event arguments for executed command routed event.</param>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Any direct call still throws NotImplementedException; enabling the command requires
            // replacing this body first.
            throw new NotImplementedException("Range Run Designer not implemented yet");
        }
    }
}
