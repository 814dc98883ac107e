/*
 * Groups several field editor nodes under one label as tabs. The group counts as missing if any
 * child is missing, and its help follows the active tab. A real tab change also raises a change
 * for Help, so bound help refreshes.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Controls.MVM.Common;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField
{
    public class CompositeFieldNode : EditFieldNodeBase
    {
        private int _activeTabIndex;
        public CompositeFieldNode(string label, params EditFieldNodeBase[] items)
        {
            InternalLabel = label;
            // Copies the params array into a new list, so later changes to Items do not touch the
            // caller's array.
            Items = new List<EditFieldNodeBase>(items);
        }

        private string InternalLabel { get; set; }
        public override string Label => InternalLabel;
        public override bool IsMissing => Items.Any(field => field.IsMissing);

        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set
            {
                // Set returns true only when the value actually changed, so Help is re-announced
                // only on a real tab switch.
                if (Set(() => ActiveTabIndex, ref _activeTabIndex, value))
                {
                    RaisePropertyChanged(() => Help);
                }
            }
        }
        public List<EditFieldNodeBase> Items { get; set; }

        public override HelpViewModel Help
        {
            get
            {
                // Falls back to HelpViewModel.Empty when the index is out of range (for example
                // -1, or Items.Count), when the tab item is not an IHelpSource, or when its help
                // is null.
                return (ActiveTabIndex >= 0 && ActiveTabIndex < Items.Count ? (Items[ActiveTabIndex] as IHelpSource)?.Help : null) ?? HelpViewModel.Empty;
            }
        }
        /// <summary>
        /// Returns the position of the first item of type TEditorType, or defaultIndex if there is
        /// none. With Items [A, B] and only B matching, the result is 1.
        /// </summary>
        public int GetTabIndex<TEditorType>(int defaultIndex)
            where TEditorType : EditFieldNodeBase
        {
            var editor = Items.OfType<TEditorType>().FirstOrDefault();
            if (editor != null)
            {
                return Items.IndexOf(editor);
            }
            return defaultIndex;
        }
    }
}
