/*
 * Base class for the flat tab lists. It keeps every item in _allItems and the visible subset in
 * _filteredItems, filters by name or label, and tracks the view's selection. Selection changes
 * arrive through OnEvent. The selected items are remembered, so leaving the tab clears their
 * selected flag and returning sets it again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.Interfaces;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
  public class FlatListViewModel : TabViewModelBase, IWindowSupport
  {
    protected readonly List<FlatListItem> _allItems = new List<FlatListItem>();

    protected readonly ObservableCollection<FlatListItem> _filteredItems =
      new ObservableCollection<FlatListItem>();

    protected bool _loadObjectProperties = true;
    private string _filterText;
    private List<FlatListItem> _selItems = new List<FlatListItem>();

    #region public members

    public virtual void RefreshItems()
    {
    }

    #region properties

    public ObservableCollection<FlatListItem> FilteredItems
    {
      get { return _filteredItems; }
    }

    #endregion properties

    #endregion public members

    #region internal members

    /// <summary>
    /// Create a filtered list
    /// </summary>
    /// <param name="filterText"></param>
    internal override void SetFilterText(string filterText)
    {
      // Setting the same filter again does nothing; otherwise the visible list is rebuilt from all
      // items.
      if (_filterText != filterText)
      {
        _filterText = filterText;
        _filteredItems.Clear();
        // A null, empty or whitespace-only filter shows every item.
        IEnumerable<FlatListItem> newItems = string.IsNullOrWhiteSpace(filterText)
                                               ? _allItems
                                               : _allItems.Where(VmPassesFilter);
        foreach (FlatListItem enVm in newItems)
        {
          _filteredItems.Add(enVm);
        }
      }
    }

    #endregion internal members

    #region protected members

    /// <summary>
    /// Only the item side is lowercased, so the filter must already be lowercase, as the editor
    /// supplies it. Filter "id" passes "CustomerId" by name, or an item whose label contains "ID".
    /// </summary>
    protected bool VmPassesFilter(FlatListItem vm)
    {
      bool result = string.IsNullOrWhiteSpace(_filterText);
      if (!result)
      {
        result = vm.Name.ToLower().Contains(_filterText);
        if (!result)
        {
          result = vm.DisplayedLabel != null && vm.DisplayedLabel.ToLower().Contains(_filterText);
        }
      }
      return result;
    }

    #endregion protected members

    #region IWindowSupport members

    public bool RequestClose()
    {
      return true;
    }


    public void OnEvent(WindowEventsEnum e, object sender, params object[] paramList)
    {
      if (e == WindowEventsEnum.SelectionChanged)
      {
        // The view passes added items first and removed items second.
        HandleSelectionChanged((IList) paramList[0], (IList) paramList[1]);
      }
    }

    #endregion IWindowSupport members

    #region private members

    internal override void TabActivated()
    {
      ReselectItems();
    }

    internal override void TabDeactivated()
    {
      DeselectItems();
    }

    private void HandleSelectionChanged(IList addedItems, IList removedItems)
    {
      // Removals are applied before additions, so an item present in both lists ends up selected.
      foreach (FlatListItem flatListItem in removedItems)
      {
        _selItems.Remove(flatListItem);
        SetItemSelected(flatListItem, false);
      }
      foreach (FlatListItem flatListItem in addedItems)
      {
        _selItems.Add(flatListItem);
        SetItemSelected(flatListItem, true);
      }
    }

    /// <summary>
    /// The properties explorer is asked to open for the entity on deselection as well as selection,
    /// whenever _loadObjectProperties is true.
    /// </summary>
    private void SetItemSelected(FlatListItem item, bool selected)
    {
      item.Entity.SetUnboundSelectedProperty(selected);
      if (_loadObjectProperties)
        Messenger.Default.Send<BaseTreeNodeViewModel>(item.Entity, Constants.MessageToken.PropertiesExplorerOpen);
    }

    protected void ReselectItems()
    {
      foreach (FlatListItem item in _selItems)
      {
        SetItemSelected(item, true);
      }
    }

    protected void DeselectItems()
    {
      foreach (FlatListItem item in _selItems)
      {
        SetItemSelected(item, false);
      }
    }

    #endregion private members
  }
}
