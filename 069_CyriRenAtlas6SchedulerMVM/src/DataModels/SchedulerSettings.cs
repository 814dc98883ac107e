/*
 * Root of the saved scheduler state: the active job, the scheduled jobs, window and on-demand
 * settings, and profile ids. Profiles carries no DataMember, so only ProfileIds is written. The
 * RunProfile list searched by GetProfileById is therefore not restored by deserialization.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "", IsReference = true)]
    public class SchedulerSettings
    {
        [DataMember]
        public RefreshJob ActiveJob { get; set; }

        [DataMember]
        public bool IsShowHomeScreenHelp { get; set; } = true;

        [DataMember]
        public string ActiveViewId { get; set; }

        [DataMember]
        public System.Collections.Generic.List<RefreshJob> ScheduleJobs { get; set; } = new System.Collections.Generic.List<RefreshJob>();

        public System.Collections.Generic.List<RunProfile> Profiles { get; set; } = new System.Collections.Generic.List<RunProfile>();

        private WindowSettings _window = new WindowSettings();

        [DataMember]
        public System.Collections.Generic.List<string> ProfileIds { get; set; } = new System.Collections.Generic.List<string>();

        [DataMember]
        public WindowSettings Window
        {
            // Recreated when null, as after deserialization or an explicit null assignment, so
            // callers always get an instance.
            get { return _window ?? (_window = new WindowSettings()); }
            set { _window = value; }
        }

        private OnDemandSettings _onDemand;

        [DataMember]
        public OnDemandSettings OnDemand
        {
            get { return _onDemand ?? (_onDemand = new OnDemandSettings()); }
            set { _onDemand = value; }
        }

        public RunProfile GetProfileById(string id)
        {
            // Returns the first profile whose Id matches ordinally, or null if none matches. A
            // null id matches a profile whose Id is also null.
            return Profiles.Find(item => string.Equals(item.Id, id));
        }
    }
}
