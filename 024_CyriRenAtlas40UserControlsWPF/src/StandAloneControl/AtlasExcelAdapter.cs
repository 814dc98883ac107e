/*
 * Wraps Excel automation. It finds a running Excel instance, lists its open workbooks sorted by
 * name, creates a new workbook (starting Excel when none is running), and pastes the clipboard
 * into a new worksheet appended to a given workbook. Failures to reach Excel come back as a null
 * result or a message box rather than an exception.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public static class AtlasExcelAdapter
    {
        private static Microsoft.Office.Interop.Excel.Application GetExcelApplication()
        {
            Microsoft.Office.Interop.Excel.Application excelApplication = null;
            try
            {
                // GetActiveObject throws when no Excel instance is registered as running, and the
                // catch turns that into null for callers to test.
                excelApplication = (Microsoft.Office.Interop.Excel.Application)(Marshal.GetActiveObject("Excel.Application"));
            }
            catch (Exception)
            {
                excelApplication = null;
            }

            return excelApplication;
        }
        
        public static List<Microsoft.Office.Interop.Excel.Workbook> GetOpenWorkbooks()
        {
            List<Microsoft.Office.Interop.Excel.Workbook> list = new List<Microsoft.Office.Interop.Excel.Workbook>();
            Microsoft.Office.Interop.Excel.Application wordApplication = GetExcelApplication();
            if (wordApplication != null)
            {
                // Workbooks are keyed by Name so they can be sorted, and Add throws
                // ArgumentException if two open workbooks report the same name.
                Dictionary<string, Microsoft.Office.Interop.Excel.Workbook> all = new Dictionary<string, Microsoft.Office.Interop.Excel.Workbook>();
                foreach (Microsoft.Office.Interop.Excel.Workbook word in wordApplication.Workbooks)
                {
                    all.Add(word.Name, word);
                }

                List<string> names = new List<string>(all.Keys);
                // Sorted with the default culture-aware string comparison, so Book10 comes before
                // Book2.
                names.Sort();
                foreach (string name in names)
                {
                    list.Add(all[name]);
                }
            }

            return list;
        }

        public static void PasteReport(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            // The new sheet is added after the current last sheet, so it becomes the last one and
            // the next line fetches it at index Count, since Worksheets is 1-based.
            workbook.Worksheets.Add(System.Type.Missing, workbook.Worksheets[workbook.Worksheets.Count], System.Type.Missing, System.Type.Missing);
            Microsoft.Office.Interop.Excel.Worksheet sheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[workbook.Worksheets.Count];
            try
            {
                sheet.Paste(Type.Missing, Type.Missing);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // A COMException on paste gets one retry after 100 ms. If the retry also fails,
                // the user sees a message and the method returns normally.
                System.Threading.Thread.Sleep(100);
                try
                {
                    sheet.Paste(Type.Missing, Type.Missing);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    MessageBox.Show("Can't Access Clipboard");
                }
            }
        }

        public static Microsoft.Office.Interop.Excel.Workbook InsertNewWorkbook()
        {
            Microsoft.Office.Interop.Excel.Application excelApplication = GetExcelApplication();
            if (excelApplication == null)
            {
                try
                {
                    excelApplication = new Microsoft.Office.Interop.Excel.ApplicationClass();
                    // Only a newly started instance is made visible, and an already running one
                    // keeps its current visibility.
                    excelApplication.Visible = true;
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }

            Microsoft.Office.Interop.Excel.Workbook dummyWorkbook = null;
            if (excelApplication != null)
            {
                // The result is null only when Excel could neither be found nor started.
                dummyWorkbook = excelApplication.Workbooks.Add(Type.Missing);
            }

            return dummyWorkbook;
        }
    }
}
