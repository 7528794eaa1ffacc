/*
 * Activity that displays a web page chosen by its view model. It inflates the layout and
 * configures the web view with JavaScript and DOM storage on and file-URL cross access off. It
 * then binds its write-only WebUrl property to the view model's WebUrl, so each new value is
 * loaded. NoHistory keeps it off the activity stack once the user leaves.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Order;
using Jalnotec.Commerce.Droid.Activities;
using Jalnotec.Commerce.Droid.Converters;
using MvvmCross.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Fragments.Order
{
    [Activity(
        Label = "WebContentActivity",
        MainLauncher = false,
        NoHistory = true,
        Theme = "@style/AppTheme",
        WindowSoftInputMode = Android.Views.SoftInput.AdjustResize,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class WebContentActivity : BaseActivity<WebContentViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.cart_proof_of_delivery_activity);

            var webView = (WebView)FindViewById(Resource.Id.web_view);
           
            webView.Settings.AllowFileAccess = true;
            webView.Settings.AllowFileAccessFromFileURLs = false;
            webView.Settings.AllowUniversalAccessFromFileURLs = false;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true;
            webView.ScrollBarStyle = Android.Views.ScrollbarStyles.InsideOverlay;

            var set = this.CreateBindingSet<WebContentActivity, WebContentViewModel>();
            set.Bind(this).For("WebUrl").To(vm => vm.WebUrl);
            set.Apply();
        }

         /// <summary>
         /// The binding targets this property by the name "WebUrl". The setter looks up the web
         /// view each time and loads the given URL.
         /// </summary>
         public string WebUrl
        {
            set { FindViewById<WebView>(Resource.Id.web_view).LoadUrl(value); }
        }
    }
}
