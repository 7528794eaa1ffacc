// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation.EventArguments
{
    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
    }

    public class MvxNavigateEventArgs : EventArgs, IMvxNavigateEventArgs
    {
        public MvxNavigateEventArgs(IMvxViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public IMvxViewModel ViewModel { get; }
    }
}
