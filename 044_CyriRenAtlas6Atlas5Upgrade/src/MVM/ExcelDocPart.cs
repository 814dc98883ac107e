/*
 * Adapts a workbook's WorkbookPart to DocPartBase, so custom XML parts are listed, added and
 * deleted on the workbook part. It also adds two pivot lookups, both of which locate the pivot's
 * data sheet by the name "<pivotTitle>_Data".
 */
using DocumentFormat.OpenXml.Packaging;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml.Spreadsheet;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    public class ExcelDocPart : DocPartBase 
    {
        public WorkbookPart DocumentPart { get; set; }

        public ExcelDocPart(WorkbookPart documentPart)
        {
            DocumentPart = documentPart;
        }

        public override List<CustomXmlPart> GetCustomXmlParts()
        {
            return DocumentPart.GetPartsOfType<CustomXmlPart>().ToList();
        }

        protected override CustomXmlPart AddNewCustomXmlPart()
        {
            return DocumentPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
        }

        public override void DeleteCustomXmlPart(CustomXmlPart part5)
        {
            DocumentPart.DeletePart(part5);
        }

        /// <summary>
        /// Required for Atlas5 to Atlas6 migration
        /// </summary>
        /// <param name="pivotTitle"></param>
        /// <returns></returns>
        public override string GetPivotObjectName(string pivotTitle)
        {
            var dataSheetName = $"{pivotTitle}_Data";

            // Search from definedNames, find the one pointing to the pivot's data sheet
            foreach (DefinedName item in DocumentPart.Workbook.DefinedNames?.Elements<DefinedName>() ?? Enumerable.Empty<DefinedName>())
            {
                string sheetName, col, row;
                ExcelUtility.ParseSheetNameFromAddress(item.Text, out sheetName, out col, out row);

                if (sheetName.Equals(dataSheetName))
                {
                    return item.Name;
                }
            }

            return pivotTitle;
        }

        public override void UnhidePivotObjectPage(string pivotTitle)
        {
            var dataSheetName = $"{pivotTitle}_Data";

            var sheet = ExcelUtility.GetSheetByName(DocumentPart, dataSheetName);
            // Shows the data sheet by setting its state to Visible. A missing sheet is treated as
            // an error rather than ignored.
            if (sheet != null)
            {
                sheet.State = SheetStateValues.Visible;
            }
            else
            {
                throw new System.Exception($"Pivot's data sheet '{dataSheetName}' not found");
            }
        }
    }
}
