/*
 * Backs a dialog in which the user picks one piece of content from a tree of pages, whose children
 * are text or table items, with table items holding column items. The constructor points every
 * content and column item back at this view model, so their commands can report a choice here.
 * Choosing sets Result to the item's ReturnPath and raises CloseRequest; cancelling sets Result to
 * an empty string. Text and column items build a small DataTable preview the first time it is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.MVM.Panes
{
    public class PickControlViewModel : ViewModelBase, IViewModelDialog
    {
        private ContentItem _selectedContent;
        private string _returnValue;
        private readonly ObservableCollection<PageItem> _pages = new ObservableCollection<PageItem>();

        /// <summary>
        /// Every content item, and every column of a table item, is given this instance as
        /// ParentHost, replacing the host it was created with. Pages are then added in input order.
        /// </summary>
        public PickControlViewModel(List<PageItem> pages)
        {
            Pages.Clear();
            foreach (PageItem page in pages)
            {
                foreach (ContentItem content in page.Children)
                {
                    content.ParentHost = this;

                    TableContentItem table = content as TableContentItem;
                    if (table != null)
                    {
                        foreach (TableColumnItem child in table.Children)
                        {
                            child.ParentHost = this;
                        }
                    }
                }

                Pages.Add(page);
            }
        }

        public ObservableCollection<PageItem> Pages
        {
            get { return _pages; }
        }

        public string Result { get; set; }

        /// <summary>
        /// Set raises a change only when the reference differs. The new item is then flagged
        /// selected, but the previous item's IsSelected is not cleared here.
        /// </summary>
        public ContentItem SelectedContent
        {
            get { return _selectedContent; }
            set
            {
                Set(() => SelectedContent, ref _selectedContent, value);

                if (value != null)
                    value.IsSelected = true;
            }
        }

        public event Action CloseRequest;

        /// <summary>
        /// Commits at once with the item's own path and skips ReturnValue;
        /// ContentItem.SelectContentCommand calls this.
        /// </summary>
        public void SelectContent(ContentItem contentItem)
        {
            Result = contentItem.ReturnPath;

            Close();
        }

        /// <summary>
        /// Subscribers run synchronously; with none attached nothing closes, but Result has already
        /// been set.
        /// </summary>
        private void Close()
        {
            if (CloseRequest != null)
                CloseRequest();
        }


        #region Commands

        /// <summary>
        /// Each read of a command property builds a new command instance. Apply commits whatever
        /// ReturnValue the last tree selection stored, which is null if nothing was picked.
        /// </summary>
        public RelayCommand ApplySelectionCommand
        {
            get
            {
                return new RelayCommand(() =>
                                        {
                                            Result = ReturnValue;
                                            Close();
                                        });
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                                        {
                                            Result = string.Empty;
                                            Close();
                                        });
            }
        }

        /// <summary>
        /// CanExecute accepts only ContentItem, so page nodes cannot be chosen. If Execute runs
        /// anyway with a page, ReturnValue keeps its previous value and only the page's IsSelected
        /// changes.
        /// </summary>
        public RelayCommand<CommonNodeViewModel> SetSelectedNodeCommand
        {
            get
            {
                return new RelayCommand<CommonNodeViewModel>(item =>
                                                            {
                                                                SelectedContent = item as ContentItem;
                                                                
                                                                if(SelectedContent != null)
                                                                    ReturnValue = SelectedContent.ReturnPath;
                                                                item.IsSelected = true;
                                                            },
                                                             item => item is ContentItem);
            }
        }

        #endregion

        public string ReturnValue
        {
            get
            {
                return _returnValue;
            }
            set
            {
                Set(() => ReturnValue, ref _returnValue, value);
            }
        }

        public string Title { get; set; }
    }

    /// <summary>
    /// Top-level node with a title and the content items shown beneath it.
    /// </summary>
    public class PageItem : CommonNodeViewModel
    {
        public string Title { get; set; }

        private readonly ObservableCollection<ContentItem> _children = new ObservableCollection<ContentItem>();
        public ObservableCollection<ContentItem> Children { get { return _children; } }
    }

    public abstract class ContentItem : CommonNodeViewModel
    {
        protected ContentItem(string name, string returnPath, PickControlViewModel parentHost)
        {
            Name = name;
            ReturnPath = returnPath;
            ParentHost = parentHost;
        }

        public string Name { get; set; }
        public PickControlViewModel ParentHost { get; set; }
        public string ReturnPath { get; set; }

        /// <summary>
        /// Hands this item to its host, so ParentHost must be set; the PickControlViewModel
        /// constructor sets it for every item it receives.
        /// </summary>
        public RelayCommand SelectContentCommand
        {
            get { return new RelayCommand(() => ParentHost.SelectContent(this)); }
        }

        /// <summary>
        /// Defaults to true; TableContentItem sets it to false in its constructor.
        /// </summary>
        private bool _canSelectPath = true;
        public bool CanSelectPath
        {
            get { return _canSelectPath; }
            set { _canSelectPath = value; }
        }
    }

    public class TextContentItem : ContentItem
    {
        public string Text { get; set; }

        /// <summary>
        /// Built on first read as a one-column, one-row table: the column is named after the item
        /// and the cell holds Text, or an empty string if Text is null. The table is cached, so
        /// later changes to Text or Name do not show.
        /// </summary>
        private DataTable _table;
        public DataTable Table
        {
            get
            {
                if (_table == null)
                {
                    _table = new DataTable();
                    _table.Columns.Add(Name);
                    var row = _table.NewRow();
                    row.ItemArray = new[] {Text?? string.Empty};
                    _table.Rows.Add(row);
                }

                return _table;
            }
        }

        public TextContentItem(string text, string name, string returnPath, PickControlViewModel parent):
            base(name, returnPath, parent)
        {
            Text = text;

        }
    }

    public class TableContentItem : ContentItem
    {
        public TableContentItem(string name, string returnPath, PickControlViewModel parent) : base(name, returnPath, parent)
        {
            CanSelectPath = false;
        }

        public const int ROW_LIMIT = 5;

        private DataTable _data;
        public DataTable Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Data has no setter; SetData replaces the table without raising a change notification.
        /// </summary>
        public void SetData(DataTable value)
        {
            _data = value;
        }

        private readonly ObservableCollection<TableColumnItem> _children = new ObservableCollection<TableColumnItem>();

        public ObservableCollection<TableColumnItem> Children
        {
            get { return _children; }
        }
    }

    public class TableColumnItem : ContentItem
    {
        private DataTable _table;
        public TableColumnItem(string name, string returnPath, PickControlViewModel parentHost) : base(name, returnPath, parentHost)
        {
        }

        private readonly List<object> _data = new List<object>();

        public List<object> Data { get { return _data; } }

        /// <summary>
        /// Built on first read as one column named after the item, with one row per entry in Data,
        /// in order: Data [1, 2, 3] gives three rows. The table is cached, so entries added to Data
        /// later do not appear.
        /// </summary>
        public DataTable Table
        {
            get
            {
                if (_table == null)
                {
                    _table = new DataTable();
                    _table.Columns.Add(Name);

                    foreach (object o in Data)
                    {
                        var row = _table.NewRow();
                        row.ItemArray = new[] { o };
                        _table.Rows.Add(row);
                    }
                }
                return _table;
            }
        }
    }

    /// <summary>
    /// Shared base that gives every tree node a notifying IsSelected flag.
    /// </summary>
    public abstract class CommonNodeViewModel : ViewModelBase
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
                Set(() => IsSelected, ref _isSelected, value);
            }
        }
    }
}
