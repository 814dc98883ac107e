/*
 * Code-behind for a user control tagged with the FunctionEditorViewModel type; its constructor
 * only loads the XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FunctionEditor;

namespace CyriRen.Atlas6.Controls.VirtualColumnBuilder
{
	/// <summary>
	/// Interaction logic for FunctionEditorView.xaml
	/// </summary>
	[ViewModelDataType(typeof(FunctionEditorViewModel))]
	public partial class FunctionEditorView : UserControl
	{
		public FunctionEditorView()
		{
			this.InitializeComponent();
		}
	}
}
