/*
 * Code-behind for a user control; the constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace CyriRen.Atlas6.ManagementStudio.Windows
{
  public partial class MessageBox : UserControl
  {
    public MessageBox()
    {
      InitializeComponent();
    }
  }
}
