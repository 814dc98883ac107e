/*
 * A named data connection whose string attributes can be replaced as a whole or read one by one by
 * name, with a flag for whether it is local.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    public interface IDataConnection
    {
        string Name { get; set; }
        Dictionary<string, string> Attributes { get; set; }
        string Attribute(string attributeName);
        bool IsLocal { get; }
    }
}
