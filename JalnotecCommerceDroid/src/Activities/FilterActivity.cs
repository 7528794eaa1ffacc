/*
 * Shows the product filter screen. After the base setup it inflates the filter layout, then calls
 * the inherited list and toolbar setup in that order, once the layout has been set.
 */
using Android.App;
using Jalnotec.Commerce.Core.ViewModels.Products;

namespace Jalnotec.Commerce.Droid.Activities
{
    [Activity(
        Label = "FilterActivity",
        MainLauncher = false,
        NoHistory = true,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
        WindowSoftInputMode = Android.Views.SoftInput.AdjustResize,
        Theme = "@style/AppTheme")]
    public class FilterActivity : BaseFilterActivity< ProductFilterViewModel,ProductFilterParameter>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.FilterView);

            SetupListView();
            SetupToolbar();
        }
    }
}
