using CyriRen.Atlas6.AddIn.Excel;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddIns.Tests
{
    /// <summary>
    /// The Excel add-in's event wrapper (040's ExcelEvents) on the in-memory Excel's events: a
    /// snippet dropped on the sheet arrives as a cell holding the marker "AtlasSnippet".
    /// </summary>
    public class ExcelEventsTests
    {
        private readonly Application _excel = new Application();

        [Fact]
        public void ASnippetMarkerWrittenIntoACellIsClearedAndRaisedAsADrop()
        {
            var events = new ExcelEvents(_excel);
            Range dropped = null;
            events.DropSnippet += range => dropped = range;

            _excel.get_Range("C3").Value2 = "AtlasSnippet";

            Assert.NotNull(dropped);
            Assert.Equal("$C$3", dropped.get_Address());
            Assert.Equal(string.Empty, _excel.get_Range("C3").Value2);
        }

        [Fact]
        public void NothingIsRaisedWhileTheWrapperIsDisabled()
        {
            var events = new ExcelEvents(_excel) { Enabled = false };
            bool raised = false;
            events.DropSnippet += range => raised = true;
            events.SelectionChanged += (sheet, range) => raised = true;

            _excel.get_Range("C3").Value2 = "AtlasSnippet";
            _excel.get_Range("C3").Select();

            Assert.False(raised);
            Assert.Equal("AtlasSnippet", _excel.get_Range("C3").Value2);
        }
    }
}
