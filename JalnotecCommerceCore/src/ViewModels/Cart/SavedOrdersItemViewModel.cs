/*
 * Wraps one saved cart so it can be shown as an item in the saved orders list. Prepare copies the
 * cart from its parameter into the bindable Cart property. The parameter also carries cart
 * settings, but Prepare reads only the cart.
 */
using System.Linq.Expressions;
using Jalnotec.Commerce.API.Models;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
	public class SavedOrdersItemViewModel : MvxViewModel<SavedOrdersItemViewModelParameter>
	{
		private readonly IMvxNavigationService navigationService;
		
		private Jalnotec.Commerce.API.Models.Cart cart;
		public Jalnotec.Commerce.API.Models.Cart Cart
		{
			get { return cart; }
			set
			{
				cart = value;
				RaisePropertyChanged(() => Cart);
			}
		}
		
		public SavedOrdersItemViewModel(IMvxNavigationService navigationService)
		{
			this.navigationService = navigationService;
		}
		
		/// <summary>
		/// Prepare runs before Initialize in the MvvmCross lifecycle, so Cart is already set when
		/// Initialize runs.
		/// </summary>
		public override void Prepare(SavedOrdersItemViewModelParameter parameter)
		{
			Cart = parameter.Cart;
		}
	}
	
	public class SavedOrdersItemViewModelParameter
	{
		public Jalnotec.Commerce.API.Models.Cart Cart { get; set; }
		public CartSettings CartSettings { get; set; }
	}
}
