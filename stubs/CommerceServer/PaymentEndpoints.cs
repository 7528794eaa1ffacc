// Payment area of the CommerceServer stand-in: the store's payment methods, each user's saved
// cards, the tokenising card service's configuration, and card payment, which is a billing
// stand-in: a card is declined unless a test's own call in its process sets
// PaymentStore.CardPaymentsAccepted; no setting of a run does. On-account/PO payment works.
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

        /// <summary>Whether the card payment stand-in accepts cards (false: declined); only a test's call sets it.</summary>
        public static bool CardPaymentsAccepted { get; set; }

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

        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new PaymentStore(Json.Load<PaymentSeed>(seedDirectory, "payments.json")));
        }

        public static void Map(WebApplication app)
        {
            // The tokenising card service's configuration; its card entry form, which hands back
            // tokens ("tok_<letters>_<last four>"), is stood in for on the device (CardEntryForm).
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
