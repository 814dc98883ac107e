/*
 * Two routed commands for the design control, Save and OK. Each is enabled when the sender is an
 * AtlasUserControlBaseDesign whose DataConnectionValid is true. On execute they call SaveClick and
 * InsertQuery respectively.
 */
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.UserControl.Commands
{
    public class BaseDesignSaveCommand : CommandModel
    {
        public BaseDesignSaveCommand(string text) : base(text) { }

        /// <summary>
        /// For any other sender, CanExecute keeps its default of false. The query is still marked
        /// handled, so it does not route further.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserControlBaseDesign LHost = sender as AtlasUserControlBaseDesign;;

            if (LHost != null)
            {
                e.CanExecute = LHost.DataConnectionValid;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called when an attempt is made to save the contents the user control.
        /// </summary>
        /// <param name="sender">The UI element in which the user performed the save.</param>
        /// <param name="e">Event args containing the save arguments.</param>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserControlBaseDesign LHost = sender as AtlasUserControlBaseDesign;

            if (LHost != null)
            {
                LHost.SaveClick();
            }
        }
    }

    public class BaseDesignOKCommand : CommandModel
    {
        public BaseDesignOKCommand(string text) : base(text) { }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserControlBaseDesign LHost = sender as AtlasUserControlBaseDesign; ;

            if (LHost != null)
            {
                e.CanExecute = LHost.DataConnectionValid;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Senders that are not design controls are ignored; no query is inserted.
        /// </summary>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserControlBaseDesign LHost = sender as AtlasUserControlBaseDesign;

            if (LHost != null)
            {
                LHost.InsertQuery();
            }
        }
    }
}
