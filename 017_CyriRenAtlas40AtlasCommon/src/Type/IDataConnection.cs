/*
 * Declares a named data connection whose settings are held as string pairs in Attributes and read
 * one at a time by name.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    /// <summary>
    /// Its only member is CUSTOM_KEY, with value zero.
    /// </summary>
    public enum AxAttributes
    {
        CUSTOM_KEY,
    }

    public interface IDataConnection
    {
        string Name    { get; set; }
        Dictionary<string, string> Attributes { get; set; }

    string Attribute(string attributeName);
  }
}
