/*
 * Holds one help view model per scheduler screen or settings panel; each property is settable and
 * stays null until assigned.
 */
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
	public class SchedulerDocumentations
	{
		public HelpViewModel Dashboard { get; set; }
		public HelpViewModel OnDemand { get; set; }
		public HelpViewModel RefreshJob { get; set; }
		public HelpViewModel JobTriggerSettings { get; set; }
		public HelpViewModel ProfileSelectionSettings { get; set; }
		public HelpViewModel ProfileSettings { get; set; }
		public HelpViewModel WorkbookHistory { get; set; }
		public HelpViewModel JobSummarySettings { get; set; }
	}
}
