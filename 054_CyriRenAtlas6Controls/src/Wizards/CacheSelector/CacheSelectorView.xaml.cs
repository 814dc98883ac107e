/*
 * Code-behind for a user control tagged with CacheSelectorViewModel; its constructor only loads
 * its XAML.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.CacheSelector
{
	[ViewModelDataType(typeof(MVM.Wizards.CacheSelector.CacheSelectorViewModel))]
	public partial class CacheSelectorView : UserControl
	{
		public CacheSelectorView()
		{
			this.InitializeComponent();
		}
	}
}
