using System.ComponentModel;
using Android.Content;
using Android.Util;
using Android.Webkit;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Helpers
{
    /// <summary>
    /// The card-entry web form of the payment screens. It loads the cell's TokenEx page, sets the
    /// gateway up once the page has loaded, runs the cell's token and validation scripts when the
    /// cell asks for them, and hands every page request to the cell, which turns the form's
    /// signals into its load, error, validation and token events.
    /// </summary>
    public class TokenExWebViewItem : MvxFrameControl
    {
        private readonly WebView webView;
        private TokenExCellViewModel cell;

        public TokenExWebViewItem(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.webView = new WebView(context);
            this.webView.Settings.JavaScriptEnabled = true;
            this.webView.Settings.DomStorageEnabled = true;
            this.webView.SetWebViewClient(new TokenExWebViewClient(this));
            this.AddView(this.webView);

            // The data context is the cell, or the flat-list row wrapping it; the form is set up
            // for the first one the row gets.
            this.DelayBind(this.AttachCell);
        }

        private void AttachCell()
        {
            this.cell = this.DataContext as TokenExCellViewModel
                ?? (this.DataContext as FlatListCellViewModel)?.ViewModel as TokenExCellViewModel;
            if (this.cell == null)
            {
                return;
            }

            this.cell.PropertyChanged += this.CellPropertyChanged;
            this.webView.LoadUrl(this.cell.TokenExUrl);
        }

        /// <summary>
        /// The cell raises ShouldEncode and ShouldValidate as true and then false again; the
        /// scripts run on the rising edge.
        /// </summary>
        private void CellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TokenExCellViewModel.ShouldEncode) && this.cell.ShouldEncode)
            {
                this.webView.EvaluateJavascript(this.cell.TokenExGetTokenJSAction, null);
            }
            else if (e.PropertyName == nameof(TokenExCellViewModel.ShouldValidate) && this.cell.ShouldValidate)
            {
                this.webView.EvaluateJavascript(this.cell.TokenExValidateTokenJSAction, null);
            }
        }

        private class TokenExWebViewClient : WebViewClient
        {
            private readonly TokenExWebViewItem item;

            public TokenExWebViewClient(TokenExWebViewItem item)
            {
                this.item = item;
            }

            /// <summary>
            /// The page goes on only with requests the cell does not take as a signal.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                return this.item.cell != null && !this.item.cell.HandleWebViewRequest(url);
            }

            public override void OnPageFinished(WebView view, string url)
            {
                if (this.item.cell != null)
                {
                    view.EvaluateJavascript(this.item.cell.TokenExSetGetawayJSAction, null);
                }
            }

            public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
            {
                this.item.cell?.HandleLoadFailed();
            }
        }
    }
}
