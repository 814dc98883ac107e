/*
 * Defines a routed command that shows favorites on a design label control. It is enabled only
 * while that control's navigation pane has its first entry selected. Running it calls the
 * control's ShowFavorites. A sender of any other type leaves the command disabled, and executing
 * it then does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class FavoriteButtonCommand : CommandModel
    {
        /// <summary>
        /// constructor
        /// </summary>
        public FavoriteButtonCommand(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Called when determining command execution availability
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserControlBaseDesignLabel userControl = sender as AtlasUserControlBaseDesignLabel;
            bool enabled = false;

            if (userControl != null)
            {
                // Index 0 enables the command. Index 1 sets it to disabled explicitly. Any other
                // index falls through with enabled still false.
                switch(userControl.NavigationPane.SelectedIndex)
                {
                    case 0:
                        enabled = true;
                        break;
                    case 1:
                        enabled = false;
                        break;
                }
            }

            e.CanExecute = enabled;
            // Marking the query handled stops it from routing further, so no outer handler can
            // change CanExecute.
            e.Handled = true;
        }

        /// <summary>
        /// Called when the command should be executed
        /// </summary>
        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserControlBaseDesignLabel userControl = sender as AtlasUserControlBaseDesignLabel;

            if (userControl != null)
            {
                // OnExecute does not recheck the pane index and relies on the enablement query to
                // have gated it.
                userControl.ShowFavorites();
            }
        }
    }
}
