/*
 * Drives the wizard step that picks what kind of object to create and its title, plus a container
 * that switches between that step and a snippet library tab. NewOptionsViewModel owns six
 * NewTypeItem entries, shows them in two groups and keeps a single selection. Each item's
 * IsSelected setter calls back into OnSelectionChanged, which sets SelectedNewType and clears the
 * others under a reentrancy guard. Title edits and selection changes revalidate the selected
 * item's title, and SelectCommand hands the title and type to the INewOptionsCallback.
 * NewOptionsContainerViewModel forwards its Next command, label and help to whichever tab is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Contracts;

namespace CyriRen.Atlas6.Controls.MVM.Wizards
{
    public class NewOptionsViewModel : ViewModelBase, IActionCommand, IUpdateListener,IDataErrorInfo,IHelpSource
    {
        public NewOptionsViewModel(INewOptionsCallback callback)
        {
            Callback = callback;
            if (Callback != null)
            {
                Atlas = Callback.Atlas;
            }

            if (Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.New.ToolBox);
            
            // Each item is created once and sits both in NewTypes, which drives selection, and in
            // one of the displayed groups. The field item alone replaces the Next label with
            // Insert.
            var balance = new NewTypeItem(NewObjectType.Balance, AtlasLabel.Instance.SingleCellValue, this);
            var table = new NewTypeItem(NewObjectType.Table, AtlasLabel.Instance.SingleCellText, this);
            var lookup = new NewTypeItem(NewObjectType.Lookup, AtlasLabel.Instance.SingleCellLookup, this);
            var field = new NewTypeItem(NewObjectType.Field, AtlasLabel.Instance.SingleCellField, this) { NextLabel = AtlasLabel.Instance.Insert };
            var list = new NewTypeItem(NewObjectType.List, AtlasLabel.Instance.SingleCellList, this);
            var table2 = new NewTypeItem(NewObjectType.Summary, AtlasLabel.Instance.SingleCellSummary, this);

            NewTypes.Add(balance);
            NewTypes.Add(table);
            NewTypes.Add(lookup);
            NewTypes.Add(field);
            NewTypes.Add(list);
            NewTypes.Add(table2);

            SingleCellTypes.Add(balance);
            SingleCellTypes.Add(table);

            // Lookup and field are offered only when the controller state allows them; with no
            // controller, as in Sample, both are shown.
            if (Atlas != null)
            {
                var state = Atlas.State;
                if (state.CanCreateLookup)
                    SingleCellTypes.Add(lookup);
                if (state.CanCreateField)
                    SingleCellTypes.Add(field);
            }
            else
            {
                SingleCellTypes.Add(lookup);
                SingleCellTypes.Add(field);    
            }

            TableTypes.Add(list);
            TableTypes.Add(table2);
            // Preselects the item matching the callback's current type. Setting a found item
            // starts the IsSelected round trip through OnSelectionChanged, which the _isSelecting
            // guard stops after one level.
            if (Callback != null)
            {
                SelectedNewType= NewTypes.FirstOrDefault(t=>t.NewType==Callback.NewType);
            }
        }

        INewOptionsCallback Callback { get; set; }

        /// <summary>
        /// Pulls Title and the current type from the callback and reselects the matching item, or
        /// clears the selection when no item matches.
        /// </summary>
        public void Update()
        {
            Title = Callback.Title;
            SelectedNewType = NewTypes.FirstOrDefault(type=>type.NewType==Callback.NewType);
        }

        /// <summary>
        /// Set while OnSelectionChanged runs, so the IsSelected changes it causes do not re-enter
        /// it.
        /// </summary>
        bool _isSelecting;

        NewTypeItem _selectedNewType;

        /// <summary>
        /// Built fresh on each read. It can run only when an item is selected and its title rule
        /// passes, and failures from OnApply are shown as an error instead of propagating.
        /// </summary>
        public RelayCommand SelectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        Callback.OnApply(Title, SelectedNewType.NewType);
                    }
                    catch(Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Unable to set presentation type",ex);
                    }
                    
                }, () => SelectedNewType!=null && SelectedNewType.IsValid);
            }
        }

        /// <summary>
        /// Falls back to the generic Next label when nothing is selected. This getter raises no
        /// notice itself; the container refreshes its own NextLabel by listening to every property
        /// change here.
        /// </summary>
        public string NextLabel
        {
            get
            {
                if (SelectedNewType != null)
                    return SelectedNewType.NextLabel;
                return AtlasLabel.Instance.Next;
            }
        }

        public NewTypeItem SelectedNewType
        {
            get { return _selectedNewType; }
            // Title change is raised because its validation depends on the selected item. Marking
            // the new item selected calls back into OnSelectionChanged, which deselects the other
            // items; setting null leaves item flags untouched here.
            set
            {
                Set(() => SelectedNewType, ref _selectedNewType, value);
                RaisePropertyChanged(() => Title);
                if (_selectedNewType != null)
                {
                    _selectedNewType.IsSelected = true;
                    _selectedNewType.ValidateTitle();
                }
            }
        }

        readonly List<NewTypeItem> _newTypes = new List<NewTypeItem>();

        readonly ObservableCollection<NewTypeItem> _singleCellTypes = new ObservableCollection<NewTypeItem>();
        readonly ObservableCollection<NewTypeItem> _tableTypes = new ObservableCollection<NewTypeItem>();

        public ObservableCollection<NewTypeItem> SingleCellTypes
        {
            get { return _singleCellTypes; }
        }

        public ObservableCollection<NewTypeItem> TableTypes
        {
            get { return _tableTypes; }
        }
        
        string _title;

        public string Title
        {
            get { return _title; }
            // Revalidates the selected item after each edit, so its TitleValidationError follows
            // the text.
            set
            {
                Set(() => Title, ref _title, value);
                if(SelectedNewType!=null)
                {
                    SelectedNewType.ValidateTitle();
                }
            }
        }

        IAtlasController Atlas { get; set; }

        List<NewTypeItem> NewTypes
        {
            get { return _newTypes; }
        }

        public System.Windows.Input.ICommand ActionCommand
        {
            get { return SelectCommand; }
        }

        public static NewOptionsViewModel Sample
        {
            get
            {

                try
                {
                    return new NewOptionsViewModel(null);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Trace: checking the lookup item calls here with (lookup, true). SelectedNewType becomes
        /// lookup, whose IsSelected setter calls back and returns at the guard, then the other five
        /// items are set false, each also returning at the guard. Unchecking any item outside the
        /// guard clears SelectedNewType.
        /// </summary>
        public void OnSelectionChanged(NewTypeItem selection,bool isSelected)
        {
            if (_isSelecting)
                return;
            _isSelecting = true;
            SelectedNewType = isSelected ? selection : null;

            
            foreach (var item in NewTypes.Where(item => item != selection))
            {
                item.IsSelected = false;
            }
            _isSelecting = false;
        }

        /// <summary>
        /// IDataErrorInfo hook for binding validation: only Title is checked, and only when an item
        /// is selected; WPF treats a returned null or empty string as no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName.Equals(GetPropertyName(() => Title)) && SelectedNewType!=null)
                {
                    return SelectedNewType.ValidateTitle();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a message that describes any current errors.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public string Error { get; private set; }

        public HelpViewModel Help { get; set; }
    }

    

    public class NewTypeItem : ViewModelBase
    {
        public NewTypeItem(NewObjectType newType,string label,NewOptionsViewModel callback)
        {
            Callback = callback;
            NextLabel = AtlasLabel.Instance.Next;
            NewType = newType;
            Label = label;
            TitleSubtext = AtlasLabel.Instance.AddATitleAboveYourPageElement;
        }


        NewOptionsViewModel Callback { get; set; }

        bool _isSelected;

        /// <summary>
        /// Notifies the owner even when the value is unchanged, because the result of Set is not
        /// checked.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                Set(()=>IsSelected,ref _isSelected,value);
                Callback.OnSelectionChanged(this,value);
            }
        }

        public string Label { get; set; }

        public NewObjectType NewType { get; set; }

        public bool IsTitleMandatory { get; set; }

        /// <summary>
        /// Reads the owner's Title; while IsTitleMandatory is false it yields an empty string. The
        /// result is stored so views can bind to the message and to IsTitleValidationError.
        /// </summary>
        public string ValidateTitle()
        {
            if (IsTitleMandatory && string.IsNullOrEmpty(Callback.Title))
            {
                TitleValidationError = "Title cannot be empty";
            }
            else
            {
                TitleValidationError = string.Empty;
            }

            return TitleValidationError;
        }

        string _titleValidationError;

        public string TitleValidationError
        {
            get { return _titleValidationError; }
            // IsTitleValidationError is derived from this value, so its change is raised here too.
            set
            {
                Set(()=>TitleValidationError,ref _titleValidationError,value);
                RaisePropertyChanged(()=>IsTitleValidationError);
            }
        }

        public bool IsTitleValidationError
        {
            get { return !string.IsNullOrEmpty(TitleValidationError); }
        }

        /// <summary>
        /// Same rule as ValidateTitle but without storing an error, so SelectCommand's CanExecute
        /// can query it freely.
        /// </summary>
        public bool IsValid
        {
            get { return !IsTitleMandatory || !string.IsNullOrEmpty(Callback.Title); }
        }

        public string TitleSubtext { get; set; }

        public string NextLabel { get; set; }
    }

    public class NewOptionsContainerViewModel:ViewModelBase,IUpdateListener
    {
        /// <summary>
        /// The handler is registered with an empty property name, so every property change of
        /// NewOptions raises NextLabel here. The weak event manager keeps NewOptions from holding
        /// this container alive.
        /// </summary>
        public NewOptionsContainerViewModel(INewOptionsCallback callback, Action<AtlasSnippet> loadSnippetAction)
        {
            Callback = callback;
            LoadSnippetAction = loadSnippetAction;
            NewOptions=new NewOptionsViewModel(callback);

            PropertyChangedEventManager.AddHandler(NewOptions,OnNewOptionsNextLabelChanged,String.Empty);
        }

        INewOptionsCallback Callback { get; set; }

        Action<AtlasSnippet> LoadSnippetAction { get; set; }

        public NewOptionsViewModel NewOptions { get; set; }

        void OnNewOptionsNextLabelChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(()=>NextLabel);
        }

        /// <summary>
        /// Tab 0 is the new-object tab; any other index is the snippet library, whose button reads
        /// Load.
        /// </summary>
        public string NextLabel
        {
            get { return ActiveTabIndex==0?NewOptions.NextLabel:"Load"; }
        }

        int _activeTabIndex;

        public int ActiveTabIndex
        {
            get
            {
                return _activeTabIndex;
            }
            // On an actual change every property is raised, refreshing NextLabel and Help. WPF is
            // also asked to requery CanExecute so NextCommand's state follows the tab.
            set
            {
                if (Set(() => ActiveTabIndex, ref _activeTabIndex, value))
                {
                    RaisePropertyChanged(String.Empty);
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// The title typed on the new-object tab is copied onto the snippet's first ClientQuery
        /// only when both exist and the title is non-empty; then the snippet goes to the load
        /// action.
        /// </summary>
        public void LoadSnippet(AtlasSnippet snippet)
        {
            var clientQuery = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
            if (clientQuery != null && !string.IsNullOrEmpty(NewOptions.Title))
            {
                clientQuery.ContentControlTitle = NewOptions.Title;
            }
            LoadSnippetAction(snippet);
        }

        /// <summary>
        /// Not set by the constructor; NextCommand and Help read it whenever the active tab is not
        /// 0.
        /// </summary>
        public SnippetsLibrary.SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }

        /// <summary>
        /// Dispatches both running and CanExecute to the active tab's command; a fresh command is
        /// built on each read.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                                            {
                                                try
                                                {
                                                    if (ActiveTabIndex == 0)
                                                    {
                                                        NewOptions.ActionCommand.Execute(null);
                                                    }
                                                    else
                                                    {
                                                        SnippetsLibrary.LoadSnippetCommand.Execute(null);
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    Callback.Atlas.View.ShowErrorMessage("Unable to continue",ex);
                                                }
                                            }, () => ActiveTabIndex == 0 ? NewOptions.ActionCommand.CanExecute(null) : SnippetsLibrary.LoadSnippetCommand.CanExecute(null));
            }
        }

        public static NewOptionsContainerViewModel Sample
        {
            get
            {
                try
                {
                    return new NewOptionsContainerViewModel(null, null);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
                
            }
        }

        /// <summary>
        /// Picks the help of the active tab and falls back to HelpViewModel.Empty when that tab has
        /// none.
        /// </summary>
        public HelpViewModel Help
        {
            get { return (ActiveTabIndex == 0 ? (IHelpSource)NewOptions : SnippetsLibrary).Help ?? HelpViewModel.Empty; }
        }

        /// <summary>
        /// Only the new-object tab is refreshed on update.
        /// </summary>
        public void Update()
        {
            NewOptions.Update();
        }
    }
}
