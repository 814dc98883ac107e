/*
 * Base for selectable screen view models; IsSelected raises PropertyChanged on every set, even
 * when the value is unchanged.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.Scheduler
{
	public abstract class ScreenViewModelBase : ViewModelBase
	{
		public abstract string Id { get; }

		private bool _isSelected;

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				RaisePropertyChanged(() => IsSelected);
			}
		}
	}
}
