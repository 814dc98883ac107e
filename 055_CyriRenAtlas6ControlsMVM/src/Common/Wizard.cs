/*
 * Drives a sequence of WizardItem steps with one active step. Wizard holds the ordered items,
 * offers commands to move between them, and forwards its Next and Back commands to the commands
 * the active item carries. Changing the active step refreshes it and re-announces all properties
 * so bindings pick up the new step's title and commands. Stepping back from the first item falls
 * through to ParentBackCommand, which passes control to an enclosing flow.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.CommonClient;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class Wizard :ViewModelBase, IUpdateListener
    {
        readonly ObservableCollection<WizardItem> _items = new ObservableCollection<WizardItem>();

        public ObservableCollection<WizardItem> Items { get { return _items; } }

        /// <summary>
        /// Drops every item after the given one; with items [A,B,C,D] and B it leaves [A,B]. The
        /// items are copied to an array before removal so the collection is not changed during
        /// enumeration.
        /// </summary>
        public void PopAfterItem(WizardItem item)
        {
            if (item != null && Items.Contains(item))
            {
                if (Items.LastOrDefault() != item)
                {
                    var idx = Items.IndexOf(item) + 1;
                    foreach (var i in Items.Skip(idx).ToArray())
                    {
                        Items.Remove(i);
                    }
                }
            }
        }


        private WizardItem _active;

        public WizardItem Active
        {
            get { return _active; }
            set
            {
                // Assigning Active always refreshes the new step; SetActive with false switches
                // without refreshing.
                SetActive(value, true);
            }
        }

        public RelayCommand NextCommand 
            {
                get
                {
                    // Null when no step is active; otherwise the active item's own command, so the
                    // command can differ from step to step.
                    if (Active == null)
                        return null;
                    return Active.NextCommand;
                }
            }

        public RelayCommand BackCommand
        {
            get
            {
                if (Active == null)
                    return null;
                return Active.BackCommand;
            }
        }

        public RelayCommand PreviousItemCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // Within the list this steps back one item; on the first item it hands off
                        // to ParentBackCommand, or does nothing if there is none.
                        if (Items.FirstOrDefault() != Active)
                        {
                            Active = Items[Items.IndexOf(Active) - 1];
                        }
                        else
                        {
                            if (ParentBackCommand != null)
                                ParentBackCommand.Execute(null);
                            
                        }
                    },
                    () =>
                    {
                        // && binds tighter than ||, so this reads: not on the first item, or a
                        // parent back command exists and can run.
                        return Items.FirstOrDefault() != Active || ParentBackCommand != null && ParentBackCommand.CanExecute(null);
                    });
            }
        }

        public string Title
        {
            get
            {
                if (Active == null)
                    return string.Empty;

                return Active.Title; 
            }
        }

        public RelayCommand NextItemCommand
        {
            get
            {
                // With no active item and a non-empty list, IndexOf returns -1, so Next activates
                // item 0; the command cannot run on the last item or on an empty list.
                return new RelayCommand(
                    () => { Active = Items[Items.IndexOf(Active) + 1]; },
                    () => Items.LastOrDefault() != Active);
            }
        }
        


        public void SetActive(WizardItem wizardItem, bool isUpdate)
        {
            // Set returns true only when the item changes, so re-selecting the current item
            // neither refreshes it nor raises notifications.
            if (Set(() => Active, ref _active, wizardItem))
            {
                if (isUpdate)
                    Update();
                // An empty property name tells bindings that every property changed, so Title,
                // NextCommand and BackCommand are re-read for the new step.
                RaisePropertyChanged(String.Empty);
            }
        }

        public void Update()
        {
            if (Active != null)
                Active.Update();
        }

        public void NextItem()
        {
            // CanExecute is checked first so calling this on the last item does nothing instead of
            // indexing past the end.
            if (NextItemCommand.CanExecute(null))
                NextItemCommand.Execute(null);
        }

        private int _numSteps;

        public int NumSteps
        {
            get { return _numSteps; }
            set { Set(() => NumSteps, ref _numSteps, value); }
        }

        /// <summary>
        /// Remove all the screens forward in history from the active one
        /// </summary>
        public void ClearForwardHistory()
        {
            PopAfterItem(Active);
        }

        // Define the ability to handle Goback Events
        public RelayCommand ParentBackCommand
        {
            get;
            set;
        }
    }



    public class WizardItem : ViewModelBase, IUpdateListener
    {

        public string Title { get; set; }

        private object _Content;
        public object Content
        {
            get
            {
                return _Content;
            }
            set
            {
                // OnContentChanged runs only when Content actually changes, giving subclasses a
                // hook after the new value is stored.
                if (Set(() => Content, ref _Content, value))
                {
                    OnContentChanged();
                }
            }
        }

        protected virtual void OnContentChanged()
        {
        }

        public RelayCommand NextCommand { get; set; }

        public RelayCommand BackCommand { get; set; }
        public Wizard Wizard { get; set; }

        /// <summary>
        /// The next-button label starts from the shared label set and can be replaced per step.
        /// </summary>
        private string _nextLabel = AtlasLabel.Instance.Next;

        public WizardItem(Wizard wizard)
        {
            Wizard = wizard;
        }

        public WizardItem()
        {
        }

        public WizardNextCommandType NextCommandType { get; set; }

        public string NextLabel
        {
            get { return _nextLabel; }
            set { Set(() => NextLabel, ref _nextLabel, value); }
        }

        private bool _IsEnabled = true;
        // Define if the wizard control is enabled, some wizard items will want it others will not initially
        public bool IsEnabled
        {
            get
            { 
                return _IsEnabled;
            }
            set
            { 
                Set(() => IsEnabled, ref _IsEnabled, value);
            }
        }

        public virtual void Update()
        {
            // Update is passed on to the content when it implements IUpdateListener; other content
            // is left alone.
            IUpdateListener l = Content as IUpdateListener;
            if (l != null)
            {
                l.Update();
            }

        }
    }

    public class NullWizardItem : WizardItem
    {
        public NullWizardItem() : base()
        {
            // A placeholder step that starts disabled.
            IsEnabled = false;
        }
    }
}
