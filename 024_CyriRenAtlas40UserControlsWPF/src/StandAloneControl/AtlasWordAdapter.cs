/*
 * Wraps Word automation. It finds a running Word instance, lists its open documents sorted by
 * name, creates a new document (starting and showing Word when none is running), and pastes the
 * clipboard near the end of a given document. Unlike the other two adapters, the lookup of the
 * running application is public. COM errors come back as null results or a message box.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public static class AtlasWordAdapter
    {
        public static Microsoft.Office.Interop.Word.Application GetWordApplication()
        {
            Microsoft.Office.Interop.Word.Application wordApplication = null;
            try
            {
                // GetActiveObject throws when no Word instance is registered as running, and that
                // case is returned as null.
                wordApplication = (Microsoft.Office.Interop.Word.Application)(Marshal.GetActiveObject("Word.Application"));
            }
            catch (Exception)
            {
                wordApplication = null;
            }

            return wordApplication;
        }

        public static List<Microsoft.Office.Interop.Word.Document> GetOpenDocuments()
        {
            List<Microsoft.Office.Interop.Word.Document> list = new List<Microsoft.Office.Interop.Word.Document>();
            Microsoft.Office.Interop.Word.Application wordApplication = GetWordApplication();
            if (wordApplication != null)
            {
                // Documents are keyed by Name for sorting, and duplicate names make Add throw
                // ArgumentException.
                Dictionary<string, Microsoft.Office.Interop.Word.Document> all = new Dictionary<string, Microsoft.Office.Interop.Word.Document>();
                foreach (Microsoft.Office.Interop.Word.Document word in wordApplication.Documents)
                {
                    all.Add(word.Name, word);
                }

                List<string> names = new List<string>(all.Keys);
                names.Sort();
                foreach (string name in names)
                {
                    list.Add(all[name]);
                }

            }

            return list;
        }

        public static void PasteReport(Microsoft.Office.Interop.Word.Document wordDocument)
        {
            // The range runs from Count - 1 to Count, which is the last character position. With
            // 12 characters that is Range(11, 12), and the paste goes there.
            object start = wordDocument.Characters.Count;
            object end = wordDocument.Characters.Count - 1;
            Microsoft.Office.Interop.Word.Range range = wordDocument.Range(ref  end, ref start);
            try
            {
                Clipboard.ContainsData(DataFormats.Text);
                Clipboard.ContainsData(DataFormats.Html);                

                // wdPasteDefault lets Word choose the format for the clipboard content.
                range.PasteAndFormat(WdRecoveryType.wdPasteDefault);
            }
            catch ( System.Runtime.InteropServices.COMException)
            { 
                // A COMException gets one retry after 100 ms. A second failure shows a message,
                // and the method returns without throwing.
                System.Threading.Thread.Sleep(100);
                try
                {
                    range.PasteAndFormat(WdRecoveryType.wdPasteDefault);
                }
                catch (System.Runtime.InteropServices.COMException)
                { 
                    MessageBox.Show("Can't Access Clipboard");
                }
            }
        }

        public static Microsoft.Office.Interop.Word.Document InsertNewDocument()
        {
            Microsoft.Office.Interop.Word.Application wordApplication = GetWordApplication();
            if (wordApplication == null)
            {
                try
                {
                    wordApplication = new Microsoft.Office.Interop.Word.ApplicationClass();
                    // Only a newly started Word is made visible.
                    wordApplication.Visible = true;
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }

            Microsoft.Office.Interop.Word.Document dummyDocument = null;
            if (wordApplication != null)
            {
                object missing = Type.Missing;
                // All four arguments are Type.Missing, so Word uses its defaults for the template,
                // the template flag, the document type and visibility.
                dummyDocument = wordApplication.Documents.Add(ref missing, ref  missing, ref  missing, ref  missing);
            }

            return dummyDocument;

        }
    }
}
