/*
 * Edits HubSpot service settings. Every property reads and writes the wrapped
 * IServiceConfigHubSpot directly and raises change notifications for bound views. The daily
 * refresh time is stored as one "hour:minute" string, and the view model also exposes it as
 * separate hour and minute parts. Those parts are parsed lazily from the string and cached in two
 * fields that must stay in step with it. IDataErrorInfo checks that ApiKey and PortalId are set
 * together, and that hour and minute are set together.
 */
using System;
using System.ComponentModel;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServiceConfig
{
    public class ServiceConfigHubSpotViewModel : ServiceConfigViewModel, IServiceConfigHubSpotViewModel, IDataErrorInfo
	{
	    /// <summary>
	    /// Caches of the hour and minute parts; setting DailyRefreshTime to a time other than the
	    /// one they make up clears them so they are read again from the config.
	    /// </summary>
	    private string _dailyRefreshHour;
	    private string _dailyRefreshMinute;

	    /// <summary>
	    /// Holds the message from the most recent indexer call, which Error returns.
	    /// </summary>
	    private string validationMessgae = string.Empty;

        public ServiceConfigHubSpotViewModel(IServiceConfigHubSpot serviceConfig, ServiceViewModel serviceViewModel = null)
            : base(serviceConfig, serviceViewModel)
		{
			ServiceConfig = serviceConfig;
		}

		public IServiceConfigHubSpot ServiceConfig { get; private set; }

		/// <summary>
		/// Each read builds a new HubSpotService from the current values, so changes made later are
		/// not reflected in an earlier result.
		/// </summary>
		public override Service Service
		{
			get
			{
			    return new HubSpotService
                {
                    ApiKey = ApiKey,
                    PortalId = PortalId,
                    DailyRefreshTime = DailyRefreshTime,
                    LastRefreshTime = LastRefreshTime,
                    IncrementalRefreshPeriod = IncrementalRefreshPeriod,
                    ForceDataRefresh = ForceDataRefresh
			    };
			}
		}

        public string DailyRefreshTime
	    {
	        get
	        {
	            return this.ServiceConfig.DailyRefreshTime;
	        }
	        set
	        {
	            this.ServiceConfig.DailyRefreshTime = value;
                // The hour and minute setters write the time their parts make up, which keeps the
                // caches; any other time clears them.
                if (value != $"{_dailyRefreshHour}:{_dailyRefreshMinute}")
                {
                    _dailyRefreshHour = null;
                    _dailyRefreshMinute = null;
                }
                // Hour and minute are raised too, so bindings re-read them.
                this.RaisePropertyChanged(() => this.DailyRefreshTime);
                this.RaisePropertyChanged(() => this.DailyRefreshHour);
                this.RaisePropertyChanged(() => this.DailyRefreshMinute);
            }
	    }

        public string DailyRefreshHour
	    {
	        get
	        {
	            // The cache is filled only when it is null or empty and the stored time has a
	            // colon. Without a colon, the cached value, possibly null, is returned.
	            if (string.IsNullOrEmpty(_dailyRefreshHour) && !string.IsNullOrEmpty(this.ServiceConfig.DailyRefreshTime)
	                && this.ServiceConfig.DailyRefreshTime.Contains(":"))
	            {
	                // For "07:30", this takes the text before the colon, "07", as stored and
	                // without padding.
	                _dailyRefreshHour = this.ServiceConfig.DailyRefreshTime.Substring(0, this.ServiceConfig.DailyRefreshTime.IndexOf(':'));
	            }

	            return _dailyRefreshHour;
	        }
	        set
	        {
                int hour;
                // For example, "7" parses to 7 and is cached as "07". An invalid value such as
                // "25" or "ab" takes the else branch.
                if (ValidateHour(value, out hour))
                {
                    _dailyRefreshHour = hour.ToString("00");

                    // A missing minute is set to "00" first, so a valid hour always yields a full
                    // time, for example "07:00".
                    if (string.IsNullOrEmpty(_dailyRefreshMinute))
                    {
                        this.DailyRefreshMinute = "00";
                    }

                    // This matches the cached parts, so the DailyRefreshTime setter keeps them.
                    this.DailyRefreshTime = $"{this.DailyRefreshHour}:{this.DailyRefreshMinute}";
                    this.RaisePropertyChanged(() => this.DailyRefreshHour);
                }
                else
                {
                    // An empty cache together with ":30" keeps the stored time matching the
                    // caches, so the getter reads "" back from the empty text before the colon.
                    _dailyRefreshHour = string.Empty;
                    this.DailyRefreshTime = $":{_dailyRefreshMinute}";
                }
	        }
	    }

        public string DailyRefreshMinute
	    {
	        get
	        {
	            if (string.IsNullOrEmpty(_dailyRefreshMinute) && !string.IsNullOrEmpty(this.ServiceConfig.DailyRefreshTime)
	                && this.ServiceConfig.DailyRefreshTime.Contains(":"))
	            {
	                // For "07:30" this yields "30": all text after the first colon.
	                _dailyRefreshMinute = this.ServiceConfig.DailyRefreshTime.Substring(this.ServiceConfig.DailyRefreshTime.IndexOf(':') + 1);
	            }

	            return _dailyRefreshMinute;
	        }
	        set
	        {
                int minute;
                if (ValidateMinute(value, out minute))
                {
                    _dailyRefreshMinute = minute.ToString("00");

                    // Mirrors the hour setter: a missing hour becomes "00", so setting minute "5"
                    // alone gives "00:05".
                    if (string.IsNullOrEmpty(_dailyRefreshHour))
                    {
                        this.DailyRefreshHour = "00";
                    }

                    this.DailyRefreshTime = $"{this.DailyRefreshHour}:{this._dailyRefreshMinute}";
                    this.RaisePropertyChanged(() => this.DailyRefreshMinute);
                }
                else
                {
                    // The stored time becomes, for example, "07:", which still matches the caches,
                    // so the hour is kept.
                    _dailyRefreshMinute = string.Empty;
                    this.DailyRefreshTime = $"{_dailyRefreshHour}:";
                }
            }
	    }

	    private bool ValidateMinute(string value, out int minute)
	    {
	        // Accepts 0 to 59. Text such as "5" passes and is later padded to "05".
	        return int.TryParse(value, out minute) && minute >= 0 && minute < 60;
	    }

	    private bool ValidateHour(string value, out int hour)
	    {
	        return int.TryParse(value, out hour) && hour >= 0 && hour < 24;
	    }

	    /// <summary>
	    /// Copies the base fields first, then each HubSpot field through its setter, so change
	    /// notifications are raised for each one.
	    /// </summary>
	    public void AssignFrom(IServiceConfigHubSpotViewModel assignFrom)
		{
			base.AssignFrom(assignFrom);
	        ApiKey = assignFrom.ApiKey;
	        PortalId = assignFrom.PortalId;
	        // Going through the setter drops cached parts that differ from the copied time, so
	        // they are parsed again from it.
	        DailyRefreshTime = assignFrom.DailyRefreshTime;
	        LastRefreshTime = assignFrom.LastRefreshTime;
	        LastRefreshDuration = assignFrom.LastRefreshDuration;
	        IncrementalRefreshPeriod = assignFrom.IncrementalRefreshPeriod;
	        ForceDataRefresh = assignFrom.ForceDataRefresh;
		}

	    public override bool IsServiceDetailsValid
	    {
	        get
	        {
	            // Both key fields are required. The hour and minute must be both filled or both
	            // blank, so hour "07" with a blank minute is invalid.
	            return !string.IsNullOrWhiteSpace(ApiKey)
                       && !string.IsNullOrWhiteSpace(PortalId)
                       && ((!string.IsNullOrWhiteSpace(DailyRefreshHour) && !string.IsNullOrWhiteSpace(DailyRefreshMinute))
                           || (string.IsNullOrWhiteSpace(DailyRefreshHour) && string.IsNullOrWhiteSpace(DailyRefreshMinute)));
	        }
	    }

	    public string ApiKey
	    {
	        get
	        {
	            return this.ServiceConfig.ApiKey;
	        }
	        set
	        {
                this.ServiceConfig.ApiKey = value;
                // PortalId is raised as well because its validation depends on ApiKey, so its
                // error state can change here.
                RaisePropertyChanged(() => ApiKey);
                RaisePropertyChanged(() => PortalId);
            }
	    }

	    public string PortalId
	    {
	        get
	        {
	            return this.ServiceConfig.PortalId;
	        }
	        set
	        {
                this.ServiceConfig.PortalId = value;
	            // ApiKey is raised as well because its validation depends on PortalId.
	            RaisePropertyChanged(() => PortalId);
	            RaisePropertyChanged(() => ApiKey);
            }
	    }

	    public DateTime? LastRefreshTime
	    {
	        get
	        {
	            return this.ServiceConfig.LastRefreshTime;
	        }
	        set
	        {
	            this.ServiceConfig.LastRefreshTime = value;
	            RaisePropertyChanged(() => LastRefreshTime);
	        }
	    }

	    public int? LastRefreshDuration
	    {
	        get
	        {
	            return this.ServiceConfig.LastRefreshDuration;
	        }
	        set
	        {
	            this.ServiceConfig.LastRefreshDuration = value;
	            RaisePropertyChanged(() => LastRefreshDuration);
	        }
	    }

	    public int? IncrementalRefreshPeriod
	    {
	        get
	        {
	            return this.ServiceConfig.IncrementalRefreshPeriod;
	        }
	        set
	        {
	            this.ServiceConfig.IncrementalRefreshPeriod = value;
	            RaisePropertyChanged(() => IncrementalRefreshPeriod);
	        }
	    }

	    public bool ForceDataRefresh
	    {
	        get
	        {
	            return this.ServiceConfig.ForceDataRefresh;
	        }
	        set
	        {
	            this.ServiceConfig.ForceDataRefresh = value;
	            RaisePropertyChanged(() => ForceDataRefresh);
	        }
	    }

		public override string ToString()
		{
			// Appends the hash code, so two instances with equal base text still print
			// differently.
			return base.ToString() + ": " + GetHashCode();
		}

        #region IDataErrorInfo Members
        public string Error
        {
            get
            {
                return validationMessgae;
            }
        }

        /// <summary>
        /// Runs validation on every call and also overwrites the message that Error returns.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return (Validate(columnName));
            }
        }

        private string Validate(string properyName)
        {
            // The message is cleared first, so any property without a case returns the empty
            // string.
            validationMessgae = string.Empty;

            switch (properyName)
            {
                case nameof(ApiKey):
                    //If portal ID is populated, we enforce the ApiKey
                    if (string.IsNullOrWhiteSpace(ApiKey)
                        && !string.IsNullOrWhiteSpace(PortalId))
                        validationMessgae = "Missing API key";
                    break;

                case nameof(PortalId):
                    //If API Key is populated, we enforce the PortalId
                    if (!string.IsNullOrWhiteSpace(ApiKey)
                        && string.IsNullOrWhiteSpace(PortalId))
                        validationMessgae = "Missing Portal ID";
                    break;

                case nameof(DailyRefreshHour):

                    if (string.IsNullOrWhiteSpace(DailyRefreshHour)
                        && !string.IsNullOrWhiteSpace(DailyRefreshMinute))
                        validationMessgae = "Missing daily refresh hour";

                    break;

                case nameof(DailyRefreshMinute):

                    if (!string.IsNullOrWhiteSpace(DailyRefreshHour)
                        && string.IsNullOrWhiteSpace(DailyRefreshMinute))
                        validationMessgae = "Missing daily refresh minute";

                    break;
            }
            return validationMessgae;
        }
        #endregion
    }
}
