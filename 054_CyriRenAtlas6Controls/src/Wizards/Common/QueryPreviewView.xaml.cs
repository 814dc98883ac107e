/*
 * Code-behind for a user control tagged with QueryPreviewViewModel; its constructor only loads its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.Common
{
    [ViewModelDataType(typeof(MVM.Wizards.QueryPreviewViewModel))]
    public partial class QueryPreviewView : UserControl
	{
		public QueryPreviewView()
		{
			this.InitializeComponent();
		}
	}
}
