/*
 * Wraps a lazily created task pane together with its navigation and the add-in view, so the pane
 * is only built when first asked for. Popups go to the view only once the pane has resolved to a
 * non-null value, and the pane is attached to the popup parameter first.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Panes
{
    public class AtlasTaskPane
    {
        public AtlasTaskPane(Lazy<IAtlasTaskPane> lazyPane, Navigation navigation, IAddInView view)
        {
            LazyPane = lazyPane;
            Navigation = navigation;
            View = view;
        }

        public Navigation Navigation { get; set; }

        private IAddInView View { get; set; }

        public IAtlasTaskPane GetTaskPane()
        {
            return LazyPane.Value;
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            IAtlasTaskPane pane = GetTaskPane();
            if (pane != null)
            {
                parameter.SetTaskPane(pane);
                View.ShowPopup(parameter);
            }
        }

        public Lazy<IAtlasTaskPane> LazyPane { get; private set; }

        public bool IsVisible()
        {
            // IsValueCreated is checked first, so asking whether the pane is visible never forces
            // it to be created; a pane not yet built counts as not visible.
            return (LazyPane.IsValueCreated && GetTaskPane() != null && GetTaskPane().Visible);
        }
    }
}
