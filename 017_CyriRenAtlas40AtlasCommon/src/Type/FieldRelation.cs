/*
 * A Field subtype that is built from only a data source and a name.
 */
namespace CyriRen.Atlas40.AtlasCommon.Type
{
    using System;
    using System.Runtime.Serialization;
    
    [Serializable]
    [DataContract]
    public class FieldRelation : Field
    {
        /// <summary>
        /// Passes null as the first base Field argument, so callers of this constructor cannot
        /// supply it.
        /// </summary>
        public FieldRelation(DataSource dataSource, string name) :
            base(null, dataSource, name)
        {
        }
    }
}
