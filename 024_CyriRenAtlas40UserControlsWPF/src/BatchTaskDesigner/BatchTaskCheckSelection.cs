/*
 * Keeps a single checked item among a group of checkable items, behaving like a radio group.
 * OnSelectionChanged receives each check change: checking an item unchecks the previously selected
 * one and records the new one, while unchecking is undone by re-checking the item.
 * UpdateLastSelection takes a snapshot that HasSelectionChanged later compares against by
 * reference.
 */
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace BatchTaskDesigner
{
    public  class BatchTaskCheckSelection : IBatchTaskModelSelection
    {
        private ICheckable _lastSelection;
        private bool _isUpdating;

        public ICheckable Selection { get; private set; }

        public void OnSelectionChanged(object sender, EventArgs<ICheckable> e)
        {
            // Setting IsChecked below may raise this handler again, so the flag drops those nested
            // calls until the outer change finishes.
            if (_isUpdating) return;
            _isUpdating = true;
            ICheckable inselection = e.Value;
            if (inselection.IsChecked)
            {
                OnSelected(inselection);
            }
            else
            {
                OnDeselected(inselection);
            }
            _isUpdating = false;
        }

        private void OnSelected(ICheckable inSelection)
        {
            if (Selection != null && inSelection != Selection)
            {
                Selection.IsChecked = false;
            }
            Selection = inSelection;
        }

        private void OnDeselected(ICheckable inSelection)
        {
            // Unchecking the current item directly is reverted, so once something is selected the
            // group never ends up empty.
            inSelection.IsChecked = true;
        }

        public void UpdateLastSelection()
        {
            _lastSelection = Selection;
        }

        public bool HasSelectionChanged()
        {
            return Selection != _lastSelection;
        }
    }
}
