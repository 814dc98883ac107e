/*
 * Two routed-command models page a frmRangeLookup forward and back. Each one is enabled from the
 * form's matching page flag and, when run, calls the matching paging method on the form. Both cast
 * the sender directly, so they must be bound on a frmRangeLookup.
 */
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class RangeLookupNextPageCommand : CommandModel
    {
        public RangeLookupNextPageCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {

            // WPF re-runs this check when commands are requeried, so the Next control follows
            // HasNextPage as the page changes.
            e.CanExecute = ((frmRangeLookup)sender).HasNextPage;

        }

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ((frmRangeLookup)sender).NextPage();
        }
    }

    public class RangeLookupPreviousPageCommand : CommandModel
    {
        public RangeLookupPreviousPageCommand(string text)
            : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {

            // This mirrors the next-page check, using HasPreviousPage instead.
            e.CanExecute = ((frmRangeLookup)sender).HasPreviousPage;

        }

        public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ((frmRangeLookup)sender).PreviousPage();
        }
    }
}
