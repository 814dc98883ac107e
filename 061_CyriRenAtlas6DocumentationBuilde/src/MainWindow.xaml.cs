using System.Windows;
using CyriRen.Atlas6.DocumentationBuilder.ViewModels;

namespace CyriRen.Atlas6.DocumentationBuilder
{
    /// <summary>
    /// The documentation builder's window: the template workbook and the built documentation file,
    /// with MainViewModel's commands on them.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }
    }
}
