/*
 * Navigation service with no behavior of its own; it passes the navigation cache and view model
 * loader to MvvmCross's base service.
 */
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.Services
{
	public class CommerceNavigationService : MvxNavigationService
	{
		public CommerceNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader)
			: base(navigationCache, viewModelLoader)
		{

		}
	}
}
