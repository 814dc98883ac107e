namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
   /// <summary>
   /// <para>
   /// Use the <strong>ViewModelLocator</strong> to access all <strong>ViewModels</strong> in your project.
   /// The entire application shares the locator
   /// </para>
   /// </summary>
   public class ViewModelLocator
   {
       /// <summary>
       /// Guards only the main view model; the other shared view models are created and cleared
       /// without this lock.
       /// </summary>
       private static readonly object s_lockObj= new object();
       /// <summary>
       /// Creates the main view model eagerly, so any locator instance built from XAML resources
       /// makes it exist before the first binding.
       /// </summary>
       public ViewModelLocator()
       {
           CreateMain();
       }

       /* Description: A reference to the MainViewModel class. */
       private static MainViewModel _main;
       public static MainViewModel MainStatic
       {
           get
           {
               // Checking and creating under one lock means concurrent first reads get the same
               // instance; CreateMain takes the same lock again, which is allowed because Monitor
               // locks are reentrant.
               lock (s_lockObj)
               {
                   if (_main == null)
                   {
                       CreateMain();
                   }
               }
               // Read outside the lock, so a ClearMain on another thread can make this return
               // null.
               return _main;
           }
       }

       /// <summary>
       /// The instance property only forwards to the static one, so every locator instance hands
       /// out the same shared view model.
       /// </summary>
       public MainViewModel Main
       {
           get
           {
               return MainStatic;
           }
       }

       /// <summary>
       /// Provides a deterministic way to delete the main property.
       /// </summary>
       public static void ClearMain()
       {
           // Throws if the main view model was never created or was already cleared, because
           // Cleanup is called before the null assignment.
           lock (s_lockObj)
           {
               _main.Cleanup();
               _main = null;
           }
       }

       /// <summary>
       /// Provides a deterministic way to create the mainproperty.
       /// </summary>
       public static void CreateMain()
       {
           lock (s_lockObj)
           {
               if (_main == null)
               {
                   _main = new MainViewModel();
               }
           }
       }

       /* Description: A reference to the ServerManagerTreeViewModel class. */
       private static ServerManager.ServerManagerTreeViewModel _serverManagerViewModel;
       /// <summary>
       /// Lazily created on first read. There is no lock, so two threads reading at the same moment
       /// may each construct an instance.
       /// </summary>
       public static ServerManager.ServerManagerTreeViewModel ServerManagerTreeViewModelStatic
       {
           get
           {
               if (_serverManagerViewModel == null)
               {
                   CreateServerManagerTreeViewModel();
               }
               return _serverManagerViewModel;
           }
       }

       public ServerManager.ServerManagerTreeViewModel ServerManagerTreeViewModel
       {
           get
           {
               return ServerManagerTreeViewModelStatic;
           }
       }

       /// <summary>
       /// Provides a deterministic way to delete the serverManagerTreeViewModel property.
       /// </summary>
       public static void ClearServerManagerTreeViewModel()
       {
           // Throws if called while nothing exists; Cleanup below checks for null before calling
           // this.
           _serverManagerViewModel.Cleanup();
           _serverManagerViewModel = null;
       }

       /// <summary>
       /// Provides a deterministic way to create the serverManagerTreeViewModel property.
       /// </summary>
       public static void CreateServerManagerTreeViewModel()
       {
           if (_serverManagerViewModel == null)
           {
               _serverManagerViewModel = new ServerManager.ServerManagerTreeViewModel();
           }
       }

       /* Description: A reference to the AdditionalPropertiesViewModel class. */
       private static AdditionalProperties.AdditionalPropertiesViewModel _additionalPropertiesViewModel;
       public static AdditionalProperties.AdditionalPropertiesViewModel AdditionalPropertiesViewModelStatic
       {
           get
           {
               if (_additionalPropertiesViewModel == null)
               {
                   CreateAdditionalPropertiesViewModel();
               }
               return _additionalPropertiesViewModel;
           }
       }

       public AdditionalProperties.AdditionalPropertiesViewModel AdditionalPropertiesViewModel
       {
           get
           {
               return AdditionalPropertiesViewModelStatic;
           }
       }

       /// <summary>
       /// Provides a deterministic way to delete the additionalPropertiesViewModel property.
       /// </summary>
       public static void ClearAdditionalPropertiesViewModel()
       {
           _additionalPropertiesViewModel.Cleanup();
           _additionalPropertiesViewModel = null;
       }

       /// <summary>
       /// Provides a deterministic way to create the additionalPropertiesViewModel property.
       /// </summary>
       public static void CreateAdditionalPropertiesViewModel()
       {
           if (_additionalPropertiesViewModel == null)
           {
               _additionalPropertiesViewModel = new AdditionalProperties.AdditionalPropertiesViewModel();
           }
       }


       /* Description: A reference to the BlankViewModel class. */
       private static AdditionalProperties.BlankViewModel _blankViewModel;
       public static AdditionalProperties.BlankViewModel BlankViewModelStatic
       {
           get
           {
               if (_blankViewModel == null)
               {
                   CreateBlankViewModel();
               }
               return _blankViewModel;
           }
       }

       public AdditionalProperties.BlankViewModel BlankViewModel
       {
           get
           {
               return BlankViewModelStatic;
           }
       }
       /// <summary>
       /// Provides a deterministic way to delete the blankViewModel property.
       /// </summary>
       public static void ClearBlankViewModel()
       {
           _blankViewModel.Cleanup();
           _blankViewModel = null;
       }

       /// <summary>
       /// Provides a deterministic way to create the blankViewModel property.
       /// </summary>
       public static void CreateBlankViewModel()
       {
           if (_blankViewModel == null)
           {
               _blankViewModel = new AdditionalProperties.BlankViewModel();
           }
       }

       /* Description: A reference to the ConnectionDetailsViewModel class. */
       private static AdditionalProperties.ConnectionDetailsViewModel _connectionDetailsViewModel;
       public static AdditionalProperties.ConnectionDetailsViewModel ConnectionDetailsViewModelStatic
       {
           get
           {
               if (_connectionDetailsViewModel == null)
               {
                   CreateConnectionDetailsViewModel();
               }
               return _connectionDetailsViewModel;
           }
       }

       public AdditionalProperties.ConnectionDetailsViewModel ConnectionDetailsViewModel
       {
           get
           {
               return ConnectionDetailsViewModelStatic;
           }
       }
       /// <summary>
       /// Provides a deterministic way to delete the ConnectionDetailsViewModel property.
       /// </summary>
       public static void ClearConnectionDetailsViewModel()
       {
           _connectionDetailsViewModel.Cleanup();
           _connectionDetailsViewModel = null;
       }

       /// <summary>
       /// Provides a deterministic way to create the ConnectionDetailsViewModel property.
       /// </summary>
       public static void CreateConnectionDetailsViewModel()
       {
           if (_connectionDetailsViewModel == null)
           {
               // Each new instance gets a fresh, empty ConnectionDetails model rather than one
               // loaded elsewhere.
               _connectionDetailsViewModel = new AdditionalProperties.ConnectionDetailsViewModel(new ManagementStudio.MVM.Model.LicenseManagement.ConnectionDetails());
           }
       }

       /* Description: A reference to the ProgressDialogViewModel class. */

       private static ProgressDialogViewModel _progressDialogViewModel;

       public static ProgressDialogViewModel ProgressDialogViewModelStatic
       {
           get
           {
               if (_progressDialogViewModel == null)
               {
                   CreateProgressDialogViewModel();
               }
               return _progressDialogViewModel;
           }
       }

       public ProgressDialogViewModel ProgressDialogViewModel
       {
           get
           {
               return ProgressDialogViewModelStatic;
           }
       }
       /// <summary>
       /// Provides a deterministic way to delete the ProgressDialogViewModel property.
       /// </summary>
       public static void ClearProgressDialogViewModel()
       {
           _progressDialogViewModel.Cleanup();
           _progressDialogViewModel = null;
       }

       /// <summary>
       /// Provides a deterministic way to create the ProgressDialogViewModel property.
       /// </summary>
       public static void CreateProgressDialogViewModel()
       {
           if (_progressDialogViewModel == null)
           {
               _progressDialogViewModel = new ProgressDialogViewModel();
           }
       }


       /// <summary>
       /// Cleans up all the resources.
       /// </summary>
       public static void Cleanup()
       {
           // Called without a null check, unlike the others, so Cleanup throws if ClearMain has
           // already run since the last creation.
           ClearMain();

           // Clear the public ViewModels
           if (_serverManagerViewModel != null)
           {
               ClearServerManagerTreeViewModel();
           }

           if (_additionalPropertiesViewModel != null)
           {
               ClearAdditionalPropertiesViewModel();
           }

           if (_blankViewModel != null)
           {
               ClearBlankViewModel();
           }

           if (_progressDialogViewModel != null)
           {
               ClearProgressDialogViewModel();
           }

           if(_connectionDetailsViewModel != null)
           {
               ClearConnectionDetailsViewModel();
           }
       }
   }
}
