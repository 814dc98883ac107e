/*
 * Empty view-model base with only a default constructor.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewPresentationBase : ViewModelBase
    {
        public NewPresentationBase()
        {

        }
    }
}
