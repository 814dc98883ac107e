/*
 * Holds a content control's title and the page it sits on; PageLabel prefixes the number with
 * "Page ", so page 3 gives "Page 3".
 */
using CyriRen.Atlas6.Common;
using Microsoft.Office.Interop.Word;
using System.Windows;

namespace CyriRen.Atlas6.AddIn.Word
{
    public class ControlDetails
    {
        public ControlDetails(ContentControl content, int pageNumber)
        {
            Page = pageNumber;
            Title = content.Title;
        }

        public string Title { get; set; }
        public string PageLabel => "Page " + Page;
        public int Page { get; set; }
    }
}
