/*
 * Holds client UI state: the host application type, a list of style names sorted whenever a new
 * list is assigned, and an Office version number that IsOffice15 tests against 15.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient
{
	public class AIState
	{
    private bool _isButtonsEnabled = true;

		private HostAppType _hostAppType;

		private List<string> _styles = new List<string>();

		public event AIStateIsButtonsEnabled IsButtonsEnabledEvent;

		public bool IsButtonsEnabled
		{
			get
			{
				return _isButtonsEnabled;
			}

			set
			{
			}
		}

		public HostAppType HostAppType
		{
			get
			{
				return _hostAppType;
			}

			set
			{
				_hostAppType = value;
			}
		}

		public List<string> Styles
		{
			get
			{
				return _styles;
			}

			set
			{
				_styles = value;
				// The assigned list object itself is sorted, so the caller's list is reordered
				// too; items added later through the getter stay unsorted.
				_styles.Sort();
			}
		}

		public int OfficeVersion { get; set; }

		public bool IsOffice15()
		{
			return OfficeVersion.Equals(15);
		}
	}
}
