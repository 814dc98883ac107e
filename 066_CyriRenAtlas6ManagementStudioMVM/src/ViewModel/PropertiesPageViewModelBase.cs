/*
 * Base for property pages; both hooks do nothing unless overridden.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
	public class PropertiesPageViewModelBase : ViewModelBase
	{
		public virtual void RefreshPage()
		{
		}

		public virtual void PageActivated()
		{
		}
	}
}
