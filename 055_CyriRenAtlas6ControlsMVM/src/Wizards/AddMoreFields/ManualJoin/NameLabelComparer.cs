/*
 * Orders NameLabelBase items for non-generic sorting, by system Name when the application state
 * shows system names and by Label otherwise; State must be set before comparing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.AddMoreFields.ManualJoin
{
	#region COMPARER

	public class NameLabelComparer : System.Collections.IComparer
	{
		public ApplicationState State { get; set; }

		public int Compare(object x, object y)
		{
			var nameLabel1 = (NameLabelBase)x;
			var nameLabel2 = (NameLabelBase)y;
			if (State.IsShowSystemNames)
			{
				return nameLabel1.Name.CompareTo(nameLabel2.Name);
			}
			else
			{
				return nameLabel1.Label.CompareTo(nameLabel2.Label);
			}
		}
	}

	#endregion
}
