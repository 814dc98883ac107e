/*
 * Opens the product's online help page and shows a message box if starting it fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Utils
{
	internal static class Help
	{
		/// <summary>
		/// Opens online help
		/// </summary>
		/// <param name="helpFilename"></param>
		internal static void ShowHelp(string helpFilename)
		{
			string url = "http://support.example/home/default.asp?W1218";

			try
			{
				Process.Start(url);
			}
			catch (FileNotFoundException)
			{
				WpfMessageBoxHelper.Show("Help file not found - please contact Support", "Alert", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Warning);
			}
			catch (Exception ex)
			{
				WpfMessageBoxHelper.Show(ex.Message, "Alert", MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error);
			}
		}
	}
}
