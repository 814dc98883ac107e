/*
 * Keeps an ordered history of pages and a pointer to the active one, with commands to step through
 * it or drop pages. Previous and Next only move the pointer, while Back and ClearForwardHistory
 * remove pages from the list. When a move asks for it, the newly active page is refreshed if it
 * implements IUpdateListener.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class Navigation : ViewModelBase, IUpdateListener
    {
        readonly ObservableCollection<object> _pages = new ObservableCollection<object>();
        public ObservableCollection<object> Pages { get { return _pages; } }

        private object _active;
        public object Active
        {
            get { return _active; }
            set { Set(() => Active, ref _active, value); }
        }

        public void SetActive(object item, bool isUpdate)
        {
            Active = item;
            if(isUpdate)
                Update();
        }
        /// <summary>
        /// Each read builds a new command. Back discards every page after the active one and the
        /// active page itself, then activates and refreshes the new last page; with pages [A,B,C]
        /// and B active it leaves [A] with A active.
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        var currentPane = Active;

                        PopUntilContent(currentPane);
                        Pages.Remove(currentPane);

                        var newActivePain = Pages.LastOrDefault();
                        if (newActivePain != null)
                        {
                            this.SetActive(newActivePain, true);
                        }

                    },
                    () =>
                    {
                        // Back cannot run on the first page, so this command never empties the
                        // history.
                        return Active != null && Pages.Contains(Active) && Pages.FirstOrDefault() != Active;
                    });
            }
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                return new RelayCommand(
                    () => GoBack(),
                    () => Active != null && Pages.IndexOf(Active)>0);
            }
        }

        public void GoBack()
        {
            // Callers must ensure Active is past the first page, as PreviousCommand's check does;
            // otherwise the computed index is out of range.
            SetActive(Pages[Pages.IndexOf(Active) - 1], true);
        }

        public RelayCommand NextCommand
        {
            get
            {
                // Next moves the pointer one page forward without removing anything, and cannot
                // run on the last page.
                return new RelayCommand(
                    () => SetActive(Pages[Pages.IndexOf(Active) + 1], true),
                    () => Active != null && Pages.Contains(Active) && Active != Pages.LastOrDefault());

            }
        }

        public void Push(object item)
        {
            // Null items are ignored, so the history holds no null entries.
            if (item != null)
                Pages.Add(item);
        }

        public void PushActive(object item, bool isUpdate = false)
        {
            Push(item);
            SetActive(item, isUpdate);
        }

        public void Clear()
        {
            Pages.Clear();
            Active = null;
        }

        public void Update()
        {
            IUpdateListener l = Active as IUpdateListener;
            if (l != null)
            {
                l.Update();
            }
        }

        public void PopUntilContent(object content)
        {
            if (content != null && Pages.Contains(content))
            {
                if (Pages.LastOrDefault() != content)
                {
                    var idx = Pages.IndexOf(content) + 1;
                    // Later pages are copied to an array first because removing from the
                    // collection while enumerating it directly would throw. With [A,B,C,D] and
                    // content B, idx is 2 and C and D are removed.
                    foreach (var i in Pages.Skip(idx).ToArray())
                    {
                        Pages.Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// Remove all the screens forward in history from the active one
        /// </summary>
        public void ClearForwardHistory()
        {
            PopUntilContent(Active);            
        }
    }
}
