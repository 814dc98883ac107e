/*
 * Concrete subclass of the abstract Record that adds nothing, so records can be instantiated and
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    [Serializable]
    [DataContract]
    public class RecordImpl : Record
    {
        public RecordImpl()
        {
        }

        public RecordImpl(long id)
            : base(id)
        {
        }
    }
}
