/*
 * Keeps a page's title and a content's Id as plain strings; the constructor never sets PageIndex,
 * so it stays 0 until a caller assigns it.
 */
using System;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;

namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    public class ControlDetails
    {
        public Int32 PageIndex { get; set; }
        public String PageTitle { get; set; }
        public String ContentTitle { get; set; }

        public ControlDetails(PageViewModel page, ContentViewModelBase content)
        {
            PageTitle = page.Title;
            ContentTitle = content.Id;            
        }
    }
}
