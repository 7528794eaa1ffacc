/*
 * Shows the user's quotes in a swipe-enabled list. The adapter is created with the view model's
 * select command and recolors each row's labels after binding. Each time the list's scroll state
 * changes, the quote in the last visible row is passed to the view model's QuoteAppearingCommand.
 * This lets the view model learn how far into the loaded quotes the user has scrolled.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.Extensions;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Quote
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, IsCacheableFragment = false, AddToBackStack = false)]
    [Register("QuoteFragment")]
    public class QuoteFragment : BaseFragment<QuoteViewModel>
    {
        /// <summary>
        /// Stored so the scroll handler can read LastVisiblePosition.
        /// </summary>
        private SwipeToListView listView;

        protected override int FragmentId => Resource.Layout.fragment_quote;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            listView = view.FindViewById<SwipeToListView>(Resource.Id.list);

            if (listView != null)
            {
                // Fires on every scroll state change, not on every scrolled pixel, so the
                // appearing command runs a few times per gesture.
                listView.ScrollStateChanged += ListViewOnScrollStateChanged;

                // The select command is copied once, when the adapter is created; if the view
                // model is null at that point, the adapter keeps a null command.
                var adapter = new QuoteAdapter(Activity, (IMvxAndroidBindingContext)BindingContext)
                {
                    SelectQuoteCommand = ViewModel?.SelectQuoteCommand
                };

                listView.Adapter = adapter;
            }
        }

        private async void ListViewOnScrollStateChanged(object sender, Android.Widget.AbsListView.ScrollStateChangedEventArgs e)
        {
            // The bound stops the indexer below from reading past the loaded quotes, for example a
            // footer row whose position equals the count, or -1 when no row is shown; if the view
            // model or its list is null the comparison is false and nothing runs.
            if (this.listView != null && this.listView.LastVisiblePosition >= 0 && this.listView.LastVisiblePosition < this.ViewModel?.ModelList?.Count)
            {
                // With rows 0 to 9 on screen and 25 quotes loaded, ModelList[9] is passed to the
                // command.
                await this.ViewModel?.QuoteAppearingCommand?.ExecuteAsync(this.ViewModel?.ModelList[this.listView.LastVisiblePosition]);
            }
        }

        private class QuoteAdapter : MvxAdapter
        {
            public MvxCommand<QuoteItemViewModel> SelectQuoteCommand { get; set; }

            public QuoteAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            /// <summary>
            /// Counts by enumerating ItemsSource and reports 0 while no source is bound.
            /// </summary>
            public override int Count => ItemsSource?.Count() ?? 0;

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // After the base binds the row, the name label gets the primary color and the
                // detail labels the light gray text color.
                if (base.GetBindableView(convertView, dataContext, parent, templateId) is MvxFrameControl view)
                {
                    this.UpdateTextColor(view, Resource.Id.labelName, AppColors.PrimaryColor);

                    this.UpdateTextColor(view, Resource.Id.labelPlacedOn, AppColors.LightGrayTextColor);
                    this.UpdateTextColor(view, Resource.Id.labelRequestedDelivery, AppColors.LightGrayTextColor);
                    this.UpdateTextColor(view, Resource.Id.labelExpiresOn, AppColors.LightGrayTextColor);
                    this.UpdateTextColor(view, Resource.Id.labelPoNumber, AppColors.LightGrayTextColor);
                    this.UpdateTextColor(view, Resource.Id.labelNumberOfItems, AppColors.LightGrayTextColor);
                    this.UpdateTextColor(view, Resource.Id.labelTotal, AppColors.LightGrayTextColor);

                    return view;
                }

                return base.GetBindableView(convertView, dataContext, parent, templateId);
            }

            /// <summary>
            /// Controls missing from the row layout are skipped, because the lookup and the color
            /// call both tolerate null.
            /// </summary>
            private void UpdateTextColor(MvxFrameControl view, int controlId, System.Drawing.Color color)
            {
                var textView = view?.FindViewById<TextView>(controlId);
                textView?.SetTextColor(color.ToNativeColor());
            }
        }
    }
}
