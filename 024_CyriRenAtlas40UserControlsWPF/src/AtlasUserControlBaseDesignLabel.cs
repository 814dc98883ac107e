/*
 * Builds a design panel for labels. The constructor registers a label content control, replaces
 * the inherited buttons with Favorites, OK and Cancel, and wires the Favorites button to a command
 * object held by the instance. ShowFavorites and BuildQuery both depend on which navigation pane
 * is selected, with index 0 being the label pane.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseDesignLabel : AtlasUserControlBaseDesign
    {
        /// <summary>
        /// Created once per instance from FAVORITE_STR, which is already set here because static
        /// initialization finishes before any instance field initializer runs.
        /// </summary>
        private FavoriteButtonCommand _favouriteButtonCommand = new FavoriteButtonCommand(FAVORITE_STR);
        private static string FAVORITE_STR = AtlasLabelResource.GetLabel("@LBL212");

        public AtlasUserControlBaseDesignLabel(AIState aiState)
            : base(aiState)
        {
            DesignControl.Add(AtlasContentControlType.Label, new AtlasUserContentControlLabel(this));
            // The label control must be in DesignControl before ContentControlAdd so it becomes a
            // pane, and ShowFavorites later looks it up under the same key.
            ContentControlAdd(DesignControl);
            ButtonsClear(); //remove save and validate button
            // _commandButton is emptied as well, so the later ButtonsAdd shows only the three
            // buttons built below.
            _commandButton.Clear();
            
            
            Button favoriteButton = new Button();
            favoriteButton.Content = FAVORITE_STR;
            _commandButton.Add(CommandButton.Favorites, favoriteButton);
            favoriteButton.Command = _favouriteButtonCommand.Command;            
            // The button passes itself as the command parameter, so the command receives the
            // control that was clicked.
            favoriteButton.CommandParameter = favoriteButton;
            CreateCommandBinding.SetCommand(this, _favouriteButtonCommand);

            // Ok and Cancel Button
            Button buttonOK = new Button();
            buttonOK.Content = InsertLabel;
            buttonOK.Click += new System.Windows.RoutedEventHandler(this.cmdOK_Click);
            _commandButton.Add(CommandButton.OK, buttonOK);
            Button cancelButton = new Button();
            cancelButton.Content = AtlasLabelResource.GetLabel("@LBL74");
            cancelButton.Click += new System.Windows.RoutedEventHandler(this.cmdCancel_Click);
            _commandButton.Add(CommandButton.Cancel, cancelButton);
            ButtonsAdd(_commandButton);
        }



        public void ShowFavorites()
        {
            // Favorites are loaded only while the first pane is selected, and the as-cast turns a
            // missing or different control into a no-op.
            if (NavigationPane.SelectedIndex == 0)
            {
                AtlasUserContentControlLabel controlLabel = DesignControl[AtlasContentControlType.Label] as AtlasUserContentControlLabel;
                if (controlLabel != null)
                {
                    controlLabel.LoadFavouriteLabels();
                }
            }
        }

        public override Query BuildQuery()
        {
            Query query = new QueryImpl();
            // Every query built here gets a fresh GUID as its group name, so two calls never share
            // a group.
            query.Attributes[AtlasQueryAttributeName.QueryGroupName] = Guid.NewGuid().ToString();
            // save all control in the query
            Control[ NavigationPane.SelectedIndex == 0 ? AtlasContentControlType.Label : AtlasContentControlType.Calculation].UpdateQuery(query);
            return query;
        }

    }
}
