/*
 * Shows wish list information as one list that mixes group headers with several kinds of row.
 * OnCreate inflates the page, attaches a custom adapter and binds the adapter's items to the view
 * model's Sections through the ListViewGroup converter. The adapter picks each row's layout from
 * whether the item has a group title and from the type of the wrapped cell view model.
 */
namespace Jalnotec.Commerce.Droid.Activities
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Binding.Extensions;
    using MvvmCross.Platforms.Android.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Binding.Views;
    using Jalnotec.Commerce.Core.ViewModels;

    [Activity(Label = "WishListInformationActivity", MainLauncher = false, Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize, LaunchMode = LaunchMode.SingleTask)]
    public class WishListInformationActivity : BaseActivity<WishListInformationViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.WishListInformationPage);

            var listView = FindViewById<MvxListView>(Resource.Id.WishListInformationList);
            // The adapter takes the activity's binding context, and its constructor needs it as
            // IMvxAndroidBindingContext, hence the cast.
            var adapter = new WishListInformationListAdapter(this, listView, (IMvxAndroidBindingContext)BindingContext);
            listView.Adapter = adapter;
            var set = this.CreateBindingSet<WishListInformationActivity, WishListInformationViewModel>();
            // Sections goes through the ListViewGroup converter before it reaches ItemsSource; the
            // adapter expects FlatListCellViewModel items but still renders any other item.
            set.Bind(adapter)
               .For(o => o.ItemsSource)
               .To(vm => vm.Sections)
               .WithConversion("ListViewGroup", null);
            set.Apply();
        }

        private class WishListInformationListAdapter : MvxAdapter
        {
            private static readonly float ActionSectionRowHeight = 55f;
            private readonly MvxListView listView;

            public WishListInformationListAdapter(Context context, MvxListView listView, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.listView = listView;
            }

            public override int Count
            {
                // Walks ItemsSource on every call, so the cost grows with the list size.
                get { return ItemsSource.Count(); }
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel listCellViewModel)
                {
                    MvxFrameControl bindableView = null;
                    // A non-empty GroupTitle marks a section header, which uses the
                    // ListCellGroupTitle layout bound to the wrapper; otherwise the wrapped
                    // ViewModel's type picks the row layout.
                    if (string.IsNullOrEmpty(listCellViewModel.GroupTitle))
                    {
                        if (listCellViewModel.ViewModel is DefaultTextViewCellViewModel)
                            bindableView = (MvxFrameControl)base.GetBindableView(convertView, listCellViewModel, parent, Resource.Layout.DefaultTextViewCell);
                        else if (listCellViewModel.ViewModel is DefaultTextCellViewModel)
                            bindableView = (MvxFrameControl)base.GetBindableView(convertView, listCellViewModel, parent, Resource.Layout.DefaultTextCell);
                        else if (listCellViewModel.ViewModel is DictionaryCellViewModel)
                            bindableView = (MvxFrameControl)base.GetBindableView(convertView, listCellViewModel, parent, Resource.Layout.DictionaryCell);
                        else
                        {
                            // Any other wrapped type becomes a wish list item and is returned at
                            // once, so it gets no content description and its DataContext is not
                            // set again here.
                            bindableView = (MvxFrameControl)base.GetBindableView(convertView, listCellViewModel, parent, Resource.Layout.WishListItem);

                            return bindableView;
                        }

                        // For the three known cell types, TestLabel read through BaseCellViewModel
                        // becomes the row's content description.
                        var baseItemViewModel = listCellViewModel.ViewModel as BaseCellViewModel;
                        bindableView.ContentDescription = baseItemViewModel.TestLabel;
                    }
                    else
                        return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.ListCellGroupTitle);

                    // The row binds to the FlatListCellViewModel wrapper, not to its inner
                    // ViewModel.
                    bindableView.DataContext = listCellViewModel;
                    return bindableView;
                }

                // Items that are not FlatListCellViewModel fall back to the WishListItem layout,
                // bound to the item as it is.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.WishListItem);
            }
        }
    }
}
