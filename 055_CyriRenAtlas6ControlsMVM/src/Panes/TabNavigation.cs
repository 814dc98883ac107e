/*
 * Tab strip view model. TabNavigation owns the tab items and tracks the active one, and each
 * TabItemViewModel wraps a title and arbitrary content. Setting ActiveItem raises
 * ActiveItemChanged, asks WPF to requery command states, and calls Update. Update passes to the
 * active item and then to its content when that content implements IUpdateListener. Inactive tabs
 * are not updated.
 */
namespace CyriRen.Atlas6.Controls.MVM.Panes
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;

    public class TabNavigation : ViewModelBase, IUpdateListener
    {
        private TabItemViewModel _activeItem;
        /// <summary>
        /// Re-entrancy guard: an ActiveItem assignment made by a handler or an update during a
        /// change is ignored.
        /// </summary>
        private bool _isSettingActiveItem;
        public event EventHandler ActiveItemChanged;

        private readonly ObservableCollection<TabItemViewModel> _items = new ObservableCollection<TabItemViewModel>();
        public ObservableCollection<TabItemViewModel> Items
        {
            get { return _items; }
        }

        public TabItemViewModel ActiveItem
        {
            get
            {
                return _activeItem;
            }
            set
            {
                if (_isSettingActiveItem)
                    return;

                _isSettingActiveItem = true;
                try
                {
                    // Set returns false when the value is unchanged, so reselecting the same item
                    // raises no event and triggers no update.
                    if (Set(() => ActiveItem, ref _activeItem, value))
                    {
                        if (ActiveItemChanged != null)
                            ActiveItemChanged(this, new EventArgs());

                        CommandManager.InvalidateRequerySuggested();

                        Update();
                    }
                }
                finally
                {
                    _isSettingActiveItem = false;
                }
            }
        }

        public void Update()
        {
            if (ActiveItem != null)
                ActiveItem.Update();
        }

        public void Clear()
        {
            // Items are removed before ActiveItem is reset, so ActiveItemChanged handlers see an
            // empty list.
            Items.Clear();
            ActiveItem = null;
        }

        /// <summary>
        /// The new item is added but not made active.
        /// </summary>
        public TabItemViewModel AddItem(string title, object content)
        {
            TabItemViewModel item = new TabItemViewModel(this) { Title = title, Content = content };
            Items.Add(item);
            return item;
        }

        public TabItemViewModel FindByContent(object content)
        {
            // Matches with Equals on the content and returns null when no item matches.
            return Items.FirstOrDefault(item => item.Content.Equals(content));
        }
    }

    public class TabItemViewModel : ViewModelBase, IUpdateListener
    {
        private string _title;
        private object _content;
        private readonly TabNavigation _navigation;

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public TabItemViewModel(TabNavigation navigation)
        {
            _navigation = navigation;
        }

        public object Content
        {
            get { return _content; }
            set { Set(() => Content, ref _content, value); }
        }

        public TabNavigation Navigation
        {
            get { return _navigation; }
        }

        public void Update()
        {
            // Content that does not implement IUpdateListener is left alone.
            var updateable = Content as IUpdateListener;
            if (updateable != null)
                updateable.Update();
        }
    }
}
