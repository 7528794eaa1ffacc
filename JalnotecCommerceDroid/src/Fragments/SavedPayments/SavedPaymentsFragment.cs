/*
 * Lists saved payments in a swipe-capable list shown in the content frame of the main view.
 * OnViewCreated styles the toolbar and add button, creates SavedPaymentsAdapter with the view
 * model's select command, and binds Title. Each scroll-state change sends the model at the last
 * visible position to SavedPaymentsAppearingCommand. The adapter tags every row with its position
 * and routes both click and swipe completion to one handler. That handler finds the item by the
 * tag and runs the select command.
 */
using Android.App;
using Android.OS;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Jalnotec.Commerce.Droid.Fragments.Base;
using MvvmCross.Binding.BindingContext;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.SavedPayments;
using Android.Views;
using System.Linq;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using MvvmCross.Plugin.Color.Platforms.Android;
using Android.Graphics;
using Android.Content;
using System;
using Android.Runtime;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Fragments.SavedPayments
{
	[MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
	[Register("jalnotec.commerce.droid.fragments.SavedPaymentsFragment")]
	public class SavedPaymentsFragment : BaseFragment<SavedPaymentsViewModel>
	{
		protected override int FragmentId => Resource.Layout.Fragment_SavedPayment;
		protected override bool HasBackButton => true;
		private DefaultToolbar toolbar;
		private SvgImageView addCreditCardButton;

		private string title;
		/// <summary>
		/// The value is kept in the field, and the toolbar is updated only once SetupToolbar has
		/// found it.
		/// </summary>
		public string Title
		{
			get => title;
			set
			{
				title = value;
				if (toolbar != null)
					toolbar.TitleText = value;
			}
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			SetupToolbar();
			SetupAddCreditCardButton();

			var listView = view.FindViewById<SwipeToListView>(Resource.Id.savedPayment_list);
			if (listView != null)
			{
				listView.ScrollStateChanged += ListViewOnScrollStateChanged;

				// The command is read once here. If ViewModel is null at that moment, the adapter
				// keeps a null command and row taps do nothing.
				var adapter = new SavedPaymentsAdapter(Activity, listView, (IMvxAndroidBindingContext)BindingContext)
				{
					SelectSavedPaymentsCommand = ViewModel?.SelectSavedPaymentsCommand
				};
				listView.Adapter = adapter;
			}

			var set = this.CreateBindingSet<SavedPaymentsFragment, SavedPaymentsViewModel>();
			set.Bind(this).For(x => x.Title).To(vm => vm.Title);
			set.Apply();
		}

		private void SetupToolbar()
		{
			toolbar = View?.FindViewById<DefaultToolbar>(Resource.Id.toolbar_main);

			if (toolbar != null)
			{
				toolbar.HasBackButton = HasBackButton;
				toolbar.HasListOptions = false;
				toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
				toolbar.SetBackgroundColor(Color.White);
				toolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
			}
		}

		/// <summary>
		/// Tints the add icon with the primary color and loads it from the named SVG asset.
		/// </summary>
		private void SetupAddCreditCardButton()
		{
			addCreditCardButton = View?.FindViewById<SvgImageView>(Resource.Id.button_addCreditCard);
			addCreditCardButton.TintColor = AppColors.PrimaryColor;
			addCreditCardButton.ImagePath = "icon_add.svg";
		}

		public override void OnResume()
		{
			base.OnResume();
			AddGlobalLayoutListenerToRootView();
		}

		public override void OnPause()
		{
			// The keyboard is dismissed before the layout listener is detached, and both happen
			// before base.OnPause.
			DismissKeyboard();
			RemoveGlobalLayoutListenerFromRootView();
			base.OnPause();
		}

		/// <summary>
		/// Fires on every scroll-state change, not only when scrolling stops. The list is looked up
		/// again through View rather than captured. Example: with 10 models and position 9 last
		/// visible, ModelList[9] is sent.
		/// </summary>
		private async void ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			var lastVisiblePosition = View.FindViewById<SwipeToListView>(Resource.Id.savedPayment_list).LastVisiblePosition;
			// The bounds check keeps the index from 0 up to below the model count; a null view model
			// or list makes the comparison false and skips the call.
			if (lastVisiblePosition >= 0 && lastVisiblePosition < ViewModel?.ModelList?.Count)
			{
				await (ViewModel?.SavedPaymentsAppearingCommand?.ExecuteAsync(ViewModel?.ModelList[lastVisiblePosition]));
			}
		}

		private class SavedPaymentsAdapter : MvxAdapter
		{
			public MvxCommand<SavedPaymentsItemViewModel> SelectSavedPaymentsCommand { get; set;}

			private readonly SwipeToListView listView;

			public SavedPaymentsAdapter(Context context, SwipeToListView listView, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
			{
				this.listView = listView;
			}

			/// <summary>
			/// Counts by enumerating ItemsSource through the binding extension, and reports 0 while
			/// no source is set.
			/// </summary>
			public override int Count => ItemsSource?.Count() ?? 0;

			protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
			{
				// The row template must inflate a SwipeToListItemView, or this cast throws.
				var view = (SwipeToListItemView)base.GetBindableView(convertView, dataContext, parent, templateId);

				if (view != null)
				{
					// The position is stored in Tag so the click and swipe handlers can look the
					// item up later without the data context.
					var position = ItemsSource.GetPosition(dataContext);
					view.Tag = position;
					// Detaching before attaching leaves each recycled row with a single
					// subscription per event.
					view.OnClickCompleted -= ItemClickCompleted;
					view.OnClickCompleted += ItemClickCompleted;
					view.OnSwipeActionCompleted -= SwipeActionCompleted;
					view.OnSwipeActionCompleted += SwipeActionCompleted;
				}

				return view;
			}

			public override void NotifyDataSetChanged()
			{
				// When the source is cleared, visible rows are unhooked from this adapter's
				// handlers before the list refreshes.
				if (ItemsSource == null)
				{
					for (var i = 0; i < listView?.ChildCount; i++)
					{
						if (listView?.GetChildAt(i) is SwipeToListItemView child)
						{
							child.OnClickCompleted -= ItemClickCompleted;
							child.OnSwipeActionCompleted -= SwipeActionCompleted;
						}
					}
				}

				base.NotifyDataSetChanged();
			}

			/// <summary>
			/// Completing a swipe action opens the same detail as a click.
			/// </summary>
			private void SwipeActionCompleted(object sender, EventArgs args)
			{
				if (sender is SwipeToListItemView view)
				{
					ViewItemDetail(view);
				}
			}

			private void ItemClickCompleted(object sender, EventArgs args)
			{
				if (sender is SwipeToListItemView view)
				{
					ViewItemDetail(view);
				}
			}

			/// <summary>
			/// The boxed position in Tag indexes ItemsSource. For example, a row tagged 2 selects
			/// the third item.
			/// </summary>
			private void ViewItemDetail(SwipeToListItemView swipeToListItemView)
			{
				var pos = (int)swipeToListItemView?.Tag;

				var value = (SavedPaymentsItemViewModel)ItemsSource?.ElementAt(pos);
				if (value != null)
				{
					SelectSavedPaymentsCommand?.Execute(value);
				}
			}
		}
	}
}
