/*
 * Wraps PowerPoint automation in the same pattern as the Excel and Word adapters. It finds a
 * running PowerPoint, lists its open presentations sorted by name, and creates a new presentation,
 * starting PowerPoint if needed. Errors reaching PowerPoint come back as null results or a message
 * box.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public static class AtlasPowerPointAdapter
    {
        private static Microsoft.Office.Interop.PowerPoint.Application GetPowerPointApplication()
        {
            Microsoft.Office.Interop.PowerPoint.Application pptApplication = null;
            try
            {
                // GetActiveObject throws when PowerPoint is not running, and that case is returned
                // as null.
                pptApplication = (Microsoft.Office.Interop.PowerPoint.Application)(Marshal.GetActiveObject("PowerPoint.Application"));
            }
            catch (Exception)
            {
                pptApplication = null;
            }

            return pptApplication;
        }

        public static List<Microsoft.Office.Interop.PowerPoint.Presentation> GetOpenPresentations()
        {
            List<Microsoft.Office.Interop.PowerPoint.Presentation> list = new List<Microsoft.Office.Interop.PowerPoint.Presentation>();
            Microsoft.Office.Interop.PowerPoint.Application wordApplication = GetPowerPointApplication();
            if (wordApplication != null)
            {
                // Presentations are keyed by Name, and two open presentations with the same name
                // make Add throw ArgumentException.
                Dictionary<string, Microsoft.Office.Interop.PowerPoint.Presentation> all = new Dictionary<string, Microsoft.Office.Interop.PowerPoint.Presentation>();
                foreach (Microsoft.Office.Interop.PowerPoint.Presentation pres in wordApplication.Presentations)
                {
                    all.Add(pres.Name, pres);
                }

                List<string> names = new List<string>(all.Keys);
                // Names are sorted with the default string comparer, and the presentations are
                // returned in that order.
                names.Sort();
                foreach (string name in names)
                {
                    list.Add(all[name]);
                }
            }

            return list;
        }

        public static void PasteReport(Microsoft.Office.Interop.PowerPoint.Presentation presentation)
        {
            
        }        

        /// <summary>
        /// Uses the running PowerPoint or starts a new instance; returns null when neither is
        /// available. The presentation opens in a window, which shows PowerPoint.
        /// </summary>
        public static Microsoft.Office.Interop.PowerPoint.Presentation InsertNewPresentation()
        {
            Microsoft.Office.Interop.PowerPoint.Application pptApplication = GetPowerPointApplication();
            if (pptApplication == null)
            {
                try
                {
                    // Unlike the Excel and Word adapters, no Visible flag is set on a newly
                    // started instance.
                    pptApplication = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                }
                catch (Exception err)
                {
                    // If PowerPoint cannot be started, its error message is shown and
                    // pptApplication stays null, so the method returns null.
                    MessageBox.Show(err.Message);
                }
            }

            Microsoft.Office.Interop.PowerPoint.Presentation dummyPresentation = null;
            if (pptApplication != null)
            {
                dummyPresentation = pptApplication.Presentations.Add(Microsoft.Office.Core.MsoTriState.msoTrue);
            }

            return dummyPresentation;
        }
    }
}
