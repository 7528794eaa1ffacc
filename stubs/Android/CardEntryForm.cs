// Stands in for the card tokenising service's card entry form: the page the app shows in a web view at the
// store's card entry address (".../mobilecreditcard") and drives with scripts. A billing stand-in: it refuses
// every card unless a test's own call in its process sets the card it accepts; no setting of a run does.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android.Webkit
{
    /// <summary>
    /// Answers the app's scripts by going to an address on its page, on the UI thread, as the page would:
    /// setUpTokenExGateway(config, style, mode, cardType) goes to ".../loaded"; getToken() goes to "?valid=false"
    /// when the card is refused, else to "?valid=true&amp;cardNumber=TOKEN&amp;securityCode=TOKEN&amp;type=TYPE"
    /// (mode 0 shows the number and the security code, 1 the number, 2 the security code; a field not shown
    /// answers empty). A token is "tok_", twelve letters, "_" and the field's last four digits.
    /// </summary>
    public sealed class CardEntryForm
    {
        private const string Address = "/mobilecreditcard";

        private static readonly Random Letters = new Random();

        private readonly string page;
        private readonly Action<string> goTo;
        private int mode;
        private string cardType;

        internal CardEntryForm(string page, Action<string> goTo)
        {
            this.page = page;
            this.goTo = goTo;
        }

        /// <summary>The card number the user typed and the service accepts; null (the default) refuses every card.</summary>
        public static string AcceptedCardNumber { get; set; }

        /// <summary>The security code typed with the accepted card.</summary>
        public static string AcceptedSecurityCode { get; set; }

        internal static bool IsAt(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.AbsolutePath.TrimEnd('/').EndsWith(Address, StringComparison.OrdinalIgnoreCase);
        }

        internal void Run(string script)
        {
            var setUp = Regex.Match(script, @"^tokenExMobile\.setUpTokenExGateway\(.*,(\d+),""([^""]*)""\);$", RegexOptions.Singleline);
            if (setUp.Success)
            {
                this.mode = int.Parse(setUp.Groups[1].Value);
                this.cardType = setUp.Groups[2].Value;
                this.Answer("/loaded");
            }
            else if (script == "tokenExMobile.getToken();")
            {
                var number = AcceptedCardNumber;
                var code = AcceptedSecurityCode;
                this.Answer(number == null
                    ? "?valid=false"
                    : "?valid=true&cardNumber=" + (this.mode == 2 ? string.Empty : Token(number)) + "&securityCode=" + (this.mode == 1 ? string.Empty : Token(code))
                        + "&type=" + Uri.EscapeDataString(this.cardType.Length > 0 ? this.cardType : TypeOf(number)));
            }
        }

        private static string Token(string value)
        {
            var digits = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
            lock (Letters)
            {
                return "tok_" + new string(Enumerable.Range(0, 12).Select(i => (char)('a' + Letters.Next(26))).ToArray()) + "_" + digits.Substring(Math.Max(0, digits.Length - 4));
            }
        }

        private static string TypeOf(string number)
        {
            var digits = new string(number.Where(char.IsDigit).ToArray());
            return digits.StartsWith("4") ? "Visa" : digits.StartsWith("34") || digits.StartsWith("37") ? "American Express"
                : digits.StartsWith("5") || digits.StartsWith("2") ? "MasterCard" : digits.StartsWith("6") ? "Discover" : string.Empty;
        }

        private void Answer(string address)
        {
            var url = this.page + address;
            Android.App.Application.PostToUiThread(() => this.goTo(url));
        }
    }
}
