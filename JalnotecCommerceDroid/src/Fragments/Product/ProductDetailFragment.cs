/*
 * Shows a product's details as one scrolling list of mixed sections and fades a pinned header in
 * as the list scrolls. Once the view exists, bindings copy the view model's detail-item count,
 * quantity-pricing flag and product number onto this fragment. Setting a non-zero count builds a
 * list adapter that chooses a layout from each item's view-model type. That adapter passes
 * selections and expand toggles from item views back here, where they go to the view model or to
 * analytics. The back-button click and adapter subscriptions added during setup are removed in
 * OnDestroyView, and the layout listener added in OnResume is removed in OnStop.
 */
using FFImageLoading.Svg.Platform;
using System;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Plugin.Color.Platforms.Android;
using ExpandableListView = Jalnotec.Commerce.Droid.Helpers.ExpandableListView;

namespace Jalnotec.Commerce.Droid.Fragments.Product
{
    /// <summary>
    /// Placed into the activity's content_frame container and added to the back stack, so Back
    /// returns to the previous screen, and not marked as cacheable.
    /// </summary>
    [MvxFragmentPresentation(
      FragmentContentId = Resource.Id.content_frame,
     AddToBackStack = true, IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.ProductDetailFragment")]
    public class ProductDetailFragment : BaseFragment<ProductDetailViewModel>, ViewTreeObserver.IOnScrollChangedListener
    {
        private readonly IAppConfigurationService appConfiguration;
        /// <summary>
        /// Used by the two analytics handlers, which report only expansions of attributes or
        /// specifications.
        /// </summary>
        private readonly ITrackingService trackingService;
        /// <summary>
        /// Pixel distance from the bottom of the in-list title row to the bottom of the pinned
        /// header, set by CalculateTitleViewOffset. It stays 0 until the delayed calculation runs,
        /// so any positive scroll before then shows the header fully.
        /// </summary>
        private float titleViewOffset;
        private int specificationsCount;

        protected override int FragmentId => Resource.Layout.fragment_product_detail;

        protected override bool HasBackButton => true;

        protected override ImageButton OverflowMenuButton => (ImageButton)Activity?.FindViewById(Resource.Id.button_overflow);

        /// <summary>
        /// Bound to DetailItems.Count. Every assignment except zero builds a new adapter, even when
        /// the value is unchanged.
        /// </summary>
        public int SpecificationsCount
        {
            get => specificationsCount;
            set
            {
                specificationsCount = value;
                SetupSpecificationsListView();
            }
        }

        /// <summary>
        /// Filled by a one-way binding and read only as an analytics property, so it is null until
        /// the binding delivers a value.
        /// </summary>
        public string ProductNumber { get; set; }

        /// <summary>
        /// Write-only binding target. Only true does anything: it inflates a bound pricing view
        /// over the window's root view, and each true assignment shows a new one. False is ignored.
        /// </summary>
        public bool ShouldPresentQuantityPricing
        {
            set
            {
                if (value)
                {
                    var bindingView = this.BindingInflate(Resource.Layout.view_product_quantity_pricing, null) as ProductQuantityPricingView;
                    bindingView.DataContext = ViewModel?.ProductPricing;

                    var view = (Activity).Window.DecorView.RootView;
                    bindingView.Show(view);
                }
            }
        }

        /// <summary>
        /// Both services are resolved from the MvvmCross container when the fragment is
        /// constructed, so they must be registered before this screen is shown.
        /// </summary>
        public ProductDetailFragment()
        {
            appConfiguration = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            trackingService = Mvx.IoCProvider.Resolve<ITrackingService>();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Makes sure the binding context exists before base creation, and before OnViewCreated
            // and BindingInflate use it.
            this.EnsureBindingContextIsSet();
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Wires the header first because applying the bindings below can set
            // SpecificationsCount at once, which builds the list inside the same view.
            SetupTitleHeader();

            var set = this.CreateBindingSet<ProductDetailFragment, ProductDetailViewModel>();
            set.Bind(this).For(f => f.SpecificationsCount).To(vm => vm.DetailItems.Count);
            // Bound by name because the property has no getter, so an expression that reads it
            // would not compile.
            set.Bind(this).For(nameof(ShouldPresentQuantityPricing)).To(vm => vm.ShouldPresentQuantityPricing).OneWay();
            set.Bind(this).For(f => f.ProductNumber).To(vm => vm.ProductNumber).OneWay();
            set.Apply();
        }

        public override void OnStart()
        {
            base.OnStart();

            // Assigning the current text back makes the TextView set it again. If the view is not
            // in the layout, nothing happens.
            var customTextView = View?.FindViewById<TextView>(Resource.Id.product_title_header_custom_text_view);
            if (customTextView != null)
            {
                customTextView.Text = customTextView.Text;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Paired with the removal in OnStop, so the listener exists only while the fragment is
            // resumed.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnStop()
        {
            DismissKeyboard();
            // Removed on every stop, matching the add on every resume, so a stop and resume cycle
            // never leaves two listeners.
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            var backButton = (ImageButton)View?.FindViewById(Resource.Id.button_back);
            // Undoes the subscription made in SetupTitleHeader, so the discarded button no longer
            // holds this fragment.
            backButton.Click -= BackButtonClick;

            var listView = View?.FindViewById<ExpandableListView>(Resource.Id.list_product_detail);
            // The type test is false for null, so a missing list skips the cleanup below.
            if (listView is ExpandableListView)
            {
                // Stops OnScrollChanged calls from a list whose view is being destroyed.
                listView.ViewTreeObserver.RemoveOnScrollChangedListener(this);
                if (listView.Adapter is ProductListViewAdapter adapter)
                {
                    adapter.SelectStyleTraitValueHandler -= SelectStyleTraitValueHandler;
                    adapter.SelectConfigurationValueHandler -= SelectConfigurationValueHandler;
                    adapter.SelectUnitOfMeasureHandler -= SelectUnitOfMeasureHandler;
                    adapter.SeeMoreAttributesHandler -= SeeMoreAttributesHandler;
                    adapter.ToggleSpecificationHandler -= ToggleSpecificationHandler;
                }
            }

            base.OnDestroyView();
        }

        /// <summary>
        /// Rebuilds the list adapter from scratch and reattaches this fragment's handlers and
        /// scroll listener. It runs on each non-zero SpecificationsCount assignment.
        /// </summary>
        private void SetupSpecificationsListView()
        {
             // With zero items no adapter is built, and any earlier adapter stays attached.
             if (SpecificationsCount == 0)
                return;

            var listView = View?.FindViewById<ExpandableListView>(Resource.Id.list_product_detail);
            var adapter = new ProductListViewAdapter(Activity, BindingContext as IMvxAndroidBindingContext, listView);
            // The handlers are subscribed before the adapter is attached to the list. The adapter
            // copies its current subscribers into item views as they bind, so they must already be
            // present.
            adapter.SelectStyleTraitValueHandler -= SelectStyleTraitValueHandler;
            adapter.SelectStyleTraitValueHandler += SelectStyleTraitValueHandler;

            adapter.SelectConfigurationValueHandler -= SelectConfigurationValueHandler;
            adapter.SelectConfigurationValueHandler += SelectConfigurationValueHandler;

            adapter.SelectUnitOfMeasureHandler -= SelectUnitOfMeasureHandler;
            adapter.SelectUnitOfMeasureHandler += SelectUnitOfMeasureHandler;

            adapter.SeeMoreAttributesHandler -= SeeMoreAttributesHandler;
            adapter.SeeMoreAttributesHandler += SeeMoreAttributesHandler;

            adapter.ToggleSpecificationHandler -= ToggleSpecificationHandler;
            adapter.ToggleSpecificationHandler += ToggleSpecificationHandler;

            listView.Adapter = adapter;
            listView.Initialize();

            // Removing first keeps exactly one registration on the shared observer when this
            // method runs again for the same list.
            listView.ViewTreeObserver.RemoveOnScrollChangedListener(this);
            listView.ViewTreeObserver.AddOnScrollChangedListener(this);

            // Waits one second so the rows are laid out before the scroll position and the title
            // row's position are measured. Every rebuild schedules another measurement.
            new Handler().PostDelayed(
                new Java.Lang.Runnable(() =>
                    {
                        // resolves specifying the right offset of the list
                        listView.EnsureCurrentScrollCalculate();

                        CalculateTitleViewOffset();
                    }),
                1000);
        }

        /// <summary>
        /// Measures visible on-screen rectangles. Example: a title row with top 300 and height 120
        /// ends at 420, and a header with top 0 and height 150 ends at 150, so the offset is 270.
        /// </summary>
        private void CalculateTitleViewOffset()
        {
            var listView = View?.FindViewById<ExpandableListView>(Resource.Id.list_product_detail);
            if (listView == null)
            {
                return;
            }

            // Uses the list's first child on screen. That is the title row only while the list is
            // at the top. If the row is not found, its rectangle stays empty, the offset comes out
            // negative, and any scroll shows the header fully.
            var productTitleView = listView.GetChildAt(0)?.FindViewById(Resource.Id.title_layout_product_title_layout);
            var productTitleViewVisibilityRect = new Rect();

            productTitleView?.GetGlobalVisibleRect(productTitleViewVisibilityRect);

            var productTitleHeader = View?.FindViewById(Resource.Id.layout_product_header);
            var productTitleHeaderVisibilityRect = new Rect();

            productTitleHeader?.GetGlobalVisibleRect(productTitleHeaderVisibilityRect);

            titleViewOffset = (productTitleViewVisibilityRect.Top + productTitleViewVisibilityRect.Height()) -
                (productTitleHeaderVisibilityRect.Top + productTitleHeaderVisibilityRect.Height());
        }

        /// <summary>
        /// Tints the back and overflow buttons with the app's primary color and hooks up the back
        /// click. Both buttons must exist in the layout because the casts are used without checks.
        /// </summary>
        private void SetupTitleHeader()
        {
            var backButton = (ImageButton)View?.FindViewById(Resource.Id.button_back);
            var tintList = ColorStateList.ValueOf(AppColors.PrimaryColor.ToNativeColor());
            backButton.ImageTintList = tintList;
            backButton.Click += BackButtonClick;

            var optionsButton = (SvgImageButton)View?.FindViewById(Resource.Id.button_overflow);
            optionsButton.ImageTintList = tintList;

            // force reload (reapply) the image source
            optionsButton.ImagePath = optionsButton.ImagePath;
        }

        private void BackButtonClick(object sender, EventArgs e)
        {
            // Passes the click to the activity's normal back handling, which pops this fragment
            // from the back stack.
            Activity?.OnBackPressed();
        }

        /// <summary>
        /// Runs on every scroll of the list's view tree and maps the scroll position to header
        /// opacity.
        /// </summary>
        public void OnScrollChanged()
        {
            var listView = View?.FindViewById<ExpandableListView>(Resource.Id.list_product_detail);
            if (listView == null)
            {
                return;
            }

            // The custom list works out this value itself. That is why the delayed
            // EnsureCurrentScrollCalculate call runs before the first measurement.
            var currentScrollY = listView.CurrentScrollY();

            float currentHeaderAlpha = 0;
            // Zero or upward scroll hides the header, and scroll past the offset shows it fully.
            // The division below is reached only when 0 < scroll <= offset, so the offset is
            // positive there.
            if (currentScrollY <= 0)
            {
                currentHeaderAlpha = 0;
            }
            else if (currentScrollY > titleViewOffset)
            {
                currentHeaderAlpha = 1;
            }
            else
            {
                // The 7th power keeps the header nearly invisible until the title has almost left.
                // With an offset of 270, scroll 135 gives 0.5^7 ≈ 0.008 and scroll 243 gives 0.9^7
                // ≈ 0.48.
                currentHeaderAlpha = (float)Math.Pow((currentScrollY / titleViewOffset), 7);
            }

            // Set header alpha depending on title offset ratio
            var productTitleHeader = View?.FindViewById(Resource.Id.layout_product_header);
            if (productTitleHeader != null)
            {
                productTitleHeader.Alpha = currentHeaderAlpha;
            }
        }

        /// <summary>
        /// This and the next two handlers pass adapter selections to the view model. If no view
        /// model is set, the event is dropped.
        /// </summary>
        private void SelectStyleTraitValueHandler(object sender, StyleValue args)
        {
            ViewModel?.SelectStyleTraitValue(args);
        }

        private void SelectConfigurationValueHandler(object sender, ConfigSectionOptionDto args)
        {
            ViewModel?.SelectConfigurationOption(args);
        }

        private void SelectUnitOfMeasureHandler(object sender, ProductUnitOfMeasure args)
        {
            ViewModel?.SelectUnitOfMeasure(args);
        }

        /// <summary>
        /// Only expansion is tracked, tagged with the current product number. Collapsing sends
        /// nothing.
        /// </summary>
        private void SeeMoreAttributesHandler(object sender, bool isExpanded)
        {
            if (isExpanded)
            {
                var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewAttributes, AnalyticsConstants.ScreenNameProductDetail)
                    .WithProperty(AnalyticsConstants.EventPropertyProductNumber, ProductNumber);
                trackingService.TrackEvent(analyticsEvent);
            }
        }

        /// <summary>
        /// Immutable payload that the list adapter builds when a specification row is toggled. It
        /// carries the row's id and title taken at toggle time.
        /// </summary>
        private class ToggleSpecificationEventArgs : EventArgs
        {
            public bool IsExpanded { get; private set; }

            public Guid SpecificationId { get; private set; }

            public string SpecificationTitle { get; private set; }

            public ToggleSpecificationEventArgs(bool isExpanded, Guid specificationId, string specificationTitle)
            {
                IsExpanded = isExpanded;
                SpecificationId = specificationId;
                SpecificationTitle = specificationTitle;
            }
        }

        /// <summary>
        /// Reports the specification id as a string, along with its title and the product number.
        /// Collapses are ignored.
        /// </summary>
        private void ToggleSpecificationHandler(object sender, ToggleSpecificationEventArgs args)
        {
            if (args.IsExpanded)
            {
                var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewSpecification, AnalyticsConstants.ScreenNameProductDetail)
                    .WithProperty(AnalyticsConstants.EventPropertySpecificationId, args.SpecificationId.ToString())
                    .WithProperty(AnalyticsConstants.EventPropertySpecificationName, args.SpecificationTitle)
                    .WithProperty(AnalyticsConstants.EventPropertyProductNumber, ProductNumber);
                trackingService.TrackEvent(analyticsEvent);
            }
        }

        /// <summary>
        /// Chooses each row's layout by testing its data context against view-model types in order,
        /// and the first match wins. Rows that match no type use the main product-detail layout.
        /// </summary>
        private class ProductListViewAdapter : MvxAdapter
        {
            /// <summary>
            /// Kept so NotifyDataSetChanged can reset the layout and walk the rows currently shown.
            /// </summary>
            private readonly MvxListView listView;

            public event EventHandler<StyleValue> SelectStyleTraitValueHandler;

            public event EventHandler<ConfigSectionOptionDto> SelectConfigurationValueHandler;

            public event EventHandler<ProductUnitOfMeasure> SelectUnitOfMeasureHandler;

            public event EventHandler<bool> SeeMoreAttributesHandler;

            public event EventHandler<ToggleSpecificationEventArgs> ToggleSpecificationHandler;

            public ProductListViewAdapter(Android.Content.Context context, IMvxAndroidBindingContext bindingContext, MvxListView listView) : base(context, bindingContext)
            {
                this.listView = listView;
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                // This local function captures only the adapter, so every call yields an equal
                // delegate. That lets the -= below remove the one added when a recycled view was
                // bound earlier.
                void onSeeMoreButtonClick(object sender, bool isExpanded)
                {
                    SeeMoreAttributesHandler?.Invoke(this, isExpanded);
                }

                if (dataContext is ProductDetailsGeneralInfoViewModel viewModel)
                {
                    var bindingView = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_info) as ProductDetailInfoItemView;
                    var gridView = bindingView.FindViewById<MvxGridView>(Resource.Id.grid_product_detail_thumbnails);
                    // Each bind creates a new thumbnail adapter whose full-screen command comes
                    // from this row's view model.
                    var adapter = new ProductThumbnailsAdapter(Context, BindingContext)
                    {
                        fullScreenCommand = viewModel.SelectProductImageCommand
                    };

                    gridView.Adapter = adapter;
                    bindingView.DataContext = dataContext;
                    return bindingView;
                }

                if (dataContext is ProductDetailDocumentsViewModel)
                {
                    return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_docs);
                }

                if (dataContext is ProductDetailItemViewModel item)
                {
                     var bindingView = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_specification) as ExpandableListItemView;
                    // Removing before adding leaves a single subscription when the convertView is
                    // a recycled row.
                    bindingView.OnItemToggle -= ItemToggleHandler;
                    bindingView.OnItemToggle += ItemToggleHandler;

                    return bindingView;
                }

                if (dataContext is ProductDetailDescriptionViewModel)
                {
                    return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_description);
                }

                if (dataContext is ProductSelectionViewModel)
                {
                    var bindingView = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_switcher)
                        as ProductSideScrollViewWrapper;
                    // Hides the top border of the product switcher row.
                    bindingView.SetTopBorderHidden(true);
                    return bindingView;
                }

