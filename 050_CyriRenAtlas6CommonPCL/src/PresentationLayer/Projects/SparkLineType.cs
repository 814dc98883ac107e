/*
 * Spark line styles. DataContract and EnumMember make each member serialise by its name, so
 * renaming a member breaks data already serialised.
 */
using System.Runtime.Serialization;



namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects

{

    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]

    public enum SparkLineType

    {

        [EnumMember]

        Line,

        [EnumMember]

        Area,

        [EnumMember]

        Column

    }
}
