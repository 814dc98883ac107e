/*
 * Holds host-specific feature flags, licence-driven permissions and the current query selection
 * for the view layer, as an MVVM Light view model. Initialize stores the host type, resets the
 * flags to defaults and then overrides some of them for that host. RestrictAddInRibbon reads the
 * stored host type to disable ribbon buttons, so it needs Initialize to have run first.
 * LoadLicense and Initialize both write CanCreateCache, so whichever runs last decides its value.
 * Only the properties with backing fields raise property-change notifications, and the two
 * settings also call OnChanged.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ApplicationState : ViewModelBase
    {
        /// <summary>
        /// Callback signature for OnChanged; it receives this instance so the listener can read
        /// every current setting at once.
        /// </summary>
        public delegate void ApplicationStateChangedDelegate(ApplicationState state);

        /// <summary>
        /// Invoked synchronously after IsKeepCacheIfExists or IsShowSystemNames actually changes;
        /// null means nobody listens.
        /// </summary>
        public ApplicationStateChangedDelegate OnChanged { get; set; }

        private bool _isKeepCacheIfExists;
        public bool IsKeepCacheIfExists
        {
            get
            {
                return _isKeepCacheIfExists;
            }
            set
            {
                // Set returns false when the new value equals the stored one, so assigning the
                // same value raises neither PropertyChanged nor OnChanged.
                if (Set(() => IsKeepCacheIfExists, ref _isKeepCacheIfExists, value))
                {
                    OnChanged?.Invoke(this);
                }
            }
        }

        private bool _isShowSystemNames;

        public bool IsShowSystemNames
        {
            get
            {
                return _isShowSystemNames;
            }
            set
            {
                if (Set(() => IsShowSystemNames, ref _isShowSystemNames, value))
                {
                    OnChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Plain auto-properties from here on raise no PropertyChanged, so bound views see changes
        /// to them only when they re-read them.
        /// </summary>
        public bool IsManagedColumnSupported { get; set; }
        public bool IsBalanceStyleFormatOptions { get; set; }
        public bool IsOutputColumnFormatSupported { get; set; }
        public bool IsMatrixSideColumnFormatSupported { get; set; }
        public bool IsMatrixValueColumnFormatSupported { get; set; }
        public bool IsUseFormulaAddDrillDown { get; set; }
        public bool IsExcel { get; set; }
        public bool IsStyleInspectorChartsSupported { get; set; }
        /// <summary>
        /// Unlike most flags, the three formula option flags are not reset in Initialize's
        /// defaults, only in some host cases, so the FifthClient case leaves whatever they held
        /// before (false if never set).
        /// </summary>
        public bool IsFormulaManualRefreshOptionsSupported { get; set; }
        public bool IsFormulaMetadataOptionsSupported { get; set; }
        public bool IsFormulaRefreshOnDocumentOpenOptionsSupported { get; set; }

        public bool IsReportRetainFullFormattingSupported { get; set; }

        private ClientQuery _queryInSelection;
        public ClientQuery QueryInSelection
        {
            get
            {
                return _queryInSelection;
            }
            set
            {
                Set(()=>QueryInSelection, ref _queryInSelection,value);
                // IsQuerySelected is derived from QueryInSelection and has no setter, so its
                // notification is raised here by hand, even when Set reported no change.
                RaisePropertyChanged(()=>IsQuerySelected);
            }
        }
        public bool IsQuerySelected
        {
            get
            {
                // True for any non-null query; clearing the selection with null flips it to false.
                return QueryInSelection!=null;
            }
        }

        public FilterCriteriaState UnresolvedFilterState { get; set; }

        public bool IsSparkLineReportSupported { get; set; }

        public bool CanCreateLookup { get; set; }
        public bool CanCreateField { get; set; }
        public bool CanCreateCache { get; set; }

        /// <summary>
        /// Set only by Initialize; until then it holds the enum's default value, which
        /// RestrictAddInRibbon would read.
        /// </summary>
        private HostAppType HostAppType { get; set; }
        public void Initialize(HostAppType hostApplicationType)
        {
            // Defaults are written first and host cases override only what differs; e.g. Excel:
            // IsOutputColumnFormatSupported is set true here, then false in the Excel case.
            HostAppType = hostApplicationType;
            IsOutputColumnFormatSupported = true;
            IsMatrixSideColumnFormatSupported = true;
            IsMatrixValueColumnFormatSupported = true;
            IsStyleInspectorChartsSupported = false;
            IsUseFormulaAddDrillDown = false;
            UnresolvedFilterState = FilterCriteriaState.Warning;
            IsSparkLineReportSupported = false;
            IsDeleteControlSupported = false;
            IsManagedColumnSupported = false;
            CanCreateLookup = true;
            CanCreateField = true;
            CanCreateCache = true;
            IsBalanceStyleFormatOptions = true;
            IsReportRetainFullFormattingSupported = false;
            IsExcel = false;

            // An unknown host throws only after the host type and defaults above have already been
            // stored.
            switch (hostApplicationType)
            {
                case HostAppType.Excel:
                    IsExcel = true;
                    IsManagedColumnSupported = true;
                    IsFormulaManualRefreshOptionsSupported = false;
                    IsFormulaRefreshOnDocumentOpenOptionsSupported = false;
                    IsFormulaMetadataOptionsSupported = false;
                    IsBalanceStyleFormatOptions = false;
                    IsOutputColumnFormatSupported = false;
                    IsReportRetainFullFormattingSupported = true;
                    IsMatrixSideColumnFormatSupported = false;
                    IsMatrixValueColumnFormatSupported = false;
                    IsUseFormulaAddDrillDown = true;
                    IsDeleteControlSupported = true;
                    break;
                case HostAppType.Word:
                    IsFormulaManualRefreshOptionsSupported = true;
                    IsFormulaRefreshOnDocumentOpenOptionsSupported = true;
                    IsFormulaMetadataOptionsSupported = true;
                    IsDeleteControlSupported = true;
                    break;
                case HostAppType.Powerpoint:
                    IsFormulaManualRefreshOptionsSupported = true;
                    IsFormulaRefreshOnDocumentOpenOptionsSupported = true;
                    IsFormulaMetadataOptionsSupported = true;
                    break;
                case HostAppType.HTML:
                    IsFormulaManualRefreshOptionsSupported = false;
                    IsFormulaRefreshOnDocumentOpenOptionsSupported = false;
                    IsFormulaMetadataOptionsSupported = true;
                    // For HTML an unresolved filter counts as an error rather than the default
                    // warning, and creating lookups, fields or caches is turned off.
                    UnresolvedFilterState = FilterCriteriaState.Error;
                    CanCreateLookup = false;
                    CanCreateField = false;
                    CanCreateCache = false;
                    break;
                case HostAppType.SpreadsheetGear:
                    IsFormulaManualRefreshOptionsSupported = true;
                    IsFormulaRefreshOnDocumentOpenOptionsSupported = true;
                    IsFormulaMetadataOptionsSupported = true;
                    IsStyleInspectorChartsSupported = true;
                    IsSparkLineReportSupported = true;
                    break;
                // The desktop client's own host (CyriRen.Atlas6.DesktopClient.MVM, 060) keeps the
                // defaults above.
                case HostAppType.FifthClient:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();

            }
        }

        public bool CanInteractWithContents { get; set; }
        public bool CanAddDrillDown { get; set; }
        public bool CanAddUpload { get; set; }
        public bool IsDeleteControlSupported { get; set; }

        public bool IsUploadLicensed { get; set; }
        public void RestrictAddInRibbon(IAddInRibbon ribbon)
        {
            // Only HTML disables buttons; other hosts leave the ribbon as it is, and nothing here
            // ever re-enables a button.
            switch (HostAppType)
            {
                case HostAppType.HTML:
                    ribbon.DataInspector.IsEnabled = false;
                    ribbon.FilterInspector.IsEnabled = false;
                    ribbon.StyleInspector.IsEnabled = false;
                    ribbon.CacheList.IsEnabled = false;
                    ribbon.Parameters.IsEnabled = false;
                    ribbon.DrillDown.IsEnabled = false;
                    ribbon.Navigation.IsEnabled = false;
                    ribbon.Refresh.IsEnabled = false;
                    ribbon.RefreshAll.IsEnabled = false;
                    ribbon.RefreshSelection.IsEnabled = false;
                    ribbon.Upload.IsEnabled = false;
                    break;
            }
        }

        public void LoadLicense(LicTypeAccessVisibility capabilities,bool isUploadLicensed)
        {
            // The chained assignment gives all four permissions the designer capability.
            // CanCreateCache is also set by Initialize, so calling LoadLicense afterwards can turn
            // it back on for HTML when the licence is a designer one.
            CanCreateCache
                = CanAddDrillDown
                    = CanAddUpload
                        = CanInteractWithContents = capabilities.IsDesigner;

            // Stored separately from CanAddUpload, which depends only on the designer capability.
            IsUploadLicensed = isUploadLicensed;
        }
    }
}
