/*
 * Wraps one document control for the navigation tree. It holds the control's selection, edit-mode
 * and query details, and turns each user action (navigate, rename, delete control, delete query)
 * into a call on the owning DocumentNavigationViewModel. Selecting an entry reports back to that
 * parent, which clears the previous entry so only one stays selected. The query fields are filled
 * in by the parent while it reloads controls.
 */
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Navigation
{
   public class ControlEntryViewModel : ItemBaseViewModel
   {
      private bool _isInEditMode;
      private bool _isSelected;
      private bool _IsAtlasObject;
      private string _description;

      public ControlEntryViewModel(ControlEntry control, DocumentNavigationViewModel parentHost)
      {
         this.ParentHost = parentHost;

         this.Control = control;
      }

      public bool IsAtlasObject
      {
         get { return this._IsAtlasObject; }
         set { this.Set(() => this.IsAtlasObject, ref this._IsAtlasObject, value); }
      }

      public ControlEntry Control { get; private set; }

      public bool IsInEditMode
      {
         get
         {
            return this._isInEditMode;
         }
         set
         {
            this.Set(() => this.IsInEditMode, ref this._isInEditMode, value);
         }
      }

      public bool IsSelected
      {
         get
         {
            return this._isSelected;
         }
         set
         {
            // Change notification goes out first. Only a true value is reported to the parent, and
            // when the parent then sets the old entry to false, that entry does not report again.
            this.Set(() => this.IsSelected, ref this._isSelected, value);

            if (value)
            {
               this.ParentHost.OnSelectedControl(this);
            }
         }
      }

      public RelayCommand NavigateToCommand
      {
         get
         {
            // Each read of this property builds a new command bound to this entry.
            return new RelayCommand(() => { this.ParentHost.NavigateTo(this); });
         }
      }

      public DocumentNavigationViewModel ParentHost { get; private set; }

      public RelayCommand SetEditModeCommand
      {
         get
         {
            return new RelayCommand(() => this.IsInEditMode = true);
         }
      }

      public RelayCommand<string> SetTitleCommand
      {
         get
         {
            return new RelayCommand<string>(title => { this.ParentHost.RenameControl(this.Control, title); });
         }
      }

      public RelayCommand DeleteCommand
      {
         get
         {
            // The delete runs only while the controller's state says control deletion is
            // supported; that check is the command's can-execute test.
            return new RelayCommand(
               () => this.ParentHost.DeleteControl(this.Control),
               () => this.ParentHost.Atlas.State.IsDeleteControlSupported);
         }
      }

      public RelayCommand DeleteQueryCommand
      {
         get
         {
            // CanDeleteQuery makes this command available only for entries marked as Atlas
            // objects.
            return new RelayCommand(
               () => this.ParentHost.DeleteQuery(this),
               () => this.ParentHost.CanDeleteQuery(this));
         }
      }


      /// <summary>
      /// These are plain properties with no change notification. The parent sets them on fresh
      /// entries in ReloadControls, before the pages are built.
      /// </summary>
      public string QueryType { get; set; }

      public string ConnectionName { get; set; }

      public string TableName { get; set; }

      public CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ClientQuery Query { get; set; }

      public string Description
      {
         get { return this._description; }
         set { this.Set(() => this.Description, ref this._description, value); }
      }
   }
}
