/*
 * Tracks the Atlas Client connection as one of three states, each setting a matching title and
 * either clearing the error message or filling it.
 */
using System;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
	public class ClientServiceStatusViewModel : ServiceStatusViewModel
	{
		public ClientServiceStatusViewModel(IViewService viewService, Action retryAction) : base(viewService)
		{
			// Starts in the connecting state, so the view shows progress before any connect or
			// error call.
			OnInitializing();

			ErrorRetryAction = retryAction;
		}

		public void OnError(Exception e)
		{
			Status = ServiceStatus.Error;
			Title = "Atlas Client error";
			ErrorMessage = e.Message;
		}

		public void OnConnected()
		{
			Status = ServiceStatus.Ready;
			Title = "Connected to Atlas Client.";
			ErrorMessage = string.Empty;
		}

		public void OnInitializing()
		{
			Status = ServiceStatus.Initializing;
			Title = "Connecting to Atlas Client...";
			ErrorMessage = string.Empty;
		}
	}
}
