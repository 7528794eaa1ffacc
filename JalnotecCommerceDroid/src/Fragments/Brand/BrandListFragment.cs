/*
 * Shows the brand list under a search header that drives an autocomplete dropdown. The view model
 * pushes state into the fragment through write-only properties that are bound in OnViewCreated.
 * The loading flag hides the spinner, the show flag fades the dropdown container in or out, and
 * the result count resizes the container with an animated height change capped at
 * MaximumNumberAutocompleteRows. The list adapter draws every section as a BrandListSectionView
 * and passes it the SelectBrandCommand bound from the view model. When the fragment stops, it
 * dismisses the keyboard and removes the root view's global layout listener.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.ViewModels.Brand;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Platforms.Android.Presenters;
using System;
using Microsoft.AppCenter;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Commands;
using Android.Content;
using Android.Runtime;
using System.Linq;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.Brand
{
    [MvxFragmentPresentation(
    FragmentContentId = Resource.Id.content_frame,
    AddToBackStack = false,
    IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.BrandListFragment")]
    public class BrandListFragment : BaseFragment<BrandListViewModel>
    {
        /// <summary>
        /// Both the fade and the resize animations use this same duration.
        /// </summary>
        private const int AnimationDuration = 250;
        /// <summary>
        /// Height of one autocomplete row in dp; it is converted to pixels and multiplied by the
        /// number of rows shown.
        /// </summary>
        private const float AutocompleteBrandRowHeight = 68f;

        protected override int FragmentId => Resource.Layout.fragment_brandList;
        protected override bool HasBackButton => true;
        protected override ImageButton OverflowMenuButton => Activity.FindViewById<ImageButton>(Resource.Id.actionbar_btnfilter);

        /// <summary>
        /// Filled by binding. If it is 0, the row-count setter sizes the container to zero rows,
        /// which leaves only the 8 dp padding.
        /// </summary>
        public int MaximumNumberAutocompleteRows { get; set; }

        public bool IsAutocompleteLoading
        {
            set
            {
                // The spinner is hidden only once loading has finished and a results list exists.
                // Nothing here makes it visible again.
                if (!value && ViewModel.AutocompleteResults != null)
                {
                    var loadingSpinnerView = View?.FindViewById<FrameLayout>(Resource.Id.loadingSpinner);
                    if (loadingSpinnerView != null)
                    {
                        loadingSpinnerView.Visibility = ViewStates.Gone;
                    }
                }
            }
        }

        public bool ShouldShowAutocompleteResults
        {
            set
            {
                AnimateAutocompleteContainer(value);
            }
        }

        /// <summary>
        /// A count of zero is treated as the maximum, so an empty result set opens the container to
        /// full height. Example with a maximum of 4: a count of 2 gives 2 * px(68) + px(8); a count
        /// of 10 is capped at 4 rows; a count of 0 also gives 4 rows.
        /// </summary>
        public int AutocompleteResultRowsCount
        {
            set
            {
                if (value == 0)
                {
                    value = MaximumNumberAutocompleteRows;
                }
                else
                {
                    value = Math.Min(MaximumNumberAutocompleteRows, value);
                }
                // The animation starts from the container's current pixel height.
                // autocompleteContainer is assigned in OnViewCreated before the bindings are
                // applied, so it is set by the time a value arrives here.
                var oldHeight = autocompleteContainer.Height;
                var newHeight = ((value * MeasurementConverter.ConvertDpToPixels(Context, AutocompleteBrandRowHeight)) + MeasurementConverter.ConvertDpToPixels(Context, 8f));
                var animation = AnimatorsHelper.ResizeAnimator(autocompleteContainer, oldHeight, newHeight);
                animation.SetDuration(AnimationDuration);
                animation.Start();
            }
        }

        private NavigationBarView navigationHeaderView;
        private LinearLayout autocompleteContainer;
        private View autocompleteShadowView;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            HasOverflowMenu = true;

            navigationHeaderView = View?.FindViewById<NavigationBarView>(Resource.Id.navigationHeader);
            navigationHeaderView.SetBackgroundColor(Android.Graphics.Color.White);
            // Set on the header view, presumably so the view model hears about each keystroke
            // rather than only a finished entry.
            navigationHeaderView.ShouldNotifyViewModelOnEveryKeyStroke = true;

            autocompleteContainer = View?.FindViewById<LinearLayout>(Resource.Id.autocompleteContainer);
            // The container starts as Gone, so the first request to show it passes the same-state
            // check in AnimateAutocompleteContainer and fades in.
            autocompleteContainer.Visibility = ViewStates.Gone;
            autocompleteShadowView = View?.FindViewById<View>(Resource.Id.autocompleteShadowView);

            var listView = View.FindViewById(Resource.Id.brandListView) as ExpandableBrandListView;
            BrandListAdapter adapter = new BrandListAdapter(Activity, BindingContext as IMvxAndroidBindingContext, listView);
            listView.Adapter = adapter;
            var bindingSet = this.CreateBindingSet<BrandListFragment, BrandListViewModel>();
            // This binds to the adapter's write-only property by name; the adapter stores the
            // command and hands it to every section view it creates.
            bindingSet.Bind(adapter).For(nameof(adapter.SelectBrandCommand)).To(vm => vm.SelectBrandCommand);
            bindingSet.Bind(this).For(nameof(IsAutocompleteLoading)).To(vm => vm.IsAutocompleteLoading);
            bindingSet.Bind(this).For(nameof(ShouldShowAutocompleteResults)).To(vm => vm.ShouldShowAutocompleteResults);
            // This binds through the nested path AutocompleteResults.Count, so the setter receives
            // the count of the current results list.
            bindingSet.Bind(this).For(nameof(AutocompleteResultRowsCount)).To(vm => vm.AutocompleteResults.Count);
            bindingSet.Bind(this).For(o => o.MaximumNumberAutocompleteRows).To(vm => vm.MaximumNumberAutocompleteRows);
            bindingSet.Apply();
        }

        public override void OnStop()
        {
            // The keyboard is dismissed and the layout listener removed before the base OnStop
            // runs.
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }

        /// <summary>
        /// Does nothing if the container is already in the target state. When animated, a fade-in
        /// makes the container visible before it starts, and a fade-out hides it at the end.
        /// </summary>
        private void AnimateAutocompleteContainer(bool show, bool animated = true)
        {
            var newVisibility = show ? ViewStates.Visible : ViewStates.Gone;

            if (newVisibility == autocompleteContainer.Visibility)
            {
                return;
            }

            if (animated)
            {
                if (show)
                {
                    autocompleteContainer.Visibility = ViewStates.Visible;
                }
                // On show, alpha goes from 0 to 1; on hide, it goes from 1 to 0.
                var alphaAnimation = AnimatorsHelper.AlphaAnimation(show ? 0f : 1f, show ? 1f : 0f, AnimationDuration);
                alphaAnimation.AnimationEnd += (s, ea) =>
                {
                    // For a fade-in the container is already Visible, so this handler only changes
                    // anything at the end of a fade-out, when it sets the container to Gone.
                    autocompleteContainer.Visibility = newVisibility;
                };
                autocompleteContainer.StartAnimation(alphaAnimation);
            }
            else
            {
                autocompleteContainer.Visibility = newVisibility;
            }
        }

        class BrandListAdapter : MvxAdapter
        {
            MvxListView listView;
            /// <summary>
            /// Filled through the SelectBrandCommand setter and copied onto each section view in
            /// GetBindableView. A view created before the binding delivers the command keeps
            /// whatever value was stored at that time.
            /// </summary>
            MvxCommand<Jalnotec.Commerce.API.Models.Brand> selectBrandCommand;
            public MvxCommand<Jalnotec.Commerce.API.Models.Brand> SelectBrandCommand
            {
                set
                {
                    selectBrandCommand = value;
                }
            }

            public BrandListAdapter(Context context, IMvxAndroidBindingContext bindingContext, MvxListView listView) : base(context, bindingContext)
            {
                this.listView = listView;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // templateId is ignored, and every row uses brand_list_section_view. The data
                // context is set explicitly as a BrandListSectionViewModel, so an item of any
                // other type gives the view a null context.
                var itemView = (BrandListSectionView)base.GetBindableView(convertView, dataContext, parent, Resource.Layout.brand_list_section_view);
                itemView.DataContext = dataContext as BrandListSectionViewModel;
                itemView.SelectBrandCommand = selectBrandCommand;
                return itemView;
            }
        }
    }
}
