// Payment area of the CommerceServer stand-in: the store's payment methods, each user's saved
// cards, the tokenising card service (its configuration and card entry form), and card payment,
// which is a billing stand-in: a card is declined unless the environment variable
// COMMERCESERVER_CARD_ACCEPT is "1" (a test's own switch). On-account/PO payment works.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// seed/payments.json.
    /// </summary>
    public class PaymentSeed
    {
        /// <summary>Methods every signed-in user may pay with (on account, PO, new card...).</summary>
        public List<PaymentMethodDto> PaymentMethods { get; set; }

        public List<StoredPaymentProfile> PaymentProfiles { get; set; }
    }

    /// <summary>
    /// A saved card and the user it belongs to.
    /// </summary>
    public class StoredPaymentProfile
    {
        public string UserName { get; set; }

        public AccountPaymentProfile Profile { get; set; }
    }

    /// <summary>
    /// Payment methods, saved cards, and the card payment stand-in.
    /// </summary>
    public class PaymentStore
    {
        /// <summary>Set to "1" to have card payments accepted; anything else declines them.</summary>
        public const string CardAcceptVariable = "COMMERCESERVER_CARD_ACCEPT";

        private readonly object sync = new object();

        public PaymentStore(PaymentSeed seed)
        {
            PaymentMethods = seed?.PaymentMethods ?? new List<PaymentMethodDto>();
            Profiles = seed?.PaymentProfiles ?? new List<StoredPaymentProfile>();
            foreach (var stored in Profiles)
            {
                stored.Profile.Id = stored.Profile.Id ?? Guid.NewGuid().ToString();
                stored.Profile.Properties = stored.Profile.Properties ?? new Dictionary<string, string>();
            }
        }

        public List<PaymentMethodDto> PaymentMethods { get; }

        public List<StoredPaymentProfile> Profiles { get; }

        /// <summary>Whether the card payment stand-in accepts cards right now.</summary>
        public static bool CardPaymentsAccepted => Environment.GetEnvironmentVariable(CardAcceptVariable) == "1";

        public List<AccountPaymentProfile> ForUser(string userName)
        {
            lock (sync)
            {
                return Profiles.Where(o => o.UserName == userName).Select(o => o.Profile)
                    .OrderByDescending(o => o.IsDefault).ThenBy(o => o.CardType).ThenBy(o => o.CardNumberEnding).ToList();
            }
        }

        public AccountPaymentProfile Find(string userName, string id)
        {
            lock (sync)
            {
                return Profiles.FirstOrDefault(o => o.UserName == userName && string.Equals(o.Profile.Id, id, StringComparison.OrdinalIgnoreCase))?.Profile;
            }
        }

        /// <summary>
        /// The methods a user can pay a cart with: the store's methods, then each saved card as a
        /// payment-profile method (Name = profile id).
        /// </summary>
        public List<PaymentMethodDto> MethodsFor(string userName)
        {
            var methods = PaymentMethods.Select(o => new PaymentMethodDto
            {
                Name = o.Name,
                Description = o.Description,
                IsCreditCard = o.IsCreditCard,
                IsPaymentProfile = false,
                CardType = o.CardType
            }).ToList();
            if (userName != null)
            {
                methods.AddRange(ForUser(userName).Select(o => new PaymentMethodDto
                {
                    Name = o.Id,
                    Description = $"{o.CardType} ending in {o.CardNumberEnding}",
                    IsCreditCard = true,
                    IsPaymentProfile = true,
                    CardType = o.CardType
                }));
            }

            return methods;
        }

        /// <summary>
        /// Checks the cart's payment; null when it may be placed, else the reason it is refused.
        /// Cards (new or saved) go through the billing stand-in.
        /// </summary>
        public string Authorize(string userName, Cart cart)
        {
            var method = cart.PaymentMethod;
            if (method == null || string.IsNullOrEmpty(method.Name))
            {
                return "Select a payment method.";
            }

            var known = MethodsFor(userName).FirstOrDefault(o => string.Equals(o.Name, method.Name, StringComparison.OrdinalIgnoreCase));
            if (known == null)
            {
                return "The payment method is not available.";
            }

            if (!known.IsCreditCard)
            {
                return null;
            }

            if (!known.IsPaymentProfile)
            {
                var card = cart.PaymentOptions?.CreditCard;
                if (card == null || string.IsNullOrWhiteSpace(card.CardNumber))
                {
                    return "Enter the card details.";
                }

                var error = CheckExpiry(card.ExpirationMonth, card.ExpirationYear);
                if (error != null)
                {
                    return error;
                }
            }

            return CardPaymentsAccepted ? null : "The card was declined.";
        }

        /// <summary>Saves a new card for the user; the first card becomes the default.</summary>
        public AccountPaymentProfile Add(string userName, AccountPaymentProfile profile)
        {
            var stored = new AccountPaymentProfile
            {
                Id = Guid.NewGuid().ToString(),
                CardType = string.IsNullOrWhiteSpace(profile.CardType) ? CardTypeOf(profile.CardNumber) : profile.CardType.Trim(),
                CardHolderName = profile.CardHolderName.Trim(),
                CardNumberEnding = Ending(profile.CardNumber),
                ExpirationDate = profile.ExpirationDate.Trim(),
                Address1 = profile.Address1,
                Address2 = profile.Address2,
                City = profile.City,
                State = profile.State,
                PostalCode = profile.PostalCode,
                Country = profile.Country,
                Properties = new Dictionary<string, string>()
            };
            stored.Description = $"{stored.CardType} ending in {stored.CardNumberEnding}";
            lock (sync)
            {
                stored.IsDefault = profile.IsDefault || !Profiles.Any(o => o.UserName == userName);
                if (stored.IsDefault)
                {
                    ClearDefault(userName);
                }

                Profiles.Add(new StoredPaymentProfile { UserName = userName, Profile = stored });
            }

            return stored;
        }

        /// <summary>Saves holder name, expiry, address and the default flag of a saved card.</summary>
        public AccountPaymentProfile Update(AccountPaymentProfile stored, string userName, AccountPaymentProfile changes)
        {
            lock (sync)
            {
                stored.CardHolderName = changes.CardHolderName.Trim();
                stored.ExpirationDate = changes.ExpirationDate.Trim();
                stored.Address1 = changes.Address1;
                stored.Address2 = changes.Address2;
                stored.City = changes.City;
                stored.State = changes.State;
                stored.PostalCode = changes.PostalCode;
                stored.Country = changes.Country;
                if (changes.IsDefault && !stored.IsDefault)
                {
                    ClearDefault(userName);
                    stored.IsDefault = true;
                }
            }

            return stored;
        }

        public bool Delete(string userName, string id)
        {
            lock (sync)
            {
                var stored = Profiles.FirstOrDefault(o => o.UserName == userName && string.Equals(o.Profile.Id, id, StringComparison.OrdinalIgnoreCase));
                if (stored == null)
                {
                    return false;
                }

                Profiles.Remove(stored);
                if (stored.Profile.IsDefault)
                {
                    var next = Profiles.FirstOrDefault(o => o.UserName == userName);
                    if (next != null)
                    {
                        next.Profile.IsDefault = true;
                    }
                }

                return true;
            }
        }

        /// <summary>Why a card's details cannot be saved; null when they can.</summary>
        public static string Validate(AccountPaymentProfile profile, bool isNew)
        {
            if (profile == null)
            {
                return "The card is missing.";
            }

            if (isNew && string.IsNullOrWhiteSpace(profile.CardNumber))
            {
                return "Enter the card number.";
            }

            if (string.IsNullOrWhiteSpace(profile.CardHolderName))
            {
                return "Enter the name on the card.";
            }

            var parts = (profile.ExpirationDate ?? string.Empty).Trim().Split('/');
            if (parts.Length != 2 || !int.TryParse(parts[0], out var month) || !int.TryParse(parts[1], out var year))
            {
                return "Enter the expiration date as MM/YYYY.";
            }

            return CheckExpiry(month, year < 100 ? 2000 + year : year);
        }

        private static string CheckExpiry(int month, int year)
        {
            if (month < 1 || month > 12 || year < 2000)
            {
                return "The expiration date is not valid.";
            }

            var now = DateTime.Now;
            return year < now.Year || (year == now.Year && month < now.Month) ? "The card has expired." : null;
        }

        /// <summary>The card brand from the leading digits of a typed card number; "Card" when unknown (e.g. a token).</summary>
        public static string CardTypeOf(string cardNumber)
        {
            var number = (cardNumber ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
            if (number.Length < 12 || !number.All(char.IsDigit))
            {
                return "Card";
            }

            if (number.StartsWith("4", StringComparison.Ordinal))
            {
                return "Visa";
            }

            if (number.StartsWith("34", StringComparison.Ordinal) || number.StartsWith("37", StringComparison.Ordinal))
            {
                return "American Express";
            }

            if (number.StartsWith("5", StringComparison.Ordinal) || number.StartsWith("2", StringComparison.Ordinal))
            {
                return "MasterCard";
            }

            return number.StartsWith("6", StringComparison.Ordinal) ? "Discover" : "Card";
        }

        /// <summary>The last four digits of a card number (or its token).</summary>
        private static string Ending(string cardNumber)
        {
            var digits = new string((cardNumber ?? string.Empty).Where(char.IsDigit).ToArray());
            return digits.Length >= 4 ? digits.Substring(digits.Length - 4) : digits;
        }

        private void ClearDefault(string userName)
        {
            foreach (var other in Profiles.Where(o => o.UserName == userName))
            {
                other.Profile.IsDefault = false;
            }
        }
    }

    public static class PaymentEndpoints
    {
        private const string ProfilesUrl = "/api/v1/accounts/current/paymentprofiles";
        private const int DefaultPageSize = 16;
        private const string TokenizerId = "commerce-standin-tokenizer";

        /// <summary>
        /// Card entry form driven by the app: setUpTokenExGateway(config, style, mode, cardType)
        /// (mode 0 number and CVV, 1 number, 2 CVV), validate() and getToken(); it answers by
        /// navigating to ".../loaded" or "...?valid=..&amp;cardNumber=..&amp;securityCode=..&amp;type=..".
        /// </summary>
        private const string CardEntryPage = @"<!DOCTYPE html>
<html><head><meta name=""viewport"" content=""width=device-width, initial-scale=1"">
<style>body{margin:0;font-family:sans-serif}input{box-sizing:border-box;width:100%;padding:10px;margin:4px 0;font-size:16px}</style></head>
<body>
<input id=""number"" inputmode=""numeric"" autocomplete=""cc-number"" placeholder=""Card number"">
<input id=""cvv"" inputmode=""numeric"" autocomplete=""cc-csc"" placeholder=""Security code"">
<script>
var tokenExMobile = (function () {
  var mode = 0, cardType = '';
  function go(q) { window.location.href = 'mobilecreditcard/callback' + q; }
  function digits(id) { return (document.getElementById(id).value || '').replace(/\D/g, ''); }
  function luhn(n) { var sum = 0; for (var i = 0; i < n.length; i++) { var d = +n[n.length - 1 - i]; if (i % 2) { d *= 2; if (d > 9) d -= 9; } sum += d; } return sum % 10 === 0; }
  function typeOf(n) { return /^4/.test(n) ? 'Visa' : /^3[47]/.test(n) ? 'American Express' : /^[25]/.test(n) ? 'MasterCard' : /^6/.test(n) ? 'Discover' : ''; }
  function isValid() { var n = digits('number'), c = digits('cvv'); return (mode === 2 || (n.length >= 12 && luhn(n))) && (mode === 1 || (c.length >= 3 && c.length <= 4)); }
  function token(v) { var t = 'tok_'; for (var i = 0; i < 12; i++) t += String.fromCharCode(97 + Math.floor(Math.random() * 26)); return t + '_' + v.slice(-4); }
  return {
    setUpTokenExGateway: function (config, style, m, type) {
      mode = m; cardType = type || '';
      document.getElementById('number').style.display = m === 2 ? 'none' : '';
      document.getElementById('cvv').style.display = m === 1 ? 'none' : '';
      go('/loaded');
    },
    validate: function () { go('?valid=' + isValid()); },
    getToken: function () {
      if (!isValid()) { go('?valid=false'); return; }
      var n = digits('number'), c = digits('cvv');
      go('?valid=true&cardNumber=' + encodeURIComponent(mode === 2 ? '' : token(n)) + '&securityCode=' + encodeURIComponent(mode === 1 ? '' : token(c)) + '&type=' + encodeURIComponent(cardType || typeOf(n)));
    }
  };
})();
</script>
</body></html>";

        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new PaymentStore(Json.Load<PaymentSeed>(seedDirectory, "payments.json")));
        }

        public static void Map(WebApplication app)
        {
            // The tokenising card service: its configuration and the card entry form the app shows
            // in a web view. The form hands back tokens ("tok_<letters>_<last four>"), never the
            // card number itself.
            app.MapGet("/api/v1/tokenexconfig", (HttpContext context) =>
            {
                var origin = $"{context.Request.Scheme}://{context.Request.Host}";
                var timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                return Json.Ok(new TokenExDto
                {
                    TokenExId = TokenizerId,
                    Origin = origin,
                    Timestamp = timestamp,
                    TokenScheme = "nTOKENfour",
                    AuthenticationKey = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes($"{TokenizerId}|{origin}|{timestamp}")))
                });
            });
            app.MapGet("/mobilecreditcard", () => Results.Content(CardEntryPage, "text/html"));
            app.MapGet("/mobilecreditcard/callback/{*rest}", () => Results.NoContent());

            app.MapGet(ProfilesUrl, (HttpContext context, PaymentStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var page = ListQuery.Page(store.ForUser(userName), context.Request.Query, DefaultPageSize, out var pagination);
                return Json.Ok(new AccountPaymentProfileCollection { AccountPaymentProfiles = page, Pagination = pagination });
            });

            app.MapPost(ProfilesUrl, async (HttpContext context, PaymentStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var profile = await Json.Read<AccountPaymentProfile>(context.Request);
                var error = PaymentStore.Validate(profile, true);
                return error != null ? Results.BadRequest(error) : Json.Ok(store.Add(userName, profile));
            });

            app.MapMethods(ProfilesUrl + "/{id}", new[] { "PATCH" }, async (HttpContext context, string id, PaymentStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var stored = store.Find(userName, id);
                if (stored == null)
                {
                    return Results.NotFound("Saved payment not found.");
                }

                var changes = await Json.Read<AccountPaymentProfile>(context.Request);
                var error = PaymentStore.Validate(changes, false);
                return error != null ? Results.BadRequest(error) : Json.Ok(store.Update(stored, userName, changes));
            });

            app.MapDelete(ProfilesUrl + "/{id}", (HttpContext context, string id, PaymentStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                return store.Delete(userName, id) ? Results.Ok() : Results.NotFound("Saved payment not found.");
            });
        }
    }
}
