/*
 * Shows a wait cursor for the span of a using block: construction sends the set-cursor message and
 * Dispose sends the restore message.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Utils
{
	public class OverrideWaitCursor : IDisposable
	{
		public OverrideWaitCursor()
		{
			Messenger.Default.Send(String.Empty, Constants.MessageToken.SetWaitCursor);
		}

		public void Dispose()
		{
			Messenger.Default.Send(String.Empty, Constants.MessageToken.RestoreCursor);
		}
	}
}
