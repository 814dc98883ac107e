/*
 * Describes a published workbook as data-contract data: an id, its worksheets and a publish time.
 * It also carries an unserialized link to another Workbook whose formula count is exposed
 * alongside this one's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.AddIn.Excel.Publish
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(FormulaItem))]
    [KnownType(typeof(Worksheet))]
    public class Workbook
    {
        /// <summary>
        /// Not a DataMember, so it is not carried through serialization.
        /// </summary>
        public Workbook PublishedWorkbook { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public List<Worksheet> Worksheets { get; set; }

        [DataMember]
        public DateTime PublishedDateTime { get; set; }

        public int AtlasFormulaCount
        {
            get
            {
                // Sums the size of each worksheet's formula list, so sheets holding 2 and 3
                // formulas give 5.
                return Worksheets.Aggregate(0, (current, worksheet) => current + worksheet.Formulas.Count);
            }
        }


        public int PublishedFormulaCount
        {
            get
            {
                // Reports 0 when no published copy is attached.
                if (PublishedWorkbook == null)
                {
                    return 0;
                }
                return PublishedWorkbook.AtlasFormulaCount;
            }
        }
    }
}
