/*
 * Declares a record with a numeric Id and string-keyed fields, which can be looked up singly and
 * written as XML under a parent.
 */
using System.Collections.Generic;
using System.Xml;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    public interface IRecord
    {
        IField GetField(string key);
        Dictionary<string, IField> Fields { get; set; }
        long Id { get; set; }
        void toXml(XmlDocument xmlDoc, XmlElement parent);
    }
}
