/*
 * Supplies an Excel-side IDropInfo that holds no state and declares no members of its own beyond
 * an empty public constructor.
 */
using CyriRen.Atlas6.AddIn.Excel.Common;
using CyriRen.Atlas6.Controls.MVM;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.AddIn.Base;
using CyriRen.Atlas6.AddIn.Excel.Publish;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ExcelDropInfo : IDropInfo
    {

        public ExcelDropInfo( )
        {
        }               
    }
}
