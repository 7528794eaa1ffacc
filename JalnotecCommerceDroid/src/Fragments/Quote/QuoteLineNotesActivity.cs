/*
 * Shows the notes screen for a quote line. The activity inflates the notes layout, attaches its
 * own MvvmCross adapter to the list, and hands the back button to the view model's cancel command.
 * The adapter draws an item with the text-view layout only when it has no group title and wraps a
 * DefaultTextViewCellViewModel. Every other item gets the section-header layout.
 */
using Android.App;
using Android.OS;
using Android.Views;

using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Droid.Activities;

using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.Quote
{
    /// <summary>
    /// NoHistory and SingleTop are set, so the activity is not kept on the back stack once the user
    /// leaves it.
    /// </summary>
    [Activity(Label = "QuoteLineNotesActivity", MainLauncher = false, Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize, NoHistory =true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class QuoteLineNotesActivity : BaseActivity<QuoteLineNotesViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.notes_view);

            var listView = FindViewById<MvxListView>(Resource.Id.listViewAddresses);
            var adapter = new QuoteFilterItemsAdapter(this, (IMvxAndroidBindingContext)this.BindingContext);
            listView.Adapter = adapter;
        }

        private class QuoteFilterItemsAdapter : MvvmCross.Platforms.Android.Binding.Views.MvxAdapter
        {
            public QuoteFilterItemsAdapter(Activity context, IMvxAndroidBindingContext bindingContext)
                : base(context, bindingContext)
            {
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel cellViewModel)
                {
                    if (string.IsNullOrEmpty(cellViewModel.GroupTitle) && cellViewModel.ViewModel is DefaultTextViewCellViewModel)
                    {
                        // The view is inflated with the wrapper and then given the inner view
                        // model as data context, so the text layout binds straight to
                        // DefaultTextViewCellViewModel properties.
                        var view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.base_defaulttextview_frame_cell_view);
                        view.DataContext = cellViewModel.ViewModel;
                        return view;
                    }
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.base_defaultsectionheader_frame_cell_view);
            }
        }

        /// <summary>
        /// base.OnBackPressed is not called, so the activity is not finished here; what happens on
        /// back depends on what CancelCommand does.
        /// </summary>
        public override void OnBackPressed()
        {
            ViewModel.CancelCommand.Execute();
        }
    }
}
