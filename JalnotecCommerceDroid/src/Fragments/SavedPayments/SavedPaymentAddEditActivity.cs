/*
 * Builds a form screen for CreditCardViewModel as one list. OnCreate attaches a
 * SaveEditCreditCardAdapter and binds its ItemsSource to the view model's Sections through the
 * ListViewGroup converter, along with the write-only ShouldClearFocus trigger. The adapter chooses
 * a row layout from the type of each FlatListCellViewModel's inner view model, inflating most rows
 * fresh. It keeps a single TokenExWebViewItem and returns it for every TokenEx cell, resetting its
 * height from the cell's Mode on each request. Rows with a non-empty GroupTitle render as section
 * headers.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Views;
using Jalnotec.Commerce.Droid.Activities;
using Jalnotec.Commerce.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using Jalnotec.Commerce.Core.ViewModels.SavedPayments;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Runtime;
using Android.Views.InputMethods;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Fragments.SavedPayments
{
	[Activity(Label = "SavedPaymentAddEditActivity", MainLauncher = false, NoHistory = true, Theme = "@style/AppTheme", WindowSoftInputMode=SoftInput.AdjustResize, LaunchMode = LaunchMode.SingleTop)]
	public class SavedPaymentAddEditActivity : BaseActivity<CreditCardViewModel>
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.Activity_SaveEditCreditCard);

			var listView = FindViewById<MvxListView>(Resource.Id.saveEditCreditCardList);
			var adapter = new SaveEditCreditCardAdapter(this, (IMvxAndroidBindingContext)BindingContext);
			listView.Adapter = adapter;

			var set = this.CreateBindingSet<SavedPaymentAddEditActivity, CreditCardViewModel>();
			// A name string is needed because the property is set-only and cannot appear in a
			// binding expression.
			set.Bind(this).For("ShouldClearFocus").To(vm => vm.ShouldClearFocus);
			// The adapter expects the converted items to be FlatListCellViewModel wrappers;
			// anything else gets the edit-text layout.
			set.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.Sections).WithConversion("ListViewGroup");
			set.Apply();
		}

		/// <summary>
		/// Only true acts. It hides the keyboard using the focused view's window token, then clears
		/// focus.
		/// </summary>
		public bool ShouldClearFocus
		{
			set
			{
				if (value)
				{
					var view = (InputMethodManager)GetSystemService(InputMethodService);
					view?.HideSoftInputFromWindow(CurrentFocus?.WindowToken, HideSoftInputFlags.None);
					CurrentFocus?.ClearFocus();
				}
			}
		}
	}

	internal class SaveEditCreditCardAdapter : MvxAdapter
	{
		/// <summary>
		/// Created on the first TokenEx cell and returned for every later one, so the web view
		/// inside is not inflated again when the list re-requests that row.
		/// </summary>
		private TokenExWebViewItem webViewItem;

		public SaveEditCreditCardAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
		{
		}

		/// <summary>
		/// Dispatch order matters: the TokenEx check runs first and returns early, so that row
		/// never reaches the ContentDescription step below. The typed branches pass a null
		/// convertView, which forces fresh inflation.
		/// </summary>
		protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
		{
			if (dataContext is FlatListCellViewModel flatListCellViewModel)
			{
				MvxFrameControl cellView;

				if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
				{

					if (flatListCellViewModel.ViewModel is TokenExCellViewModel tokenExCellViewModel)
					{
						if (webViewItem == null)
						{
							// Inflated from the TokenExCellViewModel, then given the wrapping
							// FlatListCellViewModel as its DataContext.
							webViewItem = (TokenExWebViewItem)base.GetBindableView(convertView, tokenExCellViewModel, parent, Resource.Layout.listitem_tokenex);
							webViewItem.DataContext = flatListCellViewModel;
						}

						// Skipped while the item has no layout parameters. Heights are Android
						// pixels: 280 for Number mode and 140 for every other mode.
						if (webViewItem.LayoutParameters != null)
						{
							if (tokenExCellViewModel.Mode != TokenExViewMode.Number)
							{
								webViewItem.LayoutParameters.Height = 140;
							}
							else
							{
								webViewItem.LayoutParameters.Height = 280;
							}
						}

						return webViewItem;
					}
					else if (flatListCellViewModel.ViewModel is DefaultTextCellViewModel)
					{
						cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_DefaultText);
					}
					else if (flatListCellViewModel.ViewModel is DefaultPickerTextCellViewModel)
					{
						cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_DefaultPickerText);
					}
					else if (flatListCellViewModel.ViewModel is DefaultSwitchCellViewModel)
					{
						cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_DefaultSwitch);
					}
					else if (flatListCellViewModel.ViewModel is TextPickerCellViewModel)
					{
						cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_TextPicker);
					}
					else if (flatListCellViewModel.ViewModel is OptionalAddressViewModel)
					{
						cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_Confirmation_OptionalAddress);
					}
					else if (flatListCellViewModel.ViewModel is CellGroupViewModel)
					{
						// Uses the header layout but binds to the inner CellGroupViewModel, unlike
						// GroupTitle headers, which bind to the wrapper.
						cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel.ViewModel, parent, Resource.Layout.listitem_FlatListHeader);
					}
					else if (flatListCellViewModel.ViewModel is ListViewButtonViewModel)
					{
						cellView = (MvxFrameControl)base.GetBindableView(null, flatListCellViewModel.ViewModel, parent, Resource.Layout.listitem_ListViewButton);
					}
					else
					{
						// The fallback branch reuses convertView, unlike the typed branches above.
						cellView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel.ViewModel, parent, Resource.Layout.listitem_EditText);
					}

					// TestLabel becomes the row's ContentDescription for any BaseCellViewModel row
					// except the TokenEx item.
					if (flatListCellViewModel.ViewModel is BaseCellViewModel cellViewModel)
					{
						cellView.ContentDescription = cellViewModel.TestLabel;
					}
				}
				else
				{
					cellView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.listitem_FlatListHeader);
				}

				return cellView;
			}

			return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.listitem_EditText);
		}
	}
}
