/*
 * Builds the three DrillDownSplitContentPane instances for the drill-down viewer, each tagged with
 * its DrillDownPaneTypes value and given a header and content. The edit pane also wires the
 * caller's pin, unpin and update handlers into the pane it returns. The save and properties panes
 * start pinned; the edit pane starts unpinned and cannot be closed.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public static class DrillDownSplitPaneFactory
    {        
        public static DrillDownSplitContentPane CreateQueryEditPane(UIElement modifyQueryControl, RoutedEventHandler onPanePinned, RoutedEventHandler onPaneUnpinned, RoutedEventHandler updateQueryClicked)
        {
            DrillDownSplitContentPane contentPane = new DrillDownSplitContentPane(DrillDownViewer.DrillDownPaneTypes.EditQuery);
            contentPane.Header = "Modify query";
            contentPane.Name = "paneModifyQuery";
            contentPane.AllowClose = false;
            // IsPinned is set before pin events are enabled, and the first bound value raises
            // nothing anyway, so the supplied handlers are not called during construction.
            contentPane.IsPinned = false;
            // Must precede or accompany the handler registrations for onPanePinned and
            // onPaneUnpinned to ever fire.
            ContentPaneEvents.SetRaisePinEvents(contentPane, true);
            ContentPaneEvents.AddPinnedHandler(contentPane, onPanePinned);
            ContentPaneEvents.AddUnpinnedHandler(contentPane, onPaneUnpinned);
            Grid contentGrid = new Grid();
            contentPane.Content = contentGrid;
            // The star row gives the query control all height left over after the fixed row below.
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthConverter().ConvertFromString("*") });
            // A fixed 25-unit row holds the Update button under the query control.
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthConverter().ConvertFromString("25") });
            contentGrid.Children.Add(modifyQueryControl);
            Grid.SetRow(modifyQueryControl, 0);
            Button updateQueryButton = new Button();
            updateQueryButton.Content = "Update";
            // The caller's handler decides what Update does; the factory only attaches it.
            updateQueryButton.Click += updateQueryClicked;
            contentGrid.Children.Add(updateQueryButton);
            Grid.SetRow(updateQueryButton, 1);
            return contentPane;
        }

        public static DrillDownSplitContentPane CreateSaveQueryPane(SaveQueryDialogControl savedQueryControl)
        {
            DrillDownSplitContentPane savedQueriesPane = new DrillDownSplitContentPane(DrillDownViewer.DrillDownPaneTypes.SaveQuery);
            savedQueriesPane.Header = "Save query";
            savedQueriesPane.IsPinned = true;
            // The save pane, unlike the others, is explicitly allowed to dock rather than only
            // float.
            savedQueriesPane.AllowFloatingOnly = false;
            savedQueriesPane.Content = savedQueryControl;

            return savedQueriesPane;
        }

        public static DrillDownSplitContentPane CreateQueryPropertiesPane(SavedQueryPropertiesControl queryPropertiesControl)
        {
            DrillDownSplitContentPane queryPropertiesPane = new DrillDownSplitContentPane(DrillDownViewer.DrillDownPaneTypes.QueryProperties);
            queryPropertiesPane.Header = "Query Properties";
            queryPropertiesPane.IsPinned = true;
            queryPropertiesPane.Content = queryPropertiesControl;
            return queryPropertiesPane;
        }
    }
}
