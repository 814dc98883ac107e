/*
 * Holds the CustomXMLParts collection passed to the constructor and returns that same stored
 * reference through ICustomXMLPartsSource.
 */
using System.Collections.Concurrent;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace CyriRen.Atlas6.AddIn.Base
{
    public class CustomXMLPartsSource : ICustomXMLPartsSource
    {
        private CustomXMLParts Parts { get; set; }

        public CustomXMLPartsSource(CustomXMLParts parts)
        {
            Parts = parts;
        }

        public CustomXMLParts GetCustomXMLParts()
        {
            return Parts;
        }
    }
}
