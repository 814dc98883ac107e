using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using System;

namespace CyriRen.Atlas6.ManagementStudio.Shared
{
	/// <summary>
	/// Class <see cref="AtlasDialogMessage" /> is a message class which contains the
	/// parameters required to raise the atlas dialog request.
	/// </summary>
	public class AtlasDialogMessage : GenericMessage<string>
	{
		/// <summary>
		/// Callback may be null; ProcessCallback then does nothing.
		/// </summary>
		public AtlasDialogMessage(string content, Action<MessageBoxResultEnum> callback)
			: base(content)
		{
			this.Callback = callback;
		}

		public AtlasDialogMessage(object sender, string content, Action<MessageBoxResultEnum> callback)
			: base(sender, content)
		{
			this.Callback = callback;
		}

		public AtlasDialogMessage(object sender, object target, string content, Action<MessageBoxResultEnum> callback)
			: base(sender, target, content)
		{
			this.Callback = callback;
		}

		/// <summary>
		/// Property <c>Button</c> contains the indication of which buttons are to be displayed
		/// on the dialog.
		/// </summary>
		public MessageBoxButtonEnum Button { get; set; }

		/// <summary>
		/// Gets the Callback. The dialog has this callback invoked once a
		/// dialog result has been set.
		/// </summary>
		/// <value>The callback.</value>
		public Action<MessageBoxResultEnum> Callback { get; private set; }

		/// <summary>
		/// Property <c>Caption</c> content is displayed as the dialog's caption.
		/// </summary>
		public string Caption { get; set; }

		/// <summary>
		/// Property <c>DefaultResult</c> represents the default result from pressing the "enter key" (carriage return) or
		/// the escape key.
		/// </summary>
		public MessageBoxResultEnum DefaultResult { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [post MSG].
		/// </summary>
		/// <value><c>true</c> if [post MSG]; otherwise, <c>false</c>.</value>
		public bool PostMsg { get; set; }

		/// <summary>
		/// Property <c>Icon</c> contains the Icon type to be displayed in the dialog.
		/// </summary>
		public MessageBoxImageEnum Icon { get; set; }

		/// <summary>
		/// Passes the chosen dialog result to the callback, if one was given.
		/// </summary>
		public void ProcessCallback(MessageBoxResultEnum result)
		{
			if (this.Callback != null)
			{
				this.Callback(result);
			}
		}
	}
}
