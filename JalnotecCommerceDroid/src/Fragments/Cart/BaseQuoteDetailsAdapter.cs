/*
 * Chooses a cell layout for each row of a grouped list made of FlatListCellViewModel rows. Rows
 * with a GroupTitle get the group header layout with a widened bottom margin. Other rows are sent
 * to GetQuoteDetailsBindableView, which picks a layout from the type of the wrapped cell view
 * model. Message rows get a click handler that raises OnItemClickEvent with the message view
 * model. Any data that is not a FlatListCellViewModel falls back to the default label layout.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using System;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.Cart
{
    public class BaseQuoteDetailsAdapter : MvxAdapter
    {
        /// <summary>
        /// The constructor assigns the passed handler directly, so it becomes the first subscriber;
        /// more handlers can still be added with +=.
        /// </summary>
        public event EventHandler<QuoteDetailsMessageViewModel> OnItemClickEvent;

        public BaseQuoteDetailsAdapter(Context context, IMvxAndroidBindingContext bindingContext, EventHandler<QuoteDetailsMessageViewModel> eventHandler) : base(context, bindingContext)
        {
            this.OnItemClickEvent = eventHandler;
        }

        /// <summary>
        /// The templateId argument is ignored here; the layout is chosen from the row data instead.
        /// </summary>
        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (dataContext is FlatListCellViewModel item)
            {
                MvxFrameControl view;
                if (string.IsNullOrEmpty(item.GroupTitle))
                {
                    view = GetQuoteDetailsBindableView(convertView, parent, item);
                }
                else
                {
                    view = (MvxFrameControl)base.GetBindableView(convertView, item, parent, Resource.Layout.listviewgroupcellviewmodel);
                    var titleView = view.FindViewById(Resource.Id.cellTitle);
                    // The cast requires the title view's parent to be a LinearLayout; any other
                    // parent throws InvalidCastException.
                    var titleLayoutParams = (LinearLayout.LayoutParams)titleView.LayoutParameters;
                    // Adds an 8 dp bottom margin, converted to pixels, under the header title so
                    // it stands apart from the rows below.
                    titleLayoutParams.SetMargins(0, 0, 0, MeasurementConverter.ConvertDpToPixels(Context, 8));
                    titleView.LayoutParameters = titleLayoutParams;
                }

                return view;
            }

            return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.defaultlabelcellviewmodel);
        }

        /// <summary>
        /// Lets subclasses inflate a template of their choice through the base adapter, bypassing
        /// the type dispatch in the override above.
        /// </summary>
        protected View GetCustomBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            return base.GetBindableView(convertView, dataContext, parent, templateId);
        }

        /// <summary>
        /// The type checks run in order, and the first match picks the layout.
        /// </summary>
        public virtual MvxFrameControl GetQuoteDetailsBindableView(View convertView, ViewGroup parent, FlatListCellViewModel item)
        {
            MvxFrameControl view;

            if (item.ViewModel is QuoteDetailsMessageViewModel)
            {
                // Passing null instead of convertView always inflates a fresh view, so the Click
                // subscription below is never added a second time to a recycled view.
                view = (MvxFrameControl)base.GetBindableView(null, item, parent, Resource.Layout.quotedetailsmessagecellviewmodel);
                // The data context is replaced with the inner message so ClickActionCompleted can
                // read it back from the view.
                view.DataContext = item.ViewModel;
                view.Click += ClickActionCompleted;
            }
            else if (item.ViewModel is DefaultTextViewCellViewModel)
            {
                view = (MvxFrameControl)base.GetBindableView(convertView, item, parent, Resource.Layout.defaulttextviewcellviewmodel);
            }
            else if (item.ViewModel is DefaultTextCellViewModel)
            {
                view = (MvxFrameControl)base.GetBindableView(convertView, item, parent, Resource.Layout.defaulttextcellviewmodel);
            }
            else if (item.ViewModel is DefaultSubtitleCellViewModel)
            {
                view = (MvxFrameControl)base.GetBindableView(convertView, item, parent, Resource.Layout.defaultsubtitlecellviewmodel);
            }
            else if (item.ViewModel is DefaultErrorMessageCellViewModel errorMessageViewModel)
            {
                view = (MvxFrameControl)base.GetBindableView(convertView, item.ViewModel, parent, Resource.Layout.defaulterrormessagecellviewmodel);
                view.DataContext = errorMessageViewModel;
            }
            else
            {
                view = (MvxFrameControl)base.GetBindableView(convertView, item.ViewModel, parent, Resource.Layout.defaultlabelcellviewmodel);
            }

            if (item.ViewModel is BaseCellViewModel baseCellViewModel)
            {
                // Every BaseCellViewModel row exposes its TestLabel as the view's
                // ContentDescription.
                view.ContentDescription = baseCellViewModel.TestLabel;
            }

            return view;
        }

        /// <summary>
        /// Silently ignores clicks whose sender is not a frame control holding a message view
        /// model.
        /// </summary>
        private void ClickActionCompleted(object sender, EventArgs args)
        {
            if (sender is MvxFrameControl view && view.DataContext is QuoteDetailsMessageViewModel message)
            {
                this.OnItemClickEvent?.Invoke(this, message);
            }
        }
    }
}