                if (dataContext is ProductDetailAttributesViewModel)
                {
                    var bindingView = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_attributes)
                        as ProductDetailAttributesView;
                    bindingView.OnSeeMoreButtonClick -= onSeeMoreButtonClick;
                    bindingView.OnSeeMoreButtonClick += onSeeMoreButtonClick;
                    bindingView.DataContext = dataContext;
                    return bindingView;
                }

                if (dataContext is ProductDetailPriceViewModel)
                {
                    return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_price);
                }

                if (dataContext is ProductDetailStyleTraitsViewModel)
                {
                    var bindingView = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_style_traits) as ProductDetailStyleTraitsView;
                    bindingView.DataContext = dataContext;

                    // Inside the adapter, the event name refers to its current delegate list. The
                    // view therefore gets a snapshot of the fragment's subscribers as they stand
                    // at bind time, and later subscriptions are not included.
                    bindingView.SelectStyleTraitValueHandler -= SelectStyleTraitValueHandler;
                    bindingView.SelectStyleTraitValueHandler += SelectStyleTraitValueHandler;

                    return bindingView;
                }

                if (dataContext is ProductDetailFixedConfigurationViewModel)
                {
                    return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_configuration_fixed);
                }

                if (dataContext is ProductDetailStandardConfigurationViewModel)
                {
                    var bindingView = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_configuration_std) as ProductDetailStandardConfigurationView;
                    bindingView.DataContext = dataContext;

                    // Same snapshot pattern as the style traits row, so configuration choices
                    // reach the fragment's handler directly.
                    bindingView.SelectConfigurationValueHandler -= SelectConfigurationValueHandler;
                    bindingView.SelectConfigurationValueHandler += SelectConfigurationValueHandler;

                    return bindingView;
                }

                if (dataContext is ProductDetailAddToCartViewModel)
                {
                    var bindingView = base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_add_to_cart) as ProductDetailAddToCartView;
                    bindingView.DataContext = dataContext;

                    // Same snapshot pattern, used for unit-of-measure selection in the add-to-cart
                    // row.
                    bindingView.SelectUnitOfMeasureHandler -= SelectUnitOfMeasureHandler;
                    bindingView.SelectUnitOfMeasureHandler += SelectUnitOfMeasureHandler;

                    return bindingView;
                }

                if (dataContext is DefaultButtonViewModel)
                {
                    return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_default_button);
                }
                
                // Fallback for every data context not matched above.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_main_product_detail);
            }

            // Reads the item from the toggled view's current data context, so the event reports
            // the id and title of the item the view is bound to now.
            private void ItemToggleHandler(object sender, bool isExpanded)
            {
                if ((sender as ExpandableListItemView)?.DataContext is ProductDetailItemViewModel item)
                {
                    ToggleSpecificationHandler?.Invoke(this, new ToggleSpecificationEventArgs(isExpanded, item.Id, item.Title));
                }
            }

            /// <summary>
            /// When the source is cleared, resets the custom layout and detaches the relayed
            /// handlers from the rows on screen. Then it performs the normal refresh.
            /// </summary>
            public override void NotifyDataSetChanged()
            {
                if (ItemsSource == null)
                {
                    if (listView is ExpandableListView expandableListView)
                    {
                        expandableListView.ResetLayout();
                    }

                    // remove all events handlers
                    for (var i = 0; i < listView.ChildCount; i++)
                    {
                        var childView = listView.GetChildAt(i);

                        if (childView is ProductDetailStyleTraitsView productDetailStyleTraitsView)
                        {
                            // Removes the same delegate snapshot that GetBindableView added, as
                            // long as the fragment's subscribers have not changed since.
                            productDetailStyleTraitsView.SelectStyleTraitValueHandler -= SelectStyleTraitValueHandler;
                        }

                        if (childView is ProductDetailStandardConfigurationView productDetailStandardConfigurationView)
                        {
                            productDetailStandardConfigurationView.SelectConfigurationValueHandler -= SelectConfigurationValueHandler;
                        }

                        if (childView is ProductDetailAddToCartView productDetailAddToCartView)
                        {
                            productDetailAddToCartView.SelectUnitOfMeasureHandler -= SelectUnitOfMeasureHandler;
                        }
                    }
                }

                base.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Grid adapter for product thumbnails. Each ProductImage button runs fullScreenCommand
        /// with the image it shows.
        /// </summary>
        public class ProductThumbnailsAdapter : MvvmCross.Platforms.Android.Binding.Views.MvxAdapter
        {
            /// <summary>
            /// Assigned by the list adapter from the general-info view model. If it is null, clicks
            /// do nothing.
            /// </summary>
            public MvxCommand<ProductImage> fullScreenCommand { get; set; }

            public ProductThumbnailsAdapter(Android.Content.Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is ProductImage viewModel)
                {
                    // Passing null instead of convertView inflates a new view each time, so a
                    // button never keeps the tag or handler from another image.
                    var view = base.GetBindableView(null, viewModel, parent, Resource.Layout.view_item_product_detail_thumbnail) as FrameLayout;
                    var button = view.FindViewById<SvgImageButton>(Resource.Id.button_product_detail_thumbnail_full_screen);
                    button.Click -= OnItemClickHandler;
                    button.Click += OnItemClickHandler;
                    button.ImageTintList = ColorStateList.ValueOf(AppColors.PrimaryColor.ToNativeColor());

                    var tag = new ProductImageTag
                    {
                        productImage = viewModel
                    };
                    // The tag key is the button's own id. OnItemClickHandler reads the tag back
                    // with button.Id, which matches because the button was found by that id.
                    button.SetTag(Resource.Id.button_product_detail_thumbnail_full_screen, tag);
                    return view;
                }
                
                // Items that are not ProductImage use recycled views and get no click handler.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.view_item_product_detail_thumbnail);
            }

            private void OnItemClickHandler(object sender, EventArgs args)
            {
                var button = sender as SvgImageButton;
                // A sender that is not an SvgImageButton is ignored.
                if (button is SvgImageButton)
                {
                    var tag = (ProductImageTag)button.GetTag(button.Id);
                    var viewModel = tag.productImage;
                    fullScreenCommand?.Execute(viewModel);
                }
            }

            /// <summary>
            /// Derives from Java.Lang.Object because Android view tags must be Java objects. The
            /// wrapper carries the managed ProductImage across the tag.
            /// </summary>
            private class ProductImageTag : Java.Lang.Object
            {
                public ProductImage productImage;
            }
        }
    }
}
