/*
 * Keeps the ApplicationState passed to the constructor as a read-only property of this MVVM Light
 * view model.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.AddInOptions
{
    public class AddInOptionsViewModel: ViewModelBase
    {
        public AddInOptionsViewModel(ApplicationState state)
        {
            State = state;
        }

        public ApplicationState State { get; }

    }
}
