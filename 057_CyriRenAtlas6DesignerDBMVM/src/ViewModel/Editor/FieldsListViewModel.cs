/*
 * Fills the fields tab with one flat, name-sorted list of every field of every entity.
 * RefreshItems asks, through the messenger, for the entity definition view models. It wraps each
 * field in a FlatListItem tagged with its entity, then loads the result into both the full list
 * and the filtered list of the base class. The constructor runs it once; later calls rebuild from
 * scratch.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
  public class FieldsListViewModel : FlatListViewModel
  {
    public FieldsListViewModel()
    {
      // Runs at construction, so the list is populated only if the entity provider has registered
      // for this message by then.
      RefreshItems();
    }

    public override void RefreshItems()
    {
      // All the work happens in the callback, which the messenger runs synchronously; if nobody
      // answers, the existing lists are left as they were.
      MessengerInstance.Send(new NotificationMessageAction<IList<EntityDefinitionViewModel>>(string.Empty,
                                                                                             entityDefinitionViewModelList =>
                                                                                             {
                                                                                               // Both lists are emptied before rebuilding, so
                                                                                               // repeated calls don't duplicate items.
                                                                                               _allItems.Clear();
                                                                                               _filteredItems.Clear();

                                                                                               // 200 is only an initial capacity; the list grows as
                                                                                               // needed.
                                                                                               List<FlatListItem>
                                                                                                 allItems =
                                                                                                   new List
                                                                                                     <FlatListItem>(
                                                                                                     200);
                                                                                               // Order is the 1-based position of the entity in
                                                                                               // name order. For entities "Order" and "Customer",
                                                                                               // Customer's fields get Order 1 and Order's fields
                                                                                               // get 2, while Group holds the entity name.
                                                                                               int groupOrder = 1;
                                                                                               foreach (
                                                                                                 EntityDefinitionViewModel
                                                                                                   entityDefinitionVm
                                                                                                 in
                                                                                                   entityDefinitionViewModelList
                                                                                                     .OrderBy(
                                                                                                       e => e.Name))
                                                                                               {
                                                                                                 // Fields are wrapped with no parent name, so each
                                                                                                 // item's Name is the bare field name.
                                                                                                 allItems.AddRange(
                                                                                                   entityDefinitionVm
                                                                                                     .
                                                                                                     FieldsContainerViewModel
                                                                                                     .FieldViewModelList
                                                                                                     .Select(
                                                                                                       fieldVm =>
                                                                                                       new FlatListItem(
                                                                                                         fieldVm, null)
                                                                                                       {
                                                                                                         Group =
                                                                                                           entityDefinitionVm
                                                                                                           .Name,
                                                                                                         Order =
                                                                                                           groupOrder
                                                                                                       }));
                                                                                                 groupOrder++;
                                                                                               }

                                                                                               // The final order is by field name across all
                                                                                               // entities. OrderBy is stable, so equal field names
                                                                                               // keep their entity order; for example, two "Id"
                                                                                               // fields stay Customer first, then Order.
                                                                                               foreach (
                                                                                                 FlatListItem fli in
                                                                                                   allItems.OrderBy(
                                                                                                     i => i.Name))
                                                                                               {
                                                                                                 // Both lists receive every item; no stored filter is
                                                                                                 // applied here.
                                                                                                 _allItems.Add(fli);
                                                                                                 _filteredItems.Add(
                                                                                                   fli);
                                                                                               }
                                                                                             }),
                             Constants.MessageToken.EntityDefinitionViewModelList);
    }
  }
}
