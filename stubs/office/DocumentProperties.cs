// Stand-in for the Office shared interop assembly (office.dll): a document's custom properties,
// held in memory by the document.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1,
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeDate = 3,
        msoPropertyTypeString = 4,
        msoPropertyTypeFloat = 5
    }

    public interface DocumentProperties : IEnumerable
    {
        DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
    }

    public interface DocumentProperty
    {
        string Name { get; set; }
        object Value { get; set; }
    }

    public class DocumentPropertiesClass : DocumentProperties
    {
        private readonly List<DocumentProperty> _properties = new List<DocumentProperty>();

        /// <summary>
        /// Type, LinkToContent and LinkSource are ignored and Value is kept as given, whereas
        /// Office stores it as the MsoDocProperties type named.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            var property = new DocumentPropertyClass { Name = Name, Value = Value };
            _properties.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }

    public class DocumentPropertyClass : DocumentProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
