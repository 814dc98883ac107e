/*
 * A read-only view of a workbook's latest run for display: times and duration with formatted
 * texts, source and output names and titles, messages, and an error flag.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public interface IWorkbookViewModelLog
    {
        string DurationText { get; }
        string LastUpdatedText { get; }
        string LastOutputFileName { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        TimeSpan Duration { get; }
        string OriginalFileTitle { get; }
        string OriginalFileName { get; }
        bool HasLastOutputFileName { get;  }
        string LastOutputFileTitle { get;  }
        List<string> Messages { get; }
        bool IsError { get; }
    }
}
