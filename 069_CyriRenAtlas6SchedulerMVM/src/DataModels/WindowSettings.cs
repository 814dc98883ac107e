/*
 * A serializable snapshot of the scheduler window: size, position, window state, job list width
 * and a hidden flag. It is written by data contract serialization with an empty XML namespace, and
 * the nullable dimensions let a saved value be absent.
 */
using System.Runtime.Serialization;
using System.Windows;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    [DataContract(Namespace = "")]
    public class WindowSettings
    {
        [DataMember]
        public double? Width { get; set; }
        [DataMember]
        public double? Height { get; set; }
        [DataMember]
        public double? X { get; set; }
        [DataMember]
        public double? Y { get; set; }
        [DataMember]
        public string JobListWidth { get; set; }
        [DataMember]
        public string WindowState { get; set; }
        [DataMember]
        public bool IsHidden { get; set; }
    }
}
