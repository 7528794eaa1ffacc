/*
 * Chooses Root presentation only when the request's presentation values hold a "Presenter" entry
 * exactly equal to "Root". Missing values, a missing key or any other value give Default.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.Extensions
{
    public static class MvxViewModelRequestExtensions
    {
        public static PresentationMode GetDesiredPresentationMode(this MvxViewModelRequest request)
        {
            if (request.PresentationValues != null &&
                request.PresentationValues.ContainsKey("Presenter") &&
                request.PresentationValues["Presenter"] == "Root")
            {
                return PresentationMode.Root;
            }

            return PresentationMode.Default;
        }
    }
}
