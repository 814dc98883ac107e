/*
 * Sends help-related error reports to the owning scheduler's view service, which shows them as
 * errors.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using System;
using System.Linq;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
	internal class AtlasSchedulerHelpCallback : IHelpCallback
	{
		public AtlasSchedulerHelpCallback(AtlasScheduler scheduler)
		{
			Scheduler = scheduler;
		}

		private AtlasScheduler Scheduler { get; set; }

		public void ShowErrorMessage(string errorMessage, params Exception[] exception)
		{
			// Only the first exception is passed on; an empty array passes null.
			Scheduler.ViewService.ShowError(errorMessage, exception.FirstOrDefault());
		}
	}
}
