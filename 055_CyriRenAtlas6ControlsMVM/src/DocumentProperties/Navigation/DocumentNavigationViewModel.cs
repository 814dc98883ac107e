/*
 * Builds and keeps up to date a tree of document controls grouped by page, with filters for
 * entries that have an Atlas query and entries that do not. Update reloads the entries from
 * IControlNavigation, attaches query details from the add-in's query manager, regroups the entries
 * into PageItemViewModel objects and re-selects the control the document reports as selected.
 * Entries call back into this class to navigate, rename and delete, and each of those actions ends
 * with Update so the tree matches the document again. Changing a filter regroups the entries
 * already loaded without reloading them. SampleControlNavigation supplies the design-time Sample
 * through callbacks.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Linq;
using System.Windows;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Navigation
{
   public class DocumentNavigationViewModel : ViewModelBase, IUpdateListener, IHelpSource
   {
      public DocumentNavigationViewModel(IAtlasController atlas, IControlNavigation navigation)
      {
         this.Atlas = atlas;
         this.Navigation = navigation;

         this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.Properties.Usages);
      }

      /// <summary>
      /// Holds every loaded entry before filtering, while Pages holds only the entries the filters
      /// let through, so a filter change can rebuild from here.
      /// </summary>
      private List<ControlEntryViewModel> AllControls { get; set; } = new List<ControlEntryViewModel>();


      private ControlEntryViewModel _selectedControl;
      /// <summary>
      /// Stops Update from being entered again while it is running.
      /// </summary>
      private bool _isUpdating;
      private bool _isSelectingControl;
      private bool _IsConfirmBeforeDelete = true;
      /// <summary>
      /// Both filters start on, so every entry is shown until one of them is switched off.
      /// </summary>
      private bool _IsShowAtlasObjects = true;
      private bool _IsShowNonAtlasObjects = true;

      public IAtlasController Atlas { get; set; }

      private readonly ObservableCollection<PageItemViewModel> _pages = new ObservableCollection<PageItemViewModel>();

      public ObservableCollection<PageItemViewModel> Pages
      {
         get { return this._pages; }
      }

      public IControlNavigation Navigation { get; private set; }

      public RelayCommand RefreshCommand
      {
         get
         {
            return new RelayCommand(
               () =>
               {
                  this.Update();
               });
         }
      }

      public ControlEntryViewModel SelectedControl
      {
         get
         {
            return this._selectedControl;
         }
         set
         {
            this.Set(() => this.SelectedControl, ref this._selectedControl, value);
         }
      }

      public void Update()
      {
         // A nested call made while an update is running returns at once. The finally block clears
         // the flag even when a step throws.
         if (this._isUpdating)
         {
            return;
         }

         this._isUpdating = true;

         try
         {
            if (!this._isSelectingControl)
            {
               // The order matters: RebuildPages groups what ReloadControls loaded, and
               // MarkSelectedControl searches the rebuilt Pages.
               this.ReloadControls();
               this.RebuildPages();

               this.MarkSelectedControl();
            }
         }
         finally
         {
            this._isUpdating = false;
         }
      }

      private void ReloadControls()
      {
         this.AllControls.Clear();

         List<ControlEntryViewModel> list =
            this.Navigation.GetDocumentControls().Select(
               control =>
               {
                  return new ControlEntryViewModel(control, this);
               }).ToList();

         this.AllControls.AddRange(list);

         // Add query info
         if (this.Atlas?.AtlasAddIn?.DocumentQueryManager != null)
         {
            // This loop runs only when the query manager is reachable. Otherwise the query fields,
            // Description and IsAtlasObject keep their defaults, and every entry counts as
            // non-Atlas.
            foreach (ControlEntryViewModel controlEntryViewModel in list)
            {
               ClientQuery clientQuery = this.Atlas.AtlasAddIn.DocumentQueryManager.GetQuery(controlEntryViewModel.Control.Id);

               StringBuilder builder = new StringBuilder();
               // The description starts with the id and page, for example "AccountNum (Page 1)".
               // It gains a second line, "Table - Connection (Type)", only when a query exists.
               builder.AppendLine($"{controlEntryViewModel.Control.Id} ({controlEntryViewModel.Control.DocumentPage})");

               controlEntryViewModel.Query = clientQuery;

               if (clientQuery != null)
               {
                  controlEntryViewModel.IsAtlasObject = true;
                  // The connection and table both come from the first server query of the primary
                  // master query.
                  IServerQuery primaryQuery = clientQuery.UnionQuery.PrimaryMasterQuery.ServerQueries[0];
                  controlEntryViewModel.QueryType = GetQueryTypeLabel(clientQuery);
                  controlEntryViewModel.ConnectionName = primaryQuery.DataConnection.Name;
                  controlEntryViewModel.TableName = primaryQuery.PrimaryDataSource.Name;

                  builder.AppendLine($"{controlEntryViewModel.TableName} - {controlEntryViewModel.ConnectionName} ({controlEntryViewModel.QueryType})");
               }

               controlEntryViewModel.Description = builder.ToString();
            }
         }
      }

      private void MarkSelectedControl()
      {
         var currentSelection = this.Navigation.GetSelectedControl();

         if (currentSelection != null)
         {
            // Flattens the pages into page/control pairs, so a match also gives the page that must
            // be expanded.
            var selectedControl =
               this.Pages.SelectMany(
                  page =>
                  {
                     return page.Controls.Select(
                        control =>
                        {
                           return new { page, control };
                        });
                  }).FirstOrDefault(
                     pair =>
                     {
                        return pair.control.Control.IsEqual(currentSelection);
                     });

            // If the selected control is hidden by the filters or not found, nothing is changed.
            if (selectedControl != null)
            {
               selectedControl.page.IsExpanded = true;

               // Setting IsSelected reports to OnSelectedControl, which clears the previous
               // selection.
               selectedControl.control.IsSelected = true;
            }
         }
      }

      private void RebuildPages()
      {
         var allControls = this.AllControls;
         // Copies the pages before clearing them, so existing page objects, along with their
         // IsExpanded state, can be reused by title.
         var previousPages = this.Pages.ToList();
         this.Pages.Clear();

         // Since && binds tighter than ||, an entry passes if it is an Atlas object and those are
         // shown, or if it is not one and non-Atlas entries are shown. With both filters off, no
         // pages result. GroupBy keeps the pages in the order in which their first control
         // appears.
         var controlGroupedByPages = allControls
            .Where(c => this.IsShowAtlasObjects && c.IsAtlasObject || this.IsShowNonAtlasObjects && !c.IsAtlasObject)
            .GroupBy(
               c =>
               {
                  return c.Control.DocumentPage;
               }).Select(
               groupByPageTitle =>
               {
                  var pageTitle = groupByPageTitle.Key;

                  var page = previousPages.FirstOrDefault(item => item.Title.Equals(pageTitle))
                             ?? new PageItemViewModel {Title = groupByPageTitle.Key};

                  // Removing the reused page means each old page object is reused at most once.
                  // Pages left with no visible controls are dropped.
                  previousPages.Remove(page);

                  page.Controls = groupByPageTitle.ToList();

                  return page;
               });

         // The query is lazy and only runs here, after Pages has been cleared.
         foreach (var page in controlGroupedByPages)
         {
            this.Pages.Add(page);
         }
      }

      private static string GetQueryTypeLabel(ClientQuery query)
      {
         // The label stays empty when the presentation matches none of the kinds checked below.
         string strType = string.Empty;

         if (query.Presentation is ReportPresentation)
         {
            strType = ((ReportPresentation) query.Report).Type == ReportType.ReportList
               ? AtlasLabel.Instance.List
               : AtlasLabel.Instance.Summary;
         }
         else if (query.Presentation is PivotPresentation)
         {
            strType = AtlasLabel.Instance.Matrix;
         }
         else if (query.Presentation is CachePresentation)
         {
            strType = AtlasLabel.Instance.Cache;
         }
         else if (query.Presentation is LookupPresentation)
         {
            strType = AtlasLabel.Instance.SingleCellLookup;
         }
         else if (query.Presentation is FormulaPresentation)
         {
            strType = query.Formula.Type == FormulaType.Value
               ? AtlasLabel.Instance.SingleCellValue
               : AtlasLabel.Instance.SingleCellText;
         }
         else if (query.Presentation is ChartPresentation)
         {
            strType = "Chart";
         }

         return strType;
      }

      public void NavigateTo(ControlEntryViewModel control)
      {
         // Selects the control in the document, then refreshes. Failures are shown to the user
         // rather than thrown.
         try
         {
            this.Atlas.Core.SelectControl(control.Control);
            this.Update();
         }
         catch (Exception exc)
         {
            this.Atlas.View.ShowErrorMessage("Failed to navigate to control", exc);
         }
      }

      public void RenameControl(ControlEntry control, string newTitle)
      {
         try
         {
            this.Atlas.RenameControl(control.Id, newTitle);
            // Refreshes so the tree shows the new title.
            this.Update();
         }
         catch (Exception exc)
         {
            this.Atlas.View.ShowErrorMessage("Failed to rename control", exc);
         }
      }

      public void DeleteControl(ControlEntry control)
      {
         try
         {
            // Without confirmation the delete goes ahead; with confirmation, only a No answer
            // stops it.
            bool deleteAborted = false;

            if (this.IsConfirmBeforeDelete)
            {
               deleteAborted = this.Atlas.View.ShowMessage(
                  $"Are you sure you want to delete '{control.Id}'?",
                  "Confirm delete",
                  MessageBoxButton.YesNo,
                  MessageBoxImage.Question) == MessageBoxResult.No;
            }

            if (!deleteAborted)
            {
               this.Atlas.DeleteControl(control.Id);
               // Refreshes so the deleted control leaves the tree.
               this.Update();
            }
         }
         catch (Exception exc)
         {
            this.Atlas.View.ShowErrorMessage("Failed to delete control", exc);
         }
      }

      /// <summary>
      /// Design-time data built without a controller. Atlas is null, so ReloadControls skips the
      /// query info.
      /// </summary>
      public static DocumentNavigationViewModel Sample
      {
         get
         {
            try
            {
               SampleControlNavigation sampleNavigation = new SampleControlNavigation();

               sampleNavigation.GetDocumentControlsCallback = () => new List<ControlEntry>
               {
                  new ControlEntry("Page 1", "AccountNum"),
                  new ControlEntry("Page 1", "CurrencyCode"),
                  new ControlEntry("Page 1", "AmountMST"),
                  new ControlEntry("Page 2", "Coy"),
                  new ControlEntry("Page 2", "TransDate")
               };

               sampleNavigation.GetSelectedContentCallback = () => new ControlEntry("Page 1", "CurrencyCode");

               DocumentNavigationViewModel result = new DocumentNavigationViewModel(null, sampleNavigation);
               // Update groups the five controls into "Page 1" and "Page 2" and selects
               // "CurrencyCode", the selection reported by the callback.
               result.Update();
               // Pages[1] is "Page 2", and its Controls[1] is the "TransDate" entry, which
               // receives sample query details.
               result.Pages[1].Controls[1].IsAtlasObject = true;
               result.Pages[1].Controls[1].QueryType = "Report";
               result.Pages[1].Controls[1].TableName = "CustTrans";
               result.Pages[1].Controls[1].ConnectionName = "AX2012";

               // Selecting this entry makes OnSelectedControl deselect "CurrencyCode".
               result.Pages[1].Controls[1].IsSelected = true;

               return result;
            }
            catch (Exception exc)
            {
               // Rethrows with the inner exception's text in the message, so a failing design-time
               // sample shows its cause.
               throw new Exception($"Sample failed: {exc}");
            }
         }
      }

      public bool IsConfirmBeforeDelete
      {
         get { return this._IsConfirmBeforeDelete; }
         set { this.Set(() => this.IsConfirmBeforeDelete, ref this._IsConfirmBeforeDelete, value); }
      }

      public bool IsShowAtlasObjects
      {
         get
         {
            return this._IsShowAtlasObjects;
         }
         set
         {
            // Set returns true only on an actual change. In that case the loaded entries are
            // regrouped without reloading, and the selection is marked again.
            bool updated = this.Set(() => this.IsShowAtlasObjects, ref this._IsShowAtlasObjects, value);
            if (updated)
            {
               this.RebuildPages();
               this.MarkSelectedControl();
            }
         }
      }

      public bool IsShowNonAtlasObjects
      {
         get { return this._IsShowNonAtlasObjects; }
         set
         {
            bool updated = this.Set(() => this.IsShowNonAtlasObjects, ref this._IsShowNonAtlasObjects, value);
            if (updated)
            {
               this.RebuildPages();
               this.MarkSelectedControl();
            }
         }
      }

      public bool IsShowQueryType
      {
         get { return this._IsShowQueryType; }
         set { this.Set(() => this.IsShowQueryType, ref this._IsShowQueryType, value); }
      }

      private bool _IsShowQueryType = false;
      private bool _IsShowConnection;
      private bool _isShowTableName;

      public bool IsShowConnection
      {
         get { return this._IsShowConnection; }
         set { this.Set(() => this.IsShowConnection, ref this._IsShowConnection, value); }
      }

      public bool IsShowTableName
      {
         get { return this._isShowTableName; }
         set { this.Set(() => this.IsShowTableName, ref this._isShowTableName, value); }
      }


      public void OnSelectedControl(ControlEntryViewModel control)
      {
         // Keeps a single selection by clearing the earlier entry, whose false value does not call
         // back here.
         if (this.SelectedControl != null && this.SelectedControl != control)
         {
            SelectedControl.IsSelected = false;
         }

         this.SelectedControl = control;
      }

      public HelpViewModel Help { get; set; }

      public void DeleteQuery(ControlEntryViewModel control)
      {
         try
         {
            // Unlike DeleteControl, when confirmation is on the query is deleted only after an
            // explicit Yes.
            bool confirmDelete = true;

            if (this.IsConfirmBeforeDelete)
            {
               confirmDelete = this.Atlas.View.ShowMessage(
                  "The underlying Atlas query will be deleted.\r\nThis operation cannot be undone.\r\nProceed?",
                  "Confirm delete",
                  MessageBoxButton.YesNo,
                  MessageBoxImage.Question) == MessageBoxResult.Yes;
            }

            if (confirmDelete)
            {
               // Only entries that carry a query are deleted; for the others an info message is
               // shown instead.
               if (control != null && control.IsAtlasObject)
               {
                  this.Atlas.AtlasAddIn.DocumentQueryManager.DeleteQuery(control.Control.Id);
                  this.Atlas.View.ShowInfoMessage($"Query '{control.Control.Id}' deleted");
                  this.Update();
               }
               else
               {
                  this.Atlas.View.ShowInfoMessage($"'{control.Control.Id}' does not have a query.");
               }
            }
         }
         catch (Exception exc)
         {
            this.Atlas.ShowErrorMessage("Failed to delete query", exc);
         }
      }

      /// <summary>
      /// Serves as the can-execute test for each entry's DeleteQueryCommand.
      /// </summary>
      public bool CanDeleteQuery(ControlEntryViewModel control)
      {
         return control != null && control.IsAtlasObject;
      }
   }

   /// <summary>
   /// Test double for IControlNavigation whose methods forward to callbacks set by the caller; the
   /// name-based SelectControl does nothing.
   /// </summary>
   internal class SampleControlNavigation : IControlNavigation
   {
      public List<ControlEntry> GetDocumentControls()
      {
         return this.GetDocumentControlsCallback();
      }

      public void SelectControl(ControlEntry control)
      {
         this.SelectControlCallback(control);
      }

      public void SelectControl(string controlName)
      {
      }

      public ControlEntry GetSelectedControl()
      {
         return this.GetSelectedContentCallback();
      }

      public Func<List<ControlEntry>> GetDocumentControlsCallback { get; set; }

      public Action<ControlEntry> SelectControlCallback { get; set; }

      public Func<ControlEntry> GetSelectedContentCallback { get; set; }
   }
}
