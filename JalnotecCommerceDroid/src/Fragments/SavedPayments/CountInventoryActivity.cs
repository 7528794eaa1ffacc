/*
 * Shows an inventory-count screen as an MvvmCross list. OnCreate inflates the layout, attaches a
 * CountInventoryAdapter to the list view and binds the activity's Title and its write-only
 * ShouldClearFocus to the view model. The adapter picks a row layout from the type of each
 * FlatListCellViewModel's inner view model and keeps one radio-options row, which it hands back
 * for every radio-options cell. OnResume and OnPause add and remove the base activity's global
 * layout listener.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.Activities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.SavedPayments
{
	[Activity(Label = "CountInventoryActivity", MainLauncher = false, NoHistory = true, Theme = "@style/AppTheme", WindowSoftInputMode=SoftInput.AdjustResize, LaunchMode = LaunchMode.SingleTop)]
	public class CountInventoryActivity : BaseActivity<Core.ViewModels.VMI.CountInventoryViewModel>
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.fragment_count_inventory);

			var listView = FindViewById<MvvmCross.Platforms.Android.Binding.Views.MvxListView>(Resource.Id.listView_countInventory);
			// The activity's binding context is cast to the Android binding interface that
			// MvxAdapter takes, so rows bind within the same binding setup as the activity.
			var adapter = new CountInventoryAdapter(this, (IMvxAndroidBindingContext)BindingContext);
			listView.Adapter = adapter;

			var set = this.CreateBindingSet<CountInventoryActivity, Core.ViewModels.VMI.CountInventoryViewModel>();
			set.Bind(this).For(o => o.Title).To(vm => vm.Title);
			// Bound by property name because ShouldClearFocus has no getter, and an expression
			// like o => o.ShouldClearFocus would not compile.
			set.Bind(this).For("ShouldClearFocus").To(vm => vm.ShouldClearFocus);
			set.Apply();
		}

		protected override void OnResume()
		{
			base.OnResume();
			AddGlobalLayoutListenerToRootView();
		}

		protected override void OnPause()
		{
			// Removed before base.OnPause, mirroring OnResume, so the listener is attached only
			// between resume and pause.
			RemoveGlobalLayoutListenerFromRootView();
			base.OnPause();
		}

		/// <summary>
		/// Only a true value acts; false leaves the keyboard and focus as they are.
		/// </summary>
		public bool ShouldClearFocus
		{
			set
			{
				if (value)
				{
					var view = (InputMethodManager) this.GetSystemService(Context.InputMethodService);
					// The keyboard is hidden with the focused view's window token before focus is
					// cleared; with no focused view, the token passed is null.
					view?.HideSoftInputFromWindow(this.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
					this.CurrentFocus?.ClearFocus();
				}
			}
		}
	}

	class CountInventoryAdapter : MvxAdapter
	{
		/// <summary>
		/// Built once and rebuilt only when it is null or its DataContext has been cleared.
		/// </summary>
		MvxFrameControl radioOptionsItemView;

		public CountInventoryAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context,
			bindingContext)
		{
		}

		/// <summary>
		/// Rows with a non-empty GroupTitle become headers, and only that branch reuses
		/// convertView. Every other FlatListCellViewModel row is inflated fresh by passing null.
		/// Items that are not FlatListCellViewModel fall back to the edit-text layout.
		/// </summary>
		protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
		{
			if (dataContext is FlatListCellViewModel flatListCellViewModel)
			{
				MvxFrameControl cellView;

				if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
				{
					if (flatListCellViewModel.ViewModel is RadioOptionsCellViewModel)
					{
						if (radioOptionsItemView == null || radioOptionsItemView.DataContext == null)
						{
							// Once built, the same row object is returned for later radio-options
							// cells without its DataContext being reassigned.
							radioOptionsItemView = (MvxFrameControl) base.GetBindableView(null, flatListCellViewModel, parent,
								Resource.Layout.listitem_RadioOptions);
							radioOptionsItemView.DataContext = dataContext;
						}

						cellView = radioOptionsItemView;
					}
					else if (flatListCellViewModel.ViewModel is Core.ViewModels.VMI.CountInventoryProductImageViewModel)
					{
						cellView = (MvxFrameControl) base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_ProductImage);
						cellView.DataContext = dataContext;
					}
					else if (flatListCellViewModel.ViewModel is Core.ViewModels.VMI.CountInventoryProductInfoViewModel)
					{
						cellView = (MvxFrameControl) base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_ProductInfo);
						cellView.DataContext = dataContext;
					}
					else if (flatListCellViewModel.ViewModel is Core.ViewModels.VMI.StaticActionBarViewModel)
					{
						cellView = (MvxFrameControl) base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.listitem_StaticActionBar);
						cellView.DataContext = dataContext;
					}
					else
					{
						// Unmatched cell types bind to the inner view model rather than the
						// wrapper, and get no explicit DataContext assignment.
						cellView = (MvxFrameControl) base.GetBindableView(null, flatListCellViewModel.ViewModel, parent, Resource.Layout.listitem_EditText);
					}

					// Applies to the cached radio row too, so its ContentDescription follows the
					// label of the latest radio cell requested.
					if (flatListCellViewModel.ViewModel is BaseCellViewModel cellViewModel)
					{
						cellView.ContentDescription = cellViewModel.TestLabel;
					}
				}
				else
				{
					cellView = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.listitem_FlatListHeader);
				}

				return cellView;
			}

			return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.listitem_EditText);
		}
	}
}
