namespace CyriRen.Atlas40.AtlasCommon.Type
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// String typed generic field for AtlasCommon.Field
    /// </summary>
    [Serializable, DataContract]
    public class FieldString : Field
    {
        /// <summary>Constructor</summary>
        public FieldString(object value, DataSource dataSource, string name)
            : base(value, dataSource, name)
        {
        }
    }
}
