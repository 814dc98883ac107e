/*
 * User control tagged with HelpViewModel; its constructor only loads XAML.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.Common
{
    [ViewModelDataType(typeof (MVM.Common.HelpViewModel))]
	public partial class HelpView : UserControl
	{
		public HelpView()
		{
			this.InitializeComponent();
		}
	}
}
