/*
 * Adapts a Word document's MainDocumentPart to DocPartBase, so custom XML parts are listed, added
 * and deleted directly on the main document part.
 */
using DocumentFormat.OpenXml.Packaging;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    public class WordDocPart : DocPartBase
    {
        public MainDocumentPart DocumentPart { get; set; }

        public WordDocPart(MainDocumentPart documentPart)
        {
            DocumentPart = documentPart;
        }

        public override List<CustomXmlPart> GetCustomXmlParts()
        {
            return DocumentPart.GetPartsOfType<CustomXmlPart>().ToList();
        }

        protected override CustomXmlPart AddNewCustomXmlPart()
        {
            // New parts use the generic custom XML content type, as in ExcelDocPart.
            return DocumentPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
        }

        public override void DeleteCustomXmlPart(CustomXmlPart part5)
        {
            DocumentPart.DeletePart(part5);
        }
    }
}
