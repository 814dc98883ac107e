using System.Windows.Controls;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Home;

namespace CyriRen.Atlas6.Scheduler.Views
{
    /// <summary>
    /// The home screen: help, what runs next and the history of runs.
    /// </summary>
    [ViewModelDataType(typeof(HomeScreenViewModel))]
    public partial class HomeScreenView : UserControl
    {
        public HomeScreenView()
        {
            InitializeComponent();
        }
    }
}
