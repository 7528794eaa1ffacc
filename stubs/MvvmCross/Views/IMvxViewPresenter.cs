// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    /// <summary>
    /// Shows and closes the view of a view model. Navigation takes it from Mvx.IoCProvider when one
    /// is registered (the Android presenter, or a test's); without one, navigation only keeps its
    /// own record. Show gets an MvxViewModelInstanceRequest carrying the prepared view model.
    /// </summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);

        Task<bool> Close(IMvxViewModel viewModel);
    }
}
