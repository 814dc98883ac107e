using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Scheduler.MVM.DataModels
{
    /// <summary>
    /// Has no DataContract attribute.
    /// </summary>
    public class SaveLocation
    {
        [DataMember]
        /// <summary> Replace the file or create a copy with timestamped suffix</summary>
        public bool IsReplaceFile { get; set; } = true;

        [DataMember]
        public OutputFolderMode FolderNameMode { get; set; }

        [DataMember]
        public OutputFileMode FileNameMode { get; set; }


        [DataMember]
        /// <summary>
        /// Defines the output file name for the output file. If enabled it will use that file name instead of similar location
        /// that is provided by the job running
        /// </summary>
        public string OutputFileName { get; set; }

        [DataMember]
        public string OutputFolderName { get; set; }

        public SaveLocation Copy()
        {
          return new SaveLocation()
          {
              IsReplaceFile = IsReplaceFile,
              FileNameMode = FileNameMode,
              OutputFileName = OutputFileName,
              FolderNameMode = FolderNameMode,
              OutputFolderName = OutputFolderName
          };
        }

    }
}
