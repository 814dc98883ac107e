using Aspose.Cells;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    /// <summary>
    /// A defined name, found by the range it refers to.
    /// </summary>
    public class AsposeName : IAsposeName
    {
        private AsposeName(Range range, WorkbookEvents workbookEvents)
        {
            NamedRange = range;
            WorkbookEvents = workbookEvents;
        }

        /// <summary>
        /// Returns null for a null range, so a name that is not there passes through.
        /// </summary>
        public static AsposeName Create(Range range, WorkbookEvents workbookEvents)
        {
            return range == null ? null : new AsposeName(range, workbookEvents);
        }

        private Range NamedRange { get; }

        private WorkbookEvents WorkbookEvents { get; }

        public string Name => NamedRange.Name;

        public IAsposeRange Range => AsposeRange.Create(NamedRange, NamedRange.Worksheet.Workbook, WorkbookEvents);

        /// <summary>
        /// Removes the name; the cells keep their contents.
        /// </summary>
        public void Delete()
        {
            var name = Name;
            if (name != null)
            {
                NamedRange.Worksheet.Workbook.Worksheets.Names.Remove(name);
            }
        }
    }
}
