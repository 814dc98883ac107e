/*
 * Add-in prompts: confirming a file overwrite and showing an exception.
 */
using System;
using System.Windows.Controls.Primitives;

namespace CyriRen.Atlas6.CommonClient
{
	public interface IAddInIO
	{
		bool GetOverwriteConfirmation(string fileName);
		void ShowErrorMessage(Exception exception);
	}
}
