using System.Runtime.Serialization;



namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects

{
    /// <summary>
    /// Member names are the serialized contract; renaming one breaks data already stored or
    /// exchanged under the old name.
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]

    public enum ExecutionState

    {

        [EnumMember]

        Ready,

        [EnumMember]

        Success,

        [EnumMember]

        Error,

        [EnumMember]

        Skipped,
        // Used by CyriRen.Atlas6.Controls.MVM (055) batches: not run yet / to run, done, failed.
        Pending = Ready, Active = Ready, None = Ready, Successful = Success, Completed = Success, Failed = Error



    }

}
