/*
 * Holds the state that a payment-details cell needs to drive a TokenEx card-entry page running in
 * a web view. The constructor prepares three JavaScript snippets for the view to execute: a
 * gateway setup built from JSON-serialized configuration and style, a token request and a
 * validation request. TryEncoding and Validate pulse boolean properties for a bound view to react
 * to. The page reports back through URLs that HandleWebViewRequest parses into the loaded,
 * load-failed, validation and encode events.
 */
using System;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails
{
    public class TokenExCellViewModel : BaseCellViewModel
    {
        private string tokenExUrl;
        public string TokenExUrl
        {
            get => this.tokenExUrl;
            set
            {
                this.tokenExUrl = value;
                this.RaisePropertyChanged(() => this.TokenExUrl);
            }
        }

        private string tokenExSetGetawayJSAction;
        public string TokenExSetGetawayJSAction
        {
            get => this.tokenExSetGetawayJSAction;
            set
            {
                this.tokenExSetGetawayJSAction = value;
                this.RaisePropertyChanged(() => this.TokenExSetGetawayJSAction);
            }
        }

        private string tokenExGetTokenJSAction;
        public string TokenExGetTokenJSAction
        {
            get => this.tokenExGetTokenJSAction;
            set
            {
                this.tokenExGetTokenJSAction = value;
                this.RaisePropertyChanged(() => this.TokenExGetTokenJSAction);
            }
        }

        private string tokenExValidateTokenJSAction;
        public string TokenExValidateTokenJSAction
        {
            get => this.tokenExValidateTokenJSAction;
            set
            {
                this.tokenExValidateTokenJSAction = value;
                this.RaisePropertyChanged(() => this.TokenExValidateTokenJSAction);
            }
        }

        private bool shouldEncode;
        public bool ShouldEncode
        {
            get => this.shouldEncode;
            set
            {
                this.shouldEncode = value;
                this.RaisePropertyChanged(() => this.ShouldEncode);
            }
        }

        private bool shouldValidate;
        public bool ShouldValidate
        {
            get => this.shouldValidate;
            set
            {
                this.shouldValidate = value;
                this.RaisePropertyChanged(() => this.ShouldValidate);
            }
        }

        /// <summary>
        /// Mode and CartType keep the constructor arguments as given; CartType holds the cardType
        /// parameter.
        /// </summary>
        public TokenExViewMode Mode { get; set; }

        public string CartType { get; set; }

        /// <summary>
        /// Raised with cardNumber, securityCode and type, in that order, taken from the query of a
        /// valid callback URL. The type value may be null.
        /// </summary>
        public event EventHandler<Tuple<string, string, string>> TokenExEncodeCallback;

        /// <summary>
        /// Raised with the parsed valid flag, true or false; on true it fires before any encode
        /// event.
        /// </summary>
        public event EventHandler<bool> TokenExValidateCallback;

        /// <summary>
        /// Raised with null event arguments when the URL ends in "loaded".
        /// </summary>
        public event EventHandler TokenExLoadedCallback;

        public event EventHandler TokenExLoadFailedCallback;

        public TokenExCellViewModel(TokenExDto tokenExConfiguration, TokenExStyleDto tokenExStyle, TokenExViewMode mode = TokenExViewMode.Full, string cardType = "")
        {
            this.Mode                          = mode;
            this.CartType                      = cardType;
            this.TokenExGetTokenJSAction    = "tokenExMobile.getToken();";
            this.TokenExValidateTokenJSAction = "tokenExMobile.validate();";

            // Property names are written in camel case, so for example a property named FooBar is
            // serialized as fooBar.
            var jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var configJson = JsonConvert.SerializeObject(tokenExConfiguration, jsonSettings);
            var styleJson  = JsonConvert.SerializeObject(tokenExStyle, jsonSettings);

            // The two JSON objects are embedded as literal arguments and mode is passed as its
            // underlying integer. The cardType value goes inside double quotes, so the default
            // empty card type yields "" as the last argument.
            this.TokenExSetGetawayJSAction = $@"tokenExMobile.setUpTokenExGateway({configJson},{styleJson},{(int)mode},""{cardType}"");";
        }

        /// <summary>
        /// Returns false for every recognized page callback. It returns true only for URLs that
        /// neither end in a loaded or error signal nor carry a valid parameter. The Uri constructor
        /// throws UriFormatException for a string that is not an absolute URI.
        /// </summary>
        public bool HandleWebViewRequest(string urlString)
        {
            var url         = new Uri(urlString);
            var queryString = System.Web.HttpUtility.ParseQueryString(url.Query);

            // The suffix checks run before the query is read, and they test the whole URL string
            // with its query included.
            if (urlString.EndsWith("loaded", StringComparison.CurrentCulture))
            {
                this.TokenExLoadedCallback?.Invoke(this, null);
                return false;
            }

            if (urlString.EndsWith("error", StringComparison.CurrentCulture))
            {
                this.TokenExLoadFailedCallback?.Invoke(this, null);
                return false;
            }
            
            // A missing valid parameter means the URL is not a validation callback, so the method
            // returns true.
            var validString = queryString.Get("valid");
            if (validString == null)
            {
                return true;
            }

            // bool.Parse accepts only "true" or "false", in any case and with surrounding
            // whitespace, and throws FormatException for anything else.
            var valid = bool.Parse(validString);
            if (valid)
            {
                this.TokenExValidateCallback?.Invoke(this, valid);
            }
            else
            {
                TokenExValidateCallback?.Invoke(this, false);
                return false;
            }
            
            // For example, ?valid=true&cardNumber=A&securityCode=B&type=C raises the validate
            // event with true, then the encode event with (A, B, C), and returns false. If
            // cardNumber or securityCode is missing, only the validate event fires.
            var cardNumber = queryString.Get("cardNumber");
            var securityCode = queryString.Get("securityCode");
            var cardType = queryString.Get("type");

            if (securityCode != null && cardNumber != null)
            {
                TokenExEncodeCallback?.Invoke(this, new Tuple<string, string, string>(cardNumber, securityCode, cardType));
            }

            return false;
        }

        /// <summary>
        /// Lets the view report a web view load failure through the same event as an error callback
        /// URL.
        /// </summary>
        public void HandleLoadFailed()
        {
            this.TokenExLoadFailedCallback?.Invoke(this, null);
        }

        /// <summary>
        /// Setting true and then false sends two change notifications. A bound view therefore sees
        /// a one-shot request, and the property rests at false for the next call.
        /// </summary>
        public void TryEncoding()
        {
            this.ShouldEncode = true;
            this.ShouldEncode = false;
        }

        /// <summary>
        /// Uses the same true-then-false pulse as TryEncoding, this time to request validation.
        /// </summary>
        public void Validate()
        {
            this.ShouldValidate = true;
            this.ShouldValidate = false;
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                this.errorMessage = value;
                this.RaisePropertyChanged(() => this.ErrorMessage);
            }
        }

    }
}
