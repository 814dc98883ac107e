/*
 * Sorts the data sources of an import list into three groups: tables to import, tables already in
 * an existing list (skipped), and tables with no matching entity (mismatched). The user then ticks
 * which tables to import. The first constructor puts every resolvable source into the import
 * group. The second skips any source whose name the existing list already holds. Each
 * ImportTableNode reports checkbox changes through IImportTableNodeCallback, which refreshes the
 * count that enables ImportCommand. That command passes the title and the ticked nodes to the
 * supplied delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;

using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SuggestionsManager
{
    public class ImportTablesViewModel : ViewModelBase, IImportTableNodeCallback, IHelpSource
    {
        private string _title;

        private readonly ObservableCollection<ImportTableNode> _tablesToBeImported = new ObservableCollection<ImportTableNode>();
        private readonly ObservableCollection<ImportTableNode> _skippedTables = new ObservableCollection<ImportTableNode>();
        private readonly ObservableCollection<ImportTableNode> _mismatchedTables = new ObservableCollection<ImportTableNode>();

        #region Constructor

        /// <summary>
        /// Looks up each data source by name on the given connection. IsNew is set and Help is
        /// created here, unlike in the other constructor.
        /// </summary>
        public ImportTablesViewModel(IAtlasController atlas, string connection, string title, AtlasDataSourceList importList, Action<string, IEnumerable<ImportTableNode>> importTables)
        {
            Atlas = atlas;
            Title = title;
            ImportTables = importTables;
            IsNew = true;

            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SuggestionList.ImportTables);
            foreach (var dataSource in importList.DataSources)
            {
                Entity entity;
                try
                {
                    // Any lookup failure is treated as "no such entity", so the source lands in
                    // MismatchedTables instead of stopping the whole list.
                    entity = Atlas.EntityByName(connection, dataSource.Name);
                }
                catch (Exception)
                {
                    entity = null;
                }

                // SystemLabel is null for unmatched sources, and DisplayLabel then falls through
                // to the user label or the name.
                var label = (entity != null) ? entity.GetLabel() : null;
                var node = new ImportTableNode(this)
                            {
                                Name = dataSource.Name,
                                UserLabel = dataSource.Label,
                                SystemLabel = label,
                                Type = dataSource.Type
                            };
                if (entity == null)
                {
                    MismatchedTables.Add(node);
                }
                else
                {
                    node.Entity = entity;
                    // The node must be in TablesToBeImported before it is ticked. The IsChecked
                    // setter calls OnTableChecked, which unticks any node not found in that
                    // collection.
                    TablesToBeImported.Add(node);
                    node.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Leaves Title unset, IsNew false and Help null. If the controller or either list is null,
        /// all three groups stay empty.
        /// </summary>
        public ImportTablesViewModel(IAtlasController atlas, AtlasDataSourceList existingList, AtlasDataSourceList importList, Action<string, IEnumerable<ImportTableNode>> importTables)
        {
            Atlas = atlas;
            ImportTables = importTables;

            if (Atlas != null && existingList != null && importList != null)
            {
                var connection = existingList.Connection;
                foreach (var dataSource in importList.DataSources)
                {
                    Entity entity;
                    try
                    {
                        entity = Atlas.EntityByName(connection, dataSource.Name);
                    }
                    catch (Exception)
                    {
                        entity = null;
                    }
                    var label = (entity != null) ? entity.GetLabel() : null;
                    var node = new ImportTableNode(this)
                                {
                                    Name = dataSource.Name,
                                    UserLabel = dataSource.Label,
                                    SystemLabel = label,
                                    Type = dataSource.Type
                                };
                    if (entity == null)
                    {
                        MismatchedTables.Add(node);
                    }
                    else
                    {
                        node.Entity = entity;
                        // Matching is by data source name only. A name already in the existing
                        // list is skipped and left unticked, even though its entity was found.
                        if (existingList.GetDataSourceEntry(dataSource.Name) != null)
                        {
                            SkippedTables.Add(node);
                        }
                        else
                        {
                            TablesToBeImported.Add(node);
                            node.IsChecked = true;
                        }
                    }
                }
            }
        }

        #endregion Constructor
        
        public RelayCommand BackCommand { get; set; }

        public ObservableCollection<ImportTableNode> TablesToBeImported
        {
            get { return _tablesToBeImported; }
        }

        public ObservableCollection<ImportTableNode> SkippedTables
        {
            get { return _skippedTables; }
        }

        public ObservableCollection<ImportTableNode> MismatchedTables
        {
            get { return _mismatchedTables; }
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public IAtlasController Atlas { get; set; }

        public static ImportTablesViewModel Sample
        {
            get
            {
                try
                {
                    return CreateSample();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Same as Sample except IsNew is true.
        /// </summary>
        public static ImportTablesViewModel SampleNew
        {
            get
            {
                try
                {
                    var sample = CreateSample();
                    sample.IsNew = true;
                    return sample;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        private static ImportTablesViewModel CreateSample()
        {
            // All arguments are null, so the constructor's guard leaves the three groups empty
            // before they are filled below.
            var vm = new ImportTablesViewModel(null, null, null, null);
            var arrTables = new[] { "CustTrans", "CustTable", "Currency", "CustGroup" };
            vm.TablesToBeImported.AddRange(arrTables.Select(name => new ImportTableNode(vm)
            {
                Name = name,
                IsChecked = true
            }));
            vm.SkippedTables.AddRange(arrTables.Select(name=>new ImportTableNode(vm)
            {
                Name = name,
            }));
            vm.MismatchedTables.AddRange(arrTables.Select(name => new ImportTableNode(vm)
            {
                Name = name,
            }));
            return vm;
        }

        public ApplicationState State
        {
            get { return Atlas.State; }
        }

        /// <summary>
        /// Counted afresh on each read. Bindings learn of changes only through the
        /// RaisePropertyChanged call in OnTableChecked.
        /// </summary>
        public int NumTablesToImport
        {
            get { return TablesToBeImported.Count(item => item.IsChecked);}
        }

        public RelayCommand ImportCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Only ticked nodes from the import group are passed; skipped and
                        // mismatched nodes never reach the delegate.
                        ImportTables(Title, TablesToBeImported.Where(node => node.IsChecked));
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to import tables", ex);
                    }
                }, () => NumTablesToImport > 0);
            }
        }

        public bool IsNew { get; set; }
        public Action<string, IEnumerable<ImportTableNode>> ImportTables { get; set; }

        #region Implementation of IImportTableNodeCallback

        /// <summary>
        /// For import nodes, an empty property name tells bindings that every property changed, so
        /// NumTablesToImport and the command state are re-read. Any other node is unticked again
        /// through SetIsChecked, which does not call back here and so cannot loop.
        /// </summary>
        public void OnTableChecked(ImportTableNode table)
        {
            if (TablesToBeImported.Contains(table))
            {
                RaisePropertyChanged(string.Empty);
            }
            else
            {
                table.SetIsChecked(false);
            }
        }

        #endregion

        #region Implementation of IHelpSource

        public HelpViewModel Help { get; set; }

        #endregion
    }

    public class ImportTableNode : ViewModelBase
    {
        private bool _isChecked;

        public string Name { get; set; }
        public string UserLabel { get; set; }
        public string SystemLabel { get; set; }

        /// <summary>
        /// Prefers the user label, then the entity label, then the name; whitespace-only labels
        /// count as missing. For example, UserLabel " " with SystemLabel "Customers" gives
        /// "Customers".
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(UserLabel)) return UserLabel;
                if (!string.IsNullOrWhiteSpace(SystemLabel)) return SystemLabel;
                return Name;
            }
        }

        public ImportTableNode(IImportTableNodeCallback callback)
        {
            Callback = callback;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            // The callback runs on every assignment, even when the value does not change.
            set
            {
                SetIsChecked(value);
                Callback.OnTableChecked(this);
            }
        }

        /// <summary>
        /// Updates the flag and raises the change notice without telling the callback.
        /// </summary>
        public void SetIsChecked(bool value)
        {
            Set(() => IsChecked, ref _isChecked, value);
        }

        public string Type { get; set; }

        public ApplicationState State
        {
            get { return Callback.State; }
        }

        private IImportTableNodeCallback Callback { get; set; }

        public Entity Entity { get; set; }

        /// <summary>
        /// Uses UserLabel, not DisplayLabel, so a source with no user label gives an entry with no
        /// label.
        /// </summary>
        public DataSourceEntry GenerateEntry()
        {
            return new DataSourceEntry(Name, UserLabel, Type, -1);
        }
    }

    /// <summary>
    /// Adds nothing to the base title prompt; it only forwards the title callback to the base
    /// constructor.
    /// </summary>
    public class NewSuggestionListViewModel : Panes.Builders.Common.NewTitlePromptViewModel
    {
        public NewSuggestionListViewModel(Action<string> setTitleCallback) : base(setTitleCallback)
        {
        }
    }
}
