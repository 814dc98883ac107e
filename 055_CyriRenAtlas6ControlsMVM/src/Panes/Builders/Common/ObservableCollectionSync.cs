/*
 * Keeps a model IList in step with an observable view-model collection. Every insert, replace,
 * remove, move and clear is applied to the base collection and then to the list at the same index,
 * with items converted by toModel. The two stay aligned only while nothing else changes the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common
{
    public class ObservableCollectionSync<TViewModel, TModel> : ObservableCollection<TViewModel>
    {
        readonly Func<TModel, TViewModel> _toViewModel;
        readonly Func<TViewModel, TModel> _toModel;
        IList<TModel> _list;
        bool _isKeepCollectionInSync;

        public ObservableCollectionSync(IList<TModel> list, Func<TModel, TViewModel> toViewModel, Func<TViewModel, TModel> toModel)
        {
            _list = list;
            _toModel = toModel;
            _toViewModel = toViewModel;

            // Sync is still off while the initial view models are added, so their models are not
            // inserted into the list a second time.
            foreach (var vm in list.Select(_toViewModel))
            {
                Add(vm);
            }
            _isKeepCollectionInSync = true;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (_isKeepCollectionInSync)
                _list.Clear();
        }

        protected override void RemoveItem(int index)
        {
            // Mirroring is by index: removing view model 2 removes list[2]. That holds only while
            // both collections keep their items in the same order.
            base.RemoveItem(index);
            if (_isKeepCollectionInSync)
                _list.RemoveAt(index);
        }

        protected override void InsertItem(int index, TViewModel item)
        {
            base.InsertItem(index, item);
            if (_isKeepCollectionInSync)
                _list.Insert(index, _toModel(item));
        }

        protected override void SetItem(int index, TViewModel item)
        {
            base.SetItem(index, item);
            if (_isKeepCollectionInSync)
                _list[index] = _toModel(item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            base.MoveItem(oldIndex, newIndex);
            if (_isKeepCollectionInSync)
                _list.Move(oldIndex, newIndex);
        }
    }
}
