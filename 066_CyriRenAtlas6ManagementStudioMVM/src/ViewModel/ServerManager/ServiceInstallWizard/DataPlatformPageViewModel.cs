/*
 * Backs the wizard page where the user picks a data platform for the new service. The list of
 * choices is built once from the shared DataPlatforms tables and sorted by display order.
 * Selecting a platform broadcasts it on the InstallServiceDataPlatformChanged token, and the base
 * page class handles that message by replacing the wizard's shared service config. Clearing the
 * selection nulls that config instead. The page is valid only once a platform is chosen.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.ServiceConfig;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard
{
    public class DataPlatformPageViewModel : ServiceInstallWizardPageViewModelBase
    {
        #region Private Members

        private Platform _dataPlatform;
        private List<Platform> _dataPlatforms;

        #endregion Private Members

        #region Constructor

        public DataPlatformPageViewModel(ServerTreeNodeViewModel serverViewModel, ServiceInstallWizardViewModel wizardVm)
            : base(serverViewModel, wizardVm)
        {
        }

        #endregion Constructor

        #region Data Platform Options and Events

        public Platform Platform
        {
            get { return _dataPlatform; }
            set
            {
                // Assigning the same instance again does nothing, so no message is resent and the
                // current config is not replaced.
                if (_dataPlatform != value)
                {
                    _dataPlatform = value;
                    if (_dataPlatform != null)
                    {
                        MessengerInstance.Send<CyriRen.Atlas6.Common.PCL.DataPlatform>(_dataPlatform.DataPlatform, 
                            CyriRen.Atlas6.ManagementStudio.MVM.Constants.MessageToken.InstallServiceDataPlatformChanged);
                    }
                    else
                    {
                        // No message is sent on this path; the shared config is simply dropped,
                        // and pages reading it then see null.
                        ServiceConfig = null;
                    }
                    // Only DataPlatformIcon is raised; Platform itself is not announced here.
                    RaisePropertyChanged(() => DataPlatformIcon);
                }
            }
        }

        public List<Platform> DataPlatforms
        {
            get
            {
                // The list is built on first read and cached. After Cleanup clears it the field
                // stays non-null, so later reads return the empty list instead of reloading.
                return _dataPlatforms ?? (_dataPlatforms = DataPatformsLoad);
            }
        }

        private List<Platform> DataPatformsLoad
        {
            get
            {
                // Platforms missing from DisplayOrder get DisplayOrder.Count as their sort key.
                // OrderBy is stable, so platforms with equal keys keep their DataPlatformDisplay
                // order.
                var selection =
                    CyriRen.Atlas6.Common.DataPlatforms.DataPlatformDisplay.Select(dataPlatform => new Platform
                    {
                        DataPlatform = dataPlatform,
                        Label = CyriRen.Atlas6.Common.DataPlatforms.DataPlatformTitle[dataPlatform],
                        Icon = GetDataPlatformIcon(dataPlatform),
                        Description = CyriRen.Atlas6.Common.DataPlatforms.DataPlatformDescription[dataPlatform]
                    }).OrderBy(dp => CyriRen.Atlas6.Common.DataPlatforms.DisplayOrder.ContainsKey(dp.DataPlatform) ?
                        CyriRen.Atlas6.Common.DataPlatforms.DisplayOrder[dp.DataPlatform] : CyriRen.Atlas6.Common.DataPlatforms.DisplayOrder.Count);
                return selection.ToList();
            }
        }

        public ImageSource DataPlatformIcon
        {
            get
            {
                if (_dataPlatform == null)
                {
                    return null;
                }
                return GetDataPlatformIcon(_dataPlatform.DataPlatform);
            }
        }


        public DataPlatformPageViewModel ViewModel { get { return this; } }

        #endregion Data Platform Options and Events

        public override string DisplayName
        {
            get {return "Data Platform ";}
        }

        #region IsValid and Cleanup
        public override bool IsValid()
        {
            return _dataPlatform != null;
        }
        public override void Cleanup()
        {
            if (_dataPlatforms != null)
            {
                _dataPlatforms.Clear();
            }
            base.Cleanup();
        }
        #endregion
    }
}
