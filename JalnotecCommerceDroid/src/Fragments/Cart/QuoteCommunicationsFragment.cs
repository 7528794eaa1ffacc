/*
 * Shows a quote's message thread in a full-screen list, with a text field at the bottom for
 * sending replies. OnViewCreated finds the toolbar, text field and list and creates the adapter
 * before building the binding set, because the bindings target those fields. Sections feed the
 * adapter, the placeholder feeds the field's hint, and the title feeds the toolbar. Pressing the
 * keyboard's Send action passes the typed text to the view model and clears the field. While the
 * fragment is resumed, the window resizes for the keyboard and a global layout listener sits on
 * the root view; OnPause undoes both. The nested adapter picks each row's layout and tints the
 * author label of every message.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Graphics;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;
using static AndroidX.Core.Graphics.BlendModeColorFilterCompat;

namespace Jalnotec.Commerce.Droid.Fragments.Cart
{
    [FullscreenFragmentPresentation(ActivityHostViewModelType = typeof(MainViewModel), FragmentContentId = Resource.Id.fullscreen, AddToBackStack = false, IsCacheableFragment = false)]
    [Register("QuoteCommunicationsFragment")]
    public class QuoteCommunicationsFragment : BaseFragment<QuoteCommunicationsViewModel>, TextView.IOnEditorActionListener
    {
        /// <summary>
        /// Created in SetupListView; it stays null when the layout has no list view.
        /// </summary>
        private QuoteCommunicationsAdapter quoteCommunicationsAdapter;
        private DefaultToolbar toolbar;

        private EditText editTextSendMessage;

        protected override ImageButton OverflowMenuButton => this.View?.FindViewById<ImageButton>(Resource.Id.imageButtonMore);

        protected override int FragmentId => Resource.Layout.fragment_quotecommunications;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The toolbar and adapter must exist before the binding set below is applied, since
            // both are binding targets.
            this.SetupToolbar();

            this.editTextSendMessage = view.FindViewById<EditText>(Resource.Id.cart_edit_text_send_message);
            this.editTextSendMessage.SetOnEditorActionListener(this);

            this.SetupListView();

            var bindingSet = this.CreateBindingSet<QuoteCommunicationsFragment, QuoteCommunicationsViewModel>();
            // Sections pass through the converter registered as ListViewGroup. The adapter expects
            // FlatListCellViewModel rows, with GroupTitle set only on header rows.
            bindingSet.Bind(quoteCommunicationsAdapter).For(o => o.ItemsSource).To(vm => vm.Sections).WithConversion("ListViewGroup");

            bindingSet.Bind(editTextSendMessage).For(e => e.Hint).To(vm => vm.MessagePlaceholder);

            bindingSet.Bind(toolbar).For(x => x.TitleText).To(vm => vm.Title);

            bindingSet.Apply();
        }

        /// <summary>
        /// The height runs down to the text field's on-screen top, less the toolbar and text field
        /// heights. For example, a field top at 1600 px, a 150 px toolbar and a 120 px field give a
        /// full-width layout 1330 px tall.
        /// </summary>
        public override LinearLayout.LayoutParams CreateTouchLayout()
        {
            var rect = new Rect();
            this.editTextSendMessage.GetGlobalVisibleRect(rect);
            var height = rect.Top - (this.toolbar.MeasuredHeight + this.editTextSendMessage.MeasuredHeight);

            return new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, height);
        }

        /// <summary>
        /// Returning true consumes the Send action; any other action returns false so the default
        /// editor handling still runs.
        /// </summary>
        public bool OnEditorAction(TextView sender, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Send)
            {
                // The command receives the text before the field is cleared on the next line.
                ViewModel?.SendMessageCommand?.Execute(sender.Text);
                sender.Text = string.Empty;
                return true;
            }

            return false;
        }

        public override void OnResume()
        {
            base.OnResume();
            // AdjustResize shrinks the window while the keyboard is open so the text field stays
            // visible; OnPause restores AdjustPan.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
            this.AddGlobalLayoutListenerToRootView();
        }

        public override void OnPause()
        {
            // The keyboard, the listener and the input mode are undone before base.OnPause runs.
            this.DismissKeyboard();
            this.RemoveGlobalLayoutListenerFromRootView();
            Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
            base.OnPause();
        }

        protected override void OnDataLoaded()
        {
            base.OnDataLoaded();
            this.RemoveKeyboardTouchViewIfNeeded();
        }

        private void SetupToolbar()
        {
            // With no root view, or no toolbar in the layout, the field stays null and styling is
            // skipped.
            this.toolbar = this.View?.FindViewById<DefaultToolbar>(Resource.Id.toolbar);
            if (this.toolbar != null)
            {
                this.toolbar.HasBackButton = this.HasBackButton;
                this.toolbar.HasListOptions = false;
                this.toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                this.toolbar.SetBackgroundColor(Color.White);
                this.toolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
            }
        }

        protected void SetupListView()
        {
            var listView = this.View?.FindViewById<MvxListView>(Resource.Id.list);
            if (listView != null)
            {
                // The fragment's binding context is cast to the Android binding context that
                // MvxAdapter requires.
                this.quoteCommunicationsAdapter = new QuoteCommunicationsAdapter(Activity, (IMvxAndroidBindingContext)BindingContext);
                listView.Adapter = this.quoteCommunicationsAdapter;
            }
        }

        /// <summary>
        /// Like BaseQuoteDetailsAdapter, but error rows and quote message rows are bound to their
        /// inner view models. Message rows use the admin message layout with a tinted author label.
        /// </summary>
        private class QuoteCommunicationsAdapter : MvxAdapter
        {
            public QuoteCommunicationsAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel item)
                {
                    MvxFrameControl view;
                    if (string.IsNullOrEmpty(item.GroupTitle))
                    {
                        if (item.ViewModel is DefaultErrorMessageCellViewModel errorMessageViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, item.ViewModel, parent, Resource.Layout.defaulterrormessagecellviewmodel);
                            view.DataContext = errorMessageViewModel;
                        }
                        else if (item.ViewModel is QuoteMessageViewModel quoteMessageViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, item.ViewModel, parent, Resource.Layout.quoteadminmessage_cell);

                            var authorTextView = view.FindViewById<TextView>(Resource.Id.quote_text_message_author);
                            var authorBackgroundDrawable = authorTextView.Background;
                            // The primary color is drawn over the author label's background with
                            // SrcAtop. Alpha 85 out of 255 then leaves the background at about one
                            // third opacity, while the author text keeps the full primary color.
                            authorBackgroundDrawable.SetColorFilter(CreateBlendModeColorFilterCompat((int)AppColors.PrimaryColor.ToNativeColor(), BlendModeCompat.SrcAtop));
                            authorBackgroundDrawable.SetAlpha(85);
                            authorTextView.SetTextColor(AppColors.PrimaryColor.ToNativeColor());

                            // The view is bound to the message itself rather than its
                            // FlatListCellViewModel wrapper.
                            view.DataContext = quoteMessageViewModel;
                        }
                        else
                        {
                            // Unlike the two branches above, this fallback binds the wrapper
                            // rather than its inner view model.
                            view = (MvxFrameControl)base.GetBindableView(convertView, dataContext, parent, Resource.Layout.defaultlabelcellviewmodel);
                        }

                        if (item.ViewModel is BaseCellViewModel baseCellViewModel)
                        {
                            view.ContentDescription = baseCellViewModel.TestLabel;
                        }
                    }
                    else
                    {
                        // Header rows get the same group layout and 8 dp bottom margin as in
                        // BaseQuoteDetailsAdapter.
                        view = (MvxFrameControl)base.GetBindableView(convertView, item, parent, Resource.Layout.listviewgroupcellviewmodel);
                        var titleView = view.FindViewById(Resource.Id.cellTitle);
                        var titleLayoutParams = (LinearLayout.LayoutParams)titleView.LayoutParameters;
                        titleLayoutParams.SetMargins(0, 0, 0, MeasurementConverter.ConvertDpToPixels(Context, 8));
                        titleView.LayoutParameters = titleLayoutParams;
                    }

                    return view;
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.defaultlabelcellviewmodel);
            }
        }
    }
}
