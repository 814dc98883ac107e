using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Wizards.NewCacheOptions
{
    /// <summary>
    /// Shown for NewCacheOptionsViewModel through the ViewModelDataType attribute; the layout is in the XAML.
    /// </summary>
    [ViewModelDataType(typeof(MVM.Wizards.NewCacheOptions.NewCacheOptionsViewModel))]
    public partial class NewCacheOptionsView : UserControl
    {
        public NewCacheOptionsView()
        {
            InitializeComponent();
        }
    }
}
