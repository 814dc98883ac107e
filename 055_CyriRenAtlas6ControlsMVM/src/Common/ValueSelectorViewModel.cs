/*
 * Presents a list of ValueItem entries and reports selection changes to one callback. The
 * constructor hooks every item's SelectCallback to OnSelected, so setting an item's IsSelected
 * passes that item on when it becomes selected and null when it becomes unselected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class ValueSelectorViewModel : ViewModelBase
    {
        public IAtlasController Atlas { get; private set; }

        public IList<ValueItem> Values { get; private set; }

        public System.Action<ValueItem> SelectedCallback { get; set; }

        public ValueSelectorViewModel(IAtlasController atlas, IList<ValueItem> values, System.Action<ValueItem> selectedCallback)
        {
            this.Atlas = atlas;

            this.SelectedCallback = selectedCallback;

            // The list is copied, but the items are the caller's own objects, and any
            // SelectCallback they already had is overwritten.
            this.Values = values.ToList();

            foreach (var item in this.Values)
            {
                item.SelectCallback = OnSelected;
            }
        }

        void OnSelected(ValueItem item)
        {
            if (item != null)
            {
                if (item.IsSelected)
                {
                    // SelectedCallback must be non-null, since it is invoked here without a check.
                    this.SelectedCallback(item);
                }
                else
                {
                    this.SelectedCallback(null);
                }
            }
        }
    }

    public class ValueItem : ViewModelBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // The callback runs on every assignment, even when the value does not change.
                this.SetIsSelected(value);
                if (this.SelectCallback != null)
                {
                    SelectCallback(this);
                }
            }
        }

        /// <summary>
        /// Changes the flag and notifies bindings without running SelectCallback, so the flag can
        /// be updated without reporting a selection.
        /// </summary>
        public void SetIsSelected(bool value)
        {
            Set(() => IsSelected, ref _isSelected, value);
        }

        private string _value;
        public string Value
        {
            get
            {
                // A null value reads as an empty string.
                return _value ?? string.Empty;
            }
            set
            {
                _value = value;
            }
        }

        public System.Action<ValueItem> SelectCallback { get; set; }
    }

}
