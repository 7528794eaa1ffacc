/*
 * Picks a cell layout for each list row from the type of its data context. Optional addresses get
 * a fixed-height address cell, address cell view models get the address list cell, and any other
 * item falls back to the search view layout. The template id passed in by the list is never used.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using Jalnotec.Commerce.Droid.Utilities;

namespace Jalnotec.Commerce.Droid.Fragments.Account
{
    public class AddressSelectingAdapter : MvxAdapter
    {
        public AddressSelectingAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext) { }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            View view = null;
            if (dataContext is OptionalAddressViewModel model)
            {
                view = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.address_cell);
                // The height is in dp: 114 when the optional address holds an address, 90 when
                // Address is null. It is turned into pixels for this context before being set as
                // the row's fixed height, with the width filling the parent.
                var cellHeight = model.Address != null ? 114 : 90;
                view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, MeasurementConverter.ConvertDpToPixels(Context, cellHeight));
            }
            else if (dataContext is AddressCellViewModel)
            {
                view = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.address_list_cell);
            }

            // The view stays null only when neither type matched, and then the search view layout
            // is used.
            if (view != null)
            {
                return view;
            }

            return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.list_search_view);
        }
    }
}
