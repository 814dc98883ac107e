/*
 * Wraps an entity view model as a row of the flat lists, giving a name, a group and order for
 * grouping, and the entity's displayed label.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
  public class FlatListItem : ViewModelBase
  {
    private EntityBaseViewModel _entity;
    private string _parentEntityName;

    internal FlatListItem(EntityBaseViewModel entity, string parentEntityName)
    {
      _entity = entity;
      _parentEntityName = parentEntityName;
      // Any change on the entity raises the DisplayedLabel notification, so bindings reread the
      // label from the entity.
      entity.PropertyChanged += (sender, args) => DisplayedLabel = null; // force update later
    }

    public override string ToString()
    {
      return _entity.Name;
    }

    #region public properties

    public string Group { get; set; }
    public int Order { get; set; }

    public string Name
    {
      // With parent name "Customer" and entity "Id" this gives "Customer.Id"; otherwise just "Id".
      get { return _parentEntityName == null ? _entity.Name : _parentEntityName + "." + _entity.Name; }
    }

    public string ParentEntityName
    {
      get { return _parentEntityName; }
    }

    public string DisplayedLabel
    {
      get { return _entity.DisplayedLabel; }

      // Stores nothing; an assignment only raises the change notification.
      set { RaisePropertyChanged(() => DisplayedLabel); }
    }

    #endregion public properties

    #region internal properties

    internal EntityBaseViewModel Entity
    {
      get { return _entity; }
    }

    #endregion internal properties
  }
}
