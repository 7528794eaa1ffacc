/*
 * Shows the quote discount list in the main screen's content frame and routes edits and
 * calculation-method choices from list rows back to QuoteAllViewModel. The fragment builds a
 * private adapter, subscribes to its SelectCalculationMethodHandler event, and forwards each
 * choice to ViewModel.SelectCalculationMethod. The adapter picks a row layout from each
 * FlatListCellViewModel and attaches itself to each discount row's percent field for focus and
 * editor-action callbacks. It remembers the field being edited in currentEditText and pushes its
 * text to the row's view model through ChangeQuantity when the field loses focus or Done is
 * pressed.
 */
using System;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Droid.Fragments.Quote
{
    [MvxFragmentPresentation(typeof(Core.ViewModels.Menu.MainViewModel), Resource.Id.content_frame)]
    [Register(nameof(QuoteAllFragment))]
    public class QuoteAllFragment : BaseFragment<QuoteAllViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_quote_all;
        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var listView = view.FindViewById<MvxListView>(Resource.Id.quoteItemsListView);
            // The adapter gets the fragment's binding context, cast to the Android interface
            // MvxAdapter takes, and this fragment so it can reach the Activity and root view to
            // hide the keyboard.
            var adapter = new QuoteAllItemsAdapter(Context, this, (IMvxAndroidBindingContext)BindingContext);
            // This must happen before the adapter builds rows, because each row is given the
            // event's delegate value at bind time; rows bound before this line would forward to no
            // one.
            adapter.SelectCalculationMethodHandler += SelectCalculationMethodHandler;
            listView.Adapter = adapter;

            var clearButton = view.FindViewById<Button>(Resource.Id.quoteClearButton);
            var calculateQuoteButton = view.FindViewById<Button>(Resource.Id.quoteCalculateQuoteButton);
            // Both buttons take the app's primary color, converted to an Android color.
            clearButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
            calculateQuoteButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());

            var bindingSet = this.CreateBindingSet<QuoteAllFragment, QuoteAllViewModel>();
            bindingSet.Apply();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Paired with the removal in OnPause, so the root layout listener is attached only
            // while the fragment is resumed.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnPause()
        {
            // The keyboard is dismissed before the listener is removed and before the base pause
            // runs.
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnPause();
        }

        /// <summary>
        /// Only the chosen CalculationMethod (Item2) is passed on; the discount row's view model in
        /// Item1 is not looked at here.
        /// </summary>
        private void SelectCalculationMethodHandler(object sender, Tuple<QuoteAllDiscountViewModel, CalculationMethod> args)
        {
            ViewModel?.SelectCalculationMethod(args.Item2);
        }
        
        /// <summary>
        /// Row adapter that also serves as the focus and Done-key listener for every percent field
        /// it binds, so edits are committed in one place.
        /// </summary>
        private class QuoteAllItemsAdapter : MvxAdapter, View.IOnFocusChangeListener, TextView.IOnEditorActionListener
        {
            private readonly QuoteAllFragment hostingFragment;
            /// <summary>
            /// Percent field that last gained focus; null when none is being edited. OnFocusChange
            /// sets and clears it, and OnEditorAction only acts on this field.
            /// </summary>
            private EditText currentEditText;

            public event EventHandler<Tuple<QuoteAllDiscountViewModel, CalculationMethod>> SelectCalculationMethodHandler;
            
            public QuoteAllItemsAdapter(Context context, QuoteAllFragment hostingFragment, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.hostingFragment = hostingFragment;
            }
            
            /// <summary>
            /// Layout choice: rows with a group title, rows with an unknown inner view model, and
            /// items that are not FlatListCellViewModel get the spacer; SimpleTextCellViewModel
            /// gets the header; QuoteAllDiscountViewModel gets the discount row.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel flatListCell)
                {
                    MvxFrameControl view = null;

                    if (string.IsNullOrEmpty(flatListCell.GroupTitle))
                    {
                        if (flatListCell.ViewModel is SimpleTextCellViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, flatListCell, parent, Resource.Layout.item_quoteall_header);
                        }
                        else if (flatListCell.ViewModel is QuoteAllDiscountViewModel childViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, flatListCell.ViewModel, parent, Resource.Layout.item_quoteall_discount);
                        
                            view.DataContext = childViewModel;
                            
                            var listItemView = view as ListItemView;

                            if (listItemView != null)
                            {
                                var editView = listItemView.FindViewById<EditText>(Resource.Id.quoteAllPercentView);
                                // The tag is replaced on every bind because a recycled convertView
                                // can carry the field to another row, and ProcessUserInput reads
                                // the row's view model from this tag.
                                editView.Tag = new QuantityTextTag(childViewModel);
                                // A recycled field keeps its listeners, so this check attaches the
                                // focus and editor-action listeners once per EditText instead of
                                // on every bind.
                                if (editView.OnFocusChangeListener == null)
                                {
                                    editView.OnFocusChangeListener = this;
                                    editView.SetOnEditorActionListener(this);
                                }
                            
                                var bindingSet = view.CreateBindingSet<MvxFrameControl, QuoteAllDiscountViewModel>();
                                bindingSet.Bind(editView)
                                          .For(v => v.Text)
                                          .To(vm => vm.Percent);
                                bindingSet.Apply();
                                
                                // Removing before adding keeps a recycled row from holding the
                                // handler twice. The value added is the adapter event's invocation
                                // list at this moment, not a live link to the event.
                                listItemView.SelectCalculationMethodHandler -= SelectCalculationMethodHandler;
                                listItemView.SelectCalculationMethodHandler += SelectCalculationMethodHandler;
                            }
                        }
                        else
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, flatListCell.ViewModel, parent, Resource.Layout.item_spacer);
                        }
                    }
                    else
                    {
                        view = (MvxFrameControl)base.GetBindableView(convertView, flatListCell.ViewModel, parent, Resource.Layout.item_spacer);
                    }

                    view.DataContext = flatListCell.ViewModel;

                    return view;
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.item_spacer);
            }
            
            private void HideKeyboard()
            {
                // When the fragment is detached, Activity is null, the cast yields null, and
                // nothing is hidden.
                var inputManager = (Android.Views.InputMethods.InputMethodManager)hostingFragment.Activity?.GetSystemService(Context.InputMethodService);
                inputManager?.HideSoftInputFromWindow(hostingFragment.View.WindowToken, 0);
            }

            /// <summary>
            /// Sends the current field's raw text to its row's ChangeQuantity; nothing happens with
            /// no field or without a QuantityTextTag.
            /// </summary>
            public void ProcessUserInput()
            {
                if (currentEditText != null)
                {
                    if (currentEditText.Tag is QuantityTextTag quantityTag)
                    {
                        quantityTag.viewModel?.ChangeQuantity(currentEditText.Text);
                    }
                }
            }
            
            public bool OnEditorAction(TextView v, [GeneratedEnum] Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                // Only Done from the field being edited is consumed; other actions, or Done from
                // another view, return false so default handling runs.
                if (actionId == Android.Views.InputMethods.ImeAction.Done
                    && v == currentEditText)
                {
                    this.ProcessUserInput();
                    HideKeyboard();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// View.Tag holds a Java object, so the view model is wrapped in a Java.Lang.Object
            /// subclass.
            /// </summary>
            private class QuantityTextTag : Java.Lang.Object
            {
                public QuoteAllDiscountViewModel viewModel;
                public QuantityTextTag(QuoteAllDiscountViewModel viewModel)
                {
                    this.viewModel = viewModel;
                }
            }

            void View.IOnFocusChangeListener.OnFocusChange(View v, bool hasFocus)
            {
                // Focus moving to a percent field makes it current; focus moving to any other view
                // commits the pending text first. Losing focus commits only when the view is the
                // current field, so stale blur events from other fields are ignored.
                var isQuantityText = v.Id == Resource.Id.quoteAllPercentView;

                if (hasFocus)
                {
                    if (isQuantityText)
                    {
                        currentEditText = v as EditText;
                    }
                    else
                    {
                        this.ProcessUserInput();

                        currentEditText = null;
                    }
                }
                else
                {
                    if (currentEditText != null
                        && currentEditText == v)
                    {
                        this.ProcessUserInput();
                        currentEditText = null;
                    }
                }
            }
        }
    }
}
