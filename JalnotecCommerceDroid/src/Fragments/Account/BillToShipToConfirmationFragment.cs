/*
 * Full-screen confirmation step for the bill-to and ship-to choice, shown in the main activity
 * with a back button. Once the base view exists, a private adapter picks one layout per row by
 * inspecting FlatListCellViewModel wrappers. The fragment listens for row taps itself. The
 * toolbar's cancel button, back-button visibility and title are bound to the view model. A tap
 * only acts when the row wraps a default action cell.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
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
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace Jalnotec.Commerce.Droid.Fragments.Account
{
    [FullscreenFragmentPresentation(
        ActivityHostViewModelType = typeof(MainViewModel),
        FragmentContentId = Resource.Id.fullscreen)]
    [Register("jalnotec.commerce.droid.fragments.BillToShipToConfirmationFragment")]
    public class BillToShipToConfirmationFragment : BaseFragment<BillToShipToViewModel>, AdapterView.IOnItemClickListener
    {
        protected override int FragmentId =>  Resource.Layout.change_customer_confirmation_fragment;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The list is looked up on the fragment's View, which exists only after the base
            // OnViewCreated call above.
            MvxListView listView = View?.FindViewById<MvxListView>(Resource.Id.data_list);
            var adapter = new ChangeCustomerAdapter(Activity, (IMvxAndroidBindingContext)BindingContext);
            listView.Adapter = adapter;
            // The fragment handles taps through its own IOnItemClickListener implementation rather
            // than a bound item-click command.
            listView.OnItemClickListener = this;
            SetupToolbar();
        }

        private void SetupToolbar()
        {
            // The cast to SignInToolbar gives access to its cancelButton. The "HasBackButton" and
            // "ToolBarTitle" bindings are by property-name string, so they resolve at runtime
            // against this view.
            var toolbar = (SignInToolbar)View.FindViewById(Resource.Id.toolbar);

            var set = this.CreateBindingSet<BillToShipToConfirmationFragment, BillToShipToViewModel>();
            set.Bind(toolbar.cancelButton).To(vm => vm.CancelCommand);

            set.Bind(toolbar).For("HasBackButton").To(vm => vm.HasBackButton);
            set.Bind(toolbar).For("ToolBarTitle").To(vm => vm.Title);

            set.Apply();
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // Rows built by ChangeCustomerAdapter are frame controls, and any other tapped view is
            // ignored.
            if (!(view is MvxFrameControl frameControl))
            {
                return;
            }

            // The cast relies on each row's data context being the FlatListCellViewModel the
            // adapter bound it to.
            var item = (FlatListCellViewModel) frameControl.DataContext;
            if (item != null)
            {
                // Only a DefaultActionCellViewModel row reacts to a tap. Its ActionLink command
                // runs with the cell itself as the parameter, and nothing happens if ActionLink is
                // null.
                if (item.ViewModel is DefaultActionCellViewModel addNewVm)
                {
                    addNewVm.ActionLink?.Execute(addNewVm);
                }
            }
        }

        /// <summary>
        /// Maps each FlatListCellViewModel to a layout. A row with a group title becomes a group
        /// header. An untitled row is chosen by its wrapped view model: a pick-up location, an
        /// optional address or radio options each get their own cell, and anything else gets the
        /// link-edit cell. A non-flat item falls back to the search view layout. The incoming
        /// template id is ignored.
        /// </summary>
        private class ChangeCustomerAdapter : MvxAdapter
        {
            public ChangeCustomerAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext) {}

            protected override View GetBindableView(View convertView,object dataContext, ViewGroup parent, int templateId)
            {
                var flatListCellViewModel = dataContext as FlatListCellViewModel;
                if (flatListCellViewModel != null)
                {
                    if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
                    {
                        if (flatListCellViewModel.ViewModel is PickUpLocationViewModel)
                        {
                            return (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.pick_up_location_cell);
                        }
                        else if (flatListCellViewModel.ViewModel is OptionalAddressViewModel)
                        {
                            var view = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.address_selecting_cell);
                            // Only this branch assigns the wrapper as DataContext again after the
                            // view is obtained. The other branches rely on the base call's binding
                            // alone.
                            view.DataContext = flatListCellViewModel;
                            return view;
                        }
                        else if (flatListCellViewModel.ViewModel is RadioOptionsCellViewModel)
                        {
                            return (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.profile_carrier_cell);
                        }
                        else
                        {
                            return (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.link_edit_cell);
                        }
                    }
                    else
                    {
                        return (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.flat_list_group_cell);
                    }
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.list_search_view);
            }
        }
    }
}
