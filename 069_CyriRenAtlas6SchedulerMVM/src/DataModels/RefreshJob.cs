/*
 * Describes one scheduled refresh: the workbooks to process, a run profile, a trigger, and an
 * optional custom save location. IsReference keeps each shared instance as a single object when
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "", IsReference = true)]
    public class RefreshJob
    {
        [DataMember] public List<WorkbookEntry> Workbooks { get; set; } = new List<WorkbookEntry>();

        public RefreshJob(RunProfile profile)
        {
            // Gives each new job a 32-hex-digit GUID without dashes and a one-off default trigger.
            // Deserialization skips this constructor, so stored values are kept.
            Id = Guid.NewGuid().ToString("N");
            Profile = profile;
            Trigger = Trigger.CreateDefault();
        }

        [DataMember] public string Id { get; set; }

        [DataMember] public string Description { get; set; }

        [DataMember] public bool IsPaused { get; set; }

        [DataMember] public string Title { get; set; }

        [DataMember] public Trigger Trigger { get; set; }

        [DataMember] public bool IsSystemJob { get; set; }

        [DataMember] public RunProfile Profile { get; set; }

        /// <summary>
        /// The field is serialized rather than the property. When CustomLocation is read, a null
        /// field is replaced with a new SaveLocation.
        /// </summary>
        [DataMember] private SaveLocation _customLocation = null;

        [DataMember] public bool IsCustomOutputLocation { get; set; }

        public SaveLocation CustomLocation
        {
            get { return _customLocation ?? (_customLocation = new SaveLocation()); }
            set { _customLocation = value; }
        }
    }
}
