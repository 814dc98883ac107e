/*
 * Code-behind for the view bound to TriggerEditorCommonComponent through the ViewModelDataType
 * attribute; the constructor only loads the view's XAML.
 */
using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The repeat mode's title.
    /// </summary>
    [ViewModelDataType(typeof(TriggerEditorCommonComponent))]
    public partial class TriggerEditorCommonComponentView : UserControl
    {
        public TriggerEditorCommonComponentView()
        {
            InitializeComponent();
        }
    }
}
