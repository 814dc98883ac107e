// Stand-in for Telerik UI for WPF XAML format provider (Telerik.Windows.Documents.FormatProviders.Xaml):
// writes a RadDocument as flow-document XAML, a Paragraph with one Run per paragraph of text.
using System.IO;
using System.Xml;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Xaml
{
    public class XamlFormatProvider
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public string Export(RadDocument document)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("FlowDocument", Presentation);
                foreach (var paragraph in document.Paragraphs)
                {
                    writer.WriteStartElement("Paragraph", Presentation);
                    writer.WriteStartElement("Run", Presentation);
                    writer.WriteAttributeString("Text", paragraph);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return text.ToString();
        }
    }
}
