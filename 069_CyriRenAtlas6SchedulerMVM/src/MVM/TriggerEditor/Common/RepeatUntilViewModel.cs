/*
 * Pairs each RepeatUntil value with a display title. The private constructor limits instances to
 * the three static fields, so code can compare them by reference, as the editor's end-date check
 * does against EndDate.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common
{
    public class RepeatUntilViewModel
    {
        private RepeatUntilViewModel(RepeatUntil value, string title)
        {
            Value = value;
            Title = title;
        }

        public static readonly RepeatUntilViewModel Forever = new RepeatUntilViewModel(RepeatUntil.Forever, "Never");
        public static readonly RepeatUntilViewModel Count = new RepeatUntilViewModel(RepeatUntil.Count, "After number of times...");

        public static readonly RepeatUntilViewModel EndDate = new RepeatUntilViewModel(RepeatUntil.EndDate,
            "At exactly...");

        public RepeatUntil Value { get; }

        public string Title { get; }
    }
}
