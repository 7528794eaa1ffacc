// Cart area of the CommerceServer stand-in: a current cart per visitor (signed-in user, or the
// anonymous session), lines priced from the catalog, promotions, shipping and tax worked out so
// the totals add up; checkout turns the cart into an order, and carts can be saved, put back,
// sent as requisitions, or handed over by other areas (quotes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// seed/carts.json.
    /// </summary>
    public class CartSeed
    {
        /// <summary>Sales tax rate applied to the discounted subtotal, e.g. 0.0825.</summary>
        public decimal TaxRate { get; set; }

        /// <summary>Whether lines short of stock may still be ordered.</summary>
        public bool AllowBackOrder { get; set; } = true;

        public List<SeedCarrier> Carriers { get; set; } = new List<SeedCarrier>();

        public List<SeedPromotion> Promotions { get; set; } = new List<SeedPromotion>();

        /// <summary>Users whose orders wait for approval.</summary>
        public List<string> ApprovalUserNames { get; set; } = new List<string>();

        /// <summary>Users who send requisitions instead of orders.</summary>
        public List<string> RequisitionUserNames { get; set; } = new List<string>();

        public List<SeedSavedOrder> SavedOrders { get; set; } = new List<SeedSavedOrder>();
    }

    public class SeedCarrier
    {
        public Guid Id { get; set; }

        public string Description { get; set; }

        public List<SeedShipVia> ShipVias { get; set; } = new List<SeedShipVia>();
    }

    public class SeedShipVia
    {
        public Guid Id { get; set; }

        public string Description { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>Shipping charge of an order.</summary>
        public decimal Charge { get; set; }

        /// <summary>Orders whose discounted subtotal reaches this ship free.</summary>
        public decimal? FreeShippingAbove { get; set; }
    }

    /// <summary>
    /// A promotion code: "PercentOffOrder" (Value percent), "AmountOffOrder" (Value off) or
    /// "FreeShipping", for subtotals of at least MinimumSubtotal.
    /// </summary>
    public class SeedPromotion
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public decimal Value { get; set; }

        public decimal MinimumSubtotal { get; set; }
    }

    public class SeedSavedOrder
    {
        public string UserName { get; set; }

        public Cart Cart { get; set; }
    }

    /// <summary>
    /// A cart with its owner (session key), user and applied promotion codes.
    /// </summary>
    public class StoredCart
    {
        public string Owner { get; set; }

        public string UserName { get; set; }

        public Cart Cart { get; set; }

        public List<string> PromotionCodes { get; set; } = new List<string>();

        /// <summary>The app set the bill-to / ship-to; otherwise the session's are used.</summary>
        public bool BillToChosen { get; set; }

        public bool ShipToChosen { get; set; }

        /// <summary>Lines keep the Pricing they came with (a quote's agreed prices) instead of catalog prices.</summary>
        public bool KeepPricing { get; set; }
    }

    /// <summary>
    /// Why a cart request is refused: the HTTP status and the message shown.
    /// </summary>
    public class CartException : Exception
    {
        public CartException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    /// <summary>
    /// Every cart: the current cart of each visitor, saved orders, submitted carts and carts
    /// handed over by other areas. Lines are priced from the catalog on every read.
    /// </summary>
    public class CartStore
    {
        private readonly object sync = new object();
        private readonly CartSeed seed;
        private readonly IServiceProvider services;
        private readonly Dictionary<string, StoredCart> currentCarts = new Dictionary<string, StoredCart>();
        private readonly Dictionary<string, StoredCart> carts = new Dictionary<string, StoredCart>(StringComparer.OrdinalIgnoreCase);

        public CartStore(CartSeed seed, IServiceProvider services)
        {
            this.seed = seed ?? new CartSeed();
            this.services = services;
            foreach (var saved in this.seed.SavedOrders)
            {
                var cart = saved.Cart;
                cart.Id = cart.Id ?? Guid.NewGuid().ToString();
                cart.Status = cart.Status ?? CartStatus.Saved.ToString();
                cart.CartLines = cart.CartLines ?? new List<CartLine>();
                foreach (var line in cart.CartLines)
                {
                    line.Id = line.Id ?? Guid.NewGuid().ToString();
                }

                carts[cart.Id] = new StoredCart { Owner = OwnerOf(saved.UserName), UserName = saved.UserName, Cart = cart };
            }
        }

        public CartSeed Seed => seed;

        private CatalogStore Catalog => services.GetRequiredService<CatalogStore>();

        private PaymentStore Payments => services.GetRequiredService<PaymentStore>();

        private OrderStore Orders => services.GetRequiredService<OrderStore>();

        // ---- Hooks for other areas ----

        /// <summary>
        /// Stores a cart that is not a current cart (e.g. a quote's) for the user, so it can be read,
        /// changed and submitted by id. Lines that carry Pricing keep it (the quoted prices).
        /// </summary>
        public void PutCart(string userName, Cart cart)
        {
            lock (sync)
            {
                cart.Id = cart.Id ?? Guid.NewGuid().ToString();
                cart.CartLines = cart.CartLines ?? new List<CartLine>();
                foreach (var line in cart.CartLines)
                {
                    line.Id = line.Id ?? Guid.NewGuid().ToString();
                }

                carts[cart.Id] = new StoredCart { Owner = OwnerOf(userName), UserName = userName, Cart = cart, KeepPricing = true };
            }
        }

        /// <summary>The user's current cart, priced and with its lines; the user gets a new empty current cart.</summary>
        public Cart TakeCurrentCart(string userName)
        {
            lock (sync)
            {
                var owner = OwnerOf(userName);
                var stored = Current(owner, userName);
                Price(stored);
                currentCarts.Remove(owner);
                carts.Remove(stored.Cart.Id);
                return stored.Cart;
            }
        }

        /// <summary>A cart by id, whoever it belongs to (a submitted one carries Status "Submitted" and OrderNumber); null when unknown.</summary>
        public Cart FindCart(string cartId)
        {
            lock (sync)
            {
                return cartId != null && carts.TryGetValue(cartId, out var stored) ? stored.Cart : null;
            }
        }

        /// <summary>A cart of the given lines priced from the catalog for the user (their addresses, default shipping).</summary>
        public Cart PriceLines(string userName, IList<CartLine> lines)
        {
            var stored = new StoredCart
            {
                Owner = OwnerOf(userName),
                UserName = userName,
                Cart = NewCart(CartStatus.Submitted)
            };
            stored.Cart.CartLines = (lines ?? new List<CartLine>()).Select(o => new CartLine
            {
                Id = Guid.NewGuid().ToString(),
                ProductId = o.ProductId,
                QtyOrdered = o.QtyOrdered,
                UnitOfMeasure = o.UnitOfMeasure,
                Notes = o.Notes
            }).ToList();
            lock (sync)
            {
                Price(stored);
            }

            return stored.Cart;
        }

        // ---- Reading ----

        public static string OwnerOf(string userName)
        {
            return "user:" + userName.ToLowerInvariant();
        }

        /// <summary>The visitor's current cart (made when missing).</summary>
        public StoredCart Current(string owner, string userName)
        {
            lock (sync)
            {
                if (!currentCarts.TryGetValue(owner, out var stored))
                {
                    stored = new StoredCart { Owner = owner, UserName = userName, Cart = NewCart(CartStatus.Cart) };
                    currentCarts[owner] = stored;
                    carts[stored.Cart.Id] = stored;
                }

                return stored;
            }
        }

        /// <summary>A cart of the visitor by id ("current" for the current cart); null when not theirs.</summary>
        public StoredCart Find(string owner, string userName, string cartId)
        {
            lock (sync)
            {
                if (string.Equals(cartId, "current", StringComparison.OrdinalIgnoreCase))
                {
                    return Current(owner, userName);
                }

                return carts.TryGetValue(cartId ?? string.Empty, out var stored) && stored.Owner == owner ? stored : null;
            }
        }

        /// <summary>The user's carts other than the current one, with the given status.</summary>
        public List<Cart> CartsOf(string owner, string status)
        {
            lock (sync)
            {
                var list = carts.Values
                    .Where(o => o.Owner == owner && o.Cart.Status != CartStatus.Cart.ToString() && string.Equals(o.Cart.Status, status, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                foreach (var stored in list)
                {
                    Price(stored);
                }

                return list.Select(o => Reply(o, new HashSet<string>())).ToList();
            }
        }

        /// <summary>A priced copy of the cart for an answer; expand names the parts to include.</summary>
        public Cart View(StoredCart stored, IEnumerable<string> expand)
        {
            lock (sync)
            {
                Price(stored);
                return Reply(stored, new HashSet<string>(expand ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>The promotions applied to the cart, with the amount each takes off.</summary>
        public List<Promotion> Promotions(StoredCart stored)
        {
            lock (sync)
            {
                Price(stored);
                return Promotions(stored, stored.Cart.OrderSubTotal, ShippingCharge(stored));
            }
        }

        /// <summary>Anonymous lines move into the signed-in user's cart once they sign in.</summary>
        public void MergeAnonymous(string anonymousOwner, string owner, string userName)
        {
            lock (sync)
            {
                if (!currentCarts.TryGetValue(anonymousOwner, out var anonymous))
                {
                    return;
                }

                currentCarts.Remove(anonymousOwner);
                carts.Remove(anonymous.Cart.Id);
                var current = Current(owner, userName);
                foreach (var line in anonymous.Cart.CartLines)
                {
                    AddLine(current, line.ProductId, line.QtyOrdered, line.UnitOfMeasure, line.Notes);
                }

                foreach (var code in anonymous.PromotionCodes.Where(o => !current.PromotionCodes.Contains(o, StringComparer.OrdinalIgnoreCase)))
                {
                    current.PromotionCodes.Add(code);
                }
            }
        }

        // ---- Lines ----

        /// <summary>Adds a product to the cart (merged into a line of the same product, unit and notes).</summary>
        public CartLine AddLine(StoredCart stored, Guid? productId, decimal qtyOrdered, string unitOfMeasure, string notes)
        {
            lock (sync)
            {
                var product = productId.HasValue ? Catalog.FindProduct(productId.Value) : null;
                if (product == null)
                {
                    throw new CartException(404, "Product not found.");
                }

                if (product.IsStyleProductParent)
                {
                    throw new CartException(400, "Choose a style of this product.");
                }

                if (qtyOrdered <= 0)
                {
                    throw new CartException(400, "The quantity must be more than zero.");
                }

                var unit = UnitOf(product, unitOfMeasure);
                var qty = Math.Ceiling(qtyOrdered);
                var line = stored.Cart.CartLines.FirstOrDefault(o => o.ProductId == productId
                    && string.Equals(o.UnitOfMeasure, unit, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(o.Notes ?? string.Empty, notes ?? string.Empty));
                if (line == null)
                {
                    line = new CartLine { Id = Guid.NewGuid().ToString(), ProductId = productId, UnitOfMeasure = unit, Notes = notes };
                    stored.Cart.CartLines.Add(line);
                }

                line.QtyOrdered += qty;
                Price(stored);
                var reply = (CartLine)line.Clone();
                reply.IsQtyAdjusted = qty != qtyOrdered;
                return reply;
            }
        }

        /// <summary>Changes quantity, unit and notes of a line; a quantity of zero removes it (null is returned).</summary>
        public CartLine UpdateLine(StoredCart stored, string lineId, CartLine changes)
        {
            lock (sync)
            {
                var line = stored.Cart.CartLines.FirstOrDefault(o => string.Equals(o.Id, lineId, StringComparison.OrdinalIgnoreCase));
                if (line == null)
                {
                    throw new CartException(404, "Cart line not found.");
                }

                if (changes.QtyOrdered < 0)
                {
                    throw new CartException(400, "The quantity cannot be negative.");
                }

                if (changes.QtyOrdered == 0)
                {
                    stored.Cart.CartLines.Remove(line);
                    return null;
                }

                var product = Catalog.FindProduct(line.ProductId.Value);
                var qty = Math.Ceiling(changes.QtyOrdered);
                line.QtyOrdered = qty;
                line.UnitOfMeasure = string.IsNullOrEmpty(changes.UnitOfMeasure) ? line.UnitOfMeasure : UnitOf(product, changes.UnitOfMeasure);
                line.Notes = changes.Notes;
                Price(stored);
                var reply = (CartLine)line.Clone();
                reply.IsQtyAdjusted = qty != changes.QtyOrdered;
                return reply;
            }
        }

        public bool RemoveLine(StoredCart stored, string lineId)
        {
            lock (sync)
            {
                return stored.Cart.CartLines.RemoveAll(o => string.Equals(o.Id, lineId, StringComparison.OrdinalIgnoreCase)) > 0;
            }
        }

        // ---- Promotions ----

        public Promotion ApplyPromotion(StoredCart stored, string code)
        {
            lock (sync)
            {
                var promotion = seed.Promotions.FirstOrDefault(o => string.Equals(o.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (promotion == null)
                {
                    throw new CartException(400, "Invalid promotion code.");
                }

                Price(stored);
                if (stored.Cart.OrderSubTotal < promotion.MinimumSubtotal)
                {
                    throw new CartException(400, $"This promotion needs a subtotal of at least {MoneyDisplay.Format(promotion.MinimumSubtotal)}.");
                }

                if (!stored.PromotionCodes.Contains(promotion.Code, StringComparer.OrdinalIgnoreCase))
                {
                    stored.PromotionCodes.Add(promotion.Code);
                }

                Price(stored);
                return Promotions(stored, stored.Cart.OrderSubTotal, ShippingCharge(stored))
                    .First(o => string.Equals(o.PromotionCode, promotion.Code, StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool RemovePromotion(StoredCart stored, string promotionId)
        {
            lock (sync)
            {
                return stored.PromotionCodes.RemoveAll(o => string.Equals(PromotionId(o), promotionId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(o, promotionId, StringComparison.OrdinalIgnoreCase)) > 0;
            }
        }

        // ---- Changes of the cart ----

        /// <summary>
        /// Saves the fields of the cart sent by the app, then acts on its Status (see
        /// ICartService.UpdateCart). Returns the cart to answer with.
        /// </summary>
        public Cart Update(StoredCart stored, Cart body, string owner, string userName)
        {
            lock (sync)
            {
                var status = stored.Cart.Status;
                var wanted = string.IsNullOrEmpty(body.Status) ? status : body.Status;
                if (status == CartStatus.Submitted.ToString() || status == CartStatus.AwaitingApproval.ToString() || status == CartStatus.Requisition.ToString())
                {
                    throw new CartException(400, "The order was already submitted.");
                }

                ApplyFields(stored, body, userName);

                var isCurrent = currentCarts.TryGetValue(owner, out var current) && current == stored;
                if (wanted == CartStatus.Submitted.ToString() || wanted == CartStatus.AwaitingApproval.ToString())
                {
                    return Submit(stored, body, owner, userName, isCurrent);
                }

                if (wanted == CartStatus.Saved.ToString() && status != CartStatus.Saved.ToString())
                {
                    if (!isCurrent)
                    {
                        throw new CartException(400, "Only the current cart can be saved.");
                    }

                    return MoveOut(stored, owner, userName, CartStatus.Saved, "Sign in to save an order.", null);
                }

                if (wanted == CartStatus.Requisition.ToString())
                {
                    if (!isCurrent)
                    {
                        throw new CartException(400, "Only the current cart can be sent as a requisition.");
                    }

                    var isRequisitioner = userName != null && seed.RequisitionUserNames.Contains(userName, StringComparer.OrdinalIgnoreCase);
                    return MoveOut(stored, owner, userName, CartStatus.Requisition, "Sign in to send a requisition.", isRequisitioner ? null : "You do not send requisitions.");
                }

                if (wanted == CartStatus.Cart.ToString() && status == CartStatus.Saved.ToString())
                {
                    var target = Current(owner, userName);
                    foreach (var line in stored.Cart.CartLines)
                    {
                        AddLine(target, line.ProductId, line.QtyOrdered, line.UnitOfMeasure, line.Notes);
                    }

                    carts.Remove(stored.Cart.Id);
                    return View(target, new[] { "cartlines" });
                }

                return View(stored, new[] { "cartlines" });
            }
        }

        /// <summary>Removes a saved order; for the current cart, removes its lines and promotions.</summary>
        public void Delete(StoredCart stored, string owner)
        {
            lock (sync)
            {
                if (currentCarts.TryGetValue(owner, out var current) && current == stored)
                {
                    stored.Cart.CartLines.Clear();
                    stored.PromotionCodes.Clear();
                    return;
                }

                if (stored.Cart.Status != CartStatus.Saved.ToString())
                {
                    throw new CartException(400, "Only saved orders can be deleted.");
                }

                carts.Remove(stored.Cart.Id);
            }
        }

        private void ApplyFields(StoredCart stored, Cart body, string userName)
        {
            var cart = stored.Cart;
            cart.PoNumber = body.PoNumber;
            cart.Notes = body.Notes;
            cart.RequestedDeliveryDate = body.RequestedDeliveryDate;
            cart.RequestedPickUpDate = body.RequestedPickUpDate;
            if (body.ShipTo != null)
            {
                cart.ShipTo = body.ShipTo;
                stored.ShipToChosen = true;
            }

            if (body.BillTo != null)
            {
                cart.BillTo = body.BillTo;
                stored.BillToChosen = true;
            }

            if (body.Carrier?.Id != null)
            {
                var carrier = seed.Carriers.FirstOrDefault(o => o.Id == body.Carrier.Id.Value);
                if (carrier == null)
                {
                    throw new CartException(400, "Unknown carrier.");
                }

                cart.Carrier = new CarrierDto { Id = carrier.Id, Description = carrier.Description };
                cart.ShipVia = null;
            }

            if (body.ShipVia != null && body.ShipVia.Id != Guid.Empty)
            {
                var carrier = seed.Carriers.FirstOrDefault(o => o.ShipVias.Any(v => v.Id == body.ShipVia.Id));
                if (carrier == null || (cart.Carrier?.Id != null && cart.Carrier.Id != carrier.Id))
                {
                    throw new CartException(400, "The service is not offered by the carrier.");
                }

                cart.Carrier = new CarrierDto { Id = carrier.Id, Description = carrier.Description };
                cart.ShipVia = new ShipViaDto { Id = body.ShipVia.Id };
            }

            if (body.PaymentMethod != null && !string.IsNullOrEmpty(body.PaymentMethod.Name))
            {
                var method = Payments.MethodsFor(userName).FirstOrDefault(o => string.Equals(o.Name, body.PaymentMethod.Name, StringComparison.OrdinalIgnoreCase));
                cart.PaymentMethod = method ?? throw new CartException(400, "The payment method is not available.");
            }

            if (body.PaymentOptions != null)
            {
                cart.PaymentOptions = cart.PaymentOptions ?? new PaymentOptionsDto();
                cart.PaymentOptions.CreditCard = body.PaymentOptions.CreditCard;
                cart.PaymentOptions.StorePaymentProfile = body.PaymentOptions.StorePaymentProfile && userName != null;
            }
        }

        private Cart Submit(StoredCart stored, Cart body, string owner, string userName, bool isCurrent)
        {
            if (userName == null)
            {
                throw new CartException(401, "Sign in to place an order.");
            }

            var cart = stored.Cart;
            var lines = cart.CartLines;
            if (body.CartLines != null)
            {
                var ids = new HashSet<string>(body.CartLines.Select(o => o.Id).Where(o => o != null), StringComparer.OrdinalIgnoreCase);
                lines = lines.Where(o => ids.Contains(o.Id)).ToList();
            }

            if (lines.Count == 0)
            {
                throw new CartException(400, "The cart has no lines to order.");
            }

            if (!stored.KeepPricing && lines.Any(o => o.QuoteRequired))
            {
                throw new CartException(400, "Some lines need a quote before they can be ordered.");
            }

            if (string.IsNullOrWhiteSpace(cart.PoNumber) && CartCustomer.RequiresPoNumber(services))
            {
                throw new CartException(400, "Enter a PO number.");
            }

            var leftOver = cart.CartLines.Except(lines).ToList();
            cart.CartLines = lines;
            Price(stored);
            var error = Payments.Authorize(userName, cart);
            if (error != null)
            {
                cart.CartLines = lines.Concat(leftOver).ToList();
                throw new CartException(400, error);
            }

            var promotions = Promotions(stored, cart.OrderSubTotal, ShippingCharge(stored));
            var needsApproval = seed.ApprovalUserNames.Contains(userName, StringComparer.OrdinalIgnoreCase);
            if (needsApproval || body.Status == CartStatus.AwaitingApproval.ToString())
            {
                cart.Status = CartStatus.AwaitingApproval.ToString();
                cart.OrderNumber = Orders.NextOrderNumber();
            }
            else
            {
                var order = Orders.PlaceOrder(userName, cart, promotions, null);
                foreach (var line in lines.Where(o => o.ProductId.HasValue))
                {
                    Catalog.TakeStock(line.ProductId.Value, line.UnitOfMeasure, line.QtyOrdered);
                }

                var card = cart.PaymentOptions?.CreditCard;
                if (cart.PaymentMethod?.IsCreditCard == true && !cart.PaymentMethod.IsPaymentProfile && cart.PaymentOptions.StorePaymentProfile && card != null)
                {
                    Payments.Add(userName, new AccountPaymentProfile
                    {
                        CardType = card.CardType,
                        CardHolderName = card.CardHolderName,
                        CardNumber = card.CardNumber,
                        ExpirationDate = $"{card.ExpirationMonth:00}/{card.ExpirationYear}"
                    });
                }

                cart.Status = CartStatus.Submitted.ToString();
                cart.OrderNumber = order.WebOrderNumber;
            }

            cart.OrderDate = DateTimeOffset.Now;
            if (cart.PaymentOptions?.CreditCard != null)
            {
                cart.PaymentOptions.CreditCard.SecurityCode = null;
            }

            if (isCurrent)
            {
                var next = new StoredCart { Owner = owner, UserName = userName, Cart = NewCart(CartStatus.Cart) };
                next.Cart.CartLines.AddRange(leftOver);
                currentCarts[owner] = next;
                carts[next.Cart.Id] = next;
            }

            return View(stored, new[] { "cartlines" });
        }

        /// <summary>Turns the current cart into a saved order or requisition; the visitor gets a new empty cart.</summary>
        private Cart MoveOut(StoredCart stored, string owner, string userName, CartStatus status, string signInMessage, string refusal)
        {
            if (userName == null)
            {
                throw new CartException(401, signInMessage);
            }

            if (refusal != null)
            {
                throw new CartException(400, refusal);
            }

            if (stored.Cart.CartLines.Count == 0)
            {
                throw new CartException(400, "The cart is empty.");
            }

            stored.Cart.Status = status.ToString();
            stored.Cart.OrderDate = DateTimeOffset.Now;
            var next = new StoredCart { Owner = owner, UserName = userName, Cart = NewCart(CartStatus.Cart) };
            currentCarts[owner] = next;
            carts[next.Cart.Id] = next;
            return View(stored, new[] { "cartlines" });
        }

        // ---- Pricing ----

        private Cart NewCart(CartStatus status)
        {
            return new Cart
            {
                Id = Guid.NewGuid().ToString(),
                Status = status.ToString(),
                OrderDate = DateTimeOffset.Now,
                CartLines = new List<CartLine>(),
                Properties = new Dictionary<string, string>()
            };
        }

        /// <summary>Prices every line from the catalog and works out the cart's totals and flags.</summary>
        private void Price(StoredCart stored)
        {
            var cart = stored.Cart;
            var userName = stored.UserName;
            foreach (var line in cart.CartLines)
            {
                PriceLine(line, cart.Status, stored.KeepPricing);
            }

            if (cart.Status == CartStatus.Cart.ToString() && userName != null && !stored.KeepPricing)
            {
                var customer = CartCustomer.Of(services, userName);
                cart.BillTo = stored.BillToChosen ? cart.BillTo : customer.BillTo;
                cart.ShipTo = stored.ShipToChosen ? cart.ShipTo : customer.ShipTo;
            }
            else if (stored.KeepPricing && userName != null && (cart.BillTo == null || cart.ShipTo == null))
            {
                var customer = CartCustomer.Of(services, userName);
                cart.BillTo = cart.BillTo ?? customer.BillTo;
                cart.ShipTo = cart.ShipTo ?? customer.ShipTo;
            }

            if (cart.ShipVia == null || cart.Carrier == null)
            {
                var carrier = seed.Carriers.FirstOrDefault(o => o.Id == cart.Carrier?.Id) ?? seed.Carriers.FirstOrDefault();
                var shipVia = carrier?.ShipVias.FirstOrDefault(o => o.IsDefault) ?? carrier?.ShipVias.FirstOrDefault();
                cart.Carrier = carrier == null ? null : new CarrierDto { Id = carrier.Id, Description = carrier.Description };
                cart.ShipVia = shipVia == null ? null : new ShipViaDto { Id = shipVia.Id };
            }

            var seedShipVia = FindShipVia(cart.ShipVia?.Id);
            if (cart.ShipVia != null && seedShipVia != null)
            {
                cart.ShipVia.Description = seedShipVia.Description;
                cart.ShipVia.IsDefault = seedShipVia.IsDefault;
            }

            cart.OrderSubTotal = MoneyDisplay.Round(cart.CartLines.Sum(o => o.Pricing?.ExtendedUnitNetPrice ?? 0));
            var shipping = ShippingCharge(stored);
            var promotions = Promotions(stored, cart.OrderSubTotal, shipping);
            cart.OrderDiscountAmount = Math.Min(cart.OrderSubTotal, promotions.Where(o => !o.IsShippingDiscount).Sum(o => o.Amount));
            cart.ShippingAndHandling = shipping - promotions.Where(o => o.IsShippingDiscount).Sum(o => o.Amount);
            cart.TotalTax = MoneyDisplay.Round((cart.OrderSubTotal - cart.OrderDiscountAmount) * seed.TaxRate);
            cart.OrderGrandTotal = cart.OrderSubTotal - cart.OrderDiscountAmount + cart.ShippingAndHandling + cart.TotalTax;
            cart.OrderSubTotalDisplay = MoneyDisplay.Format(cart.OrderSubTotal);
            cart.OrderDiscountAmountDisplay = MoneyDisplay.Format(cart.OrderDiscountAmount);
            cart.ShippingAndHandlingDisplay = MoneyDisplay.Format(cart.ShippingAndHandling);
            cart.TotalTaxDisplay = MoneyDisplay.Format(cart.TotalTax);
            cart.OrderGrandTotalDisplay = MoneyDisplay.Format(cart.OrderGrandTotal);
            cart.CurrencySymbol = MoneyDisplay.Symbol;
            cart.PromotionCode = stored.PromotionCodes.Count == 0 ? null : string.Join(",", stored.PromotionCodes);
            cart.LineCount = cart.CartLines.Count;
            cart.TotalQtyOrdered = cart.CartLines.Sum(o => o.QtyOrdered);
            cart.HasInsufficientInventory = cart.CartLines.Any(o => o.HasInsufficientInventory);
            cart.CanCheckOut = cart.CartLines.Any(o => !o.QuoteRequired);
            cart.CanSaveOrder = userName != null && cart.CartLines.Count > 0;
            cart.CanRequestQuote = userName != null && cart.CartLines.Count > 0;
            cart.CanRequisition = userName != null && seed.RequisitionUserNames.Contains(userName, StringComparer.OrdinalIgnoreCase);
            cart.RequiresApproval = userName != null && seed.ApprovalUserNames.Contains(userName, StringComparer.OrdinalIgnoreCase);
            cart.IsAwaitingApproval = cart.Status == CartStatus.AwaitingApproval.ToString();
            cart.Properties = cart.Properties ?? new Dictionary<string, string>();
        }

        private void PriceLine(CartLine line, string status, bool keepPricing)
        {
            var product = line.ProductId.HasValue ? Catalog.FindProduct(line.ProductId.Value) : null;
            line.Status = status;
            line.Properties = line.Properties ?? new Dictionary<string, string>();
            if (product == null)
            {
                line.IsActive = false;
                line.Pricing = null;
                return;
            }

            var unit = UnitOf(product, line.UnitOfMeasure);
            var productUnit = product.ProductUnitOfMeasures?.FirstOrDefault(o => string.Equals(o.UnitOfMeasure, unit, StringComparison.OrdinalIgnoreCase));
            line.UnitOfMeasure = unit;
            line.UnitOfMeasureDisplay = productUnit?.UnitOfMeasureDisplay ?? product.UnitOfMeasureDisplay ?? unit;
            line.UnitOfMeasureDescription = productUnit?.Description ?? product.UnitOfMeasureDescription;
            line.QtyPerBaseUnitOfMeasure = Catalog.QtyPerBaseUnitOfMeasure(product.Id, unit);
            line.ErpNumber = product.ERPNumber;
            line.ShortDescription = product.ShortDescription;
            line.SmallImagePath = product.SmallImagePath;
            line.ManufacturerItem = product.ManufacturerItem;
            line.CustomerName = product.CustomerName;
            line.Brand = product.Brand;
            line.ProductUri = product.UrlSegment;
            line.QuoteRequired = product.QuoteRequired && !(keepPricing && line.Pricing != null);
            line.IsActive = true;
            line.IsRestricted = false;
            line.QtyOnHand = product.QtyOnHand;
            line.Availability = Catalog.GetAvailability(product.Id, unit);
            line.HasInsufficientInventory = product.TrackInventory && line.QtyOrdered * line.QtyPerBaseUnitOfMeasure > product.QtyOnHand;
            line.CanBackOrder = seed.AllowBackOrder;
            if (line.QuoteRequired)
            {
                line.Pricing = null;
                line.IsDiscounted = false;
                return;
            }

            // A quote's lines keep the price agreed on the quote.
            if (keepPricing && line.Pricing != null)
            {
                line.Pricing.QtyOrdered = line.QtyOrdered;
                line.Pricing.ExtendedUnitNetPrice = MoneyDisplay.Round(line.Pricing.UnitNetPrice * line.QtyOrdered);
                line.Pricing.ExtendedUnitNetPriceDisplay = MoneyDisplay.Format(line.Pricing.ExtendedUnitNetPrice);
            }
            else
            {
                line.Pricing = Catalog.PriceProduct(product.Id, unit, line.QtyOrdered);
            }

            line.IsDiscounted = line.Pricing != null && (line.Pricing.IsOnSale || line.Pricing.UnitNetPrice < line.Pricing.UnitListPrice);
        }

        private static string UnitOf(Product product, string unitOfMeasure)
        {
            if (product == null)
            {
                return unitOfMeasure;
            }

            var unit = product.ProductUnitOfMeasures?.FirstOrDefault(o => string.Equals(o.UnitOfMeasure, unitOfMeasure, StringComparison.OrdinalIgnoreCase));
            return unit?.UnitOfMeasure ?? product.UnitOfMeasure ?? unitOfMeasure;
        }

        private SeedShipVia FindShipVia(Guid? shipViaId)
        {
            return shipViaId == null ? null : seed.Carriers.SelectMany(o => o.ShipVias).FirstOrDefault(o => o.Id == shipViaId.Value);
        }

        /// <summary>The shipping charge of the chosen service (free above its threshold, none for an empty cart).</summary>
        private decimal ShippingCharge(StoredCart stored)
        {
            var cart = stored.Cart;
            var shipVia = FindShipVia(cart.ShipVia?.Id);
            if (shipVia == null || cart.CartLines.Count == 0 || CartCustomer.FulfillmentMethod(services, stored.UserName) == "PickUp")
            {
                return 0;
            }

            return shipVia.FreeShippingAbove.HasValue && cart.OrderSubTotal >= shipVia.FreeShippingAbove.Value ? 0 : shipVia.Charge;
        }

        private List<Promotion> Promotions(StoredCart stored, decimal subTotal, decimal shipping)
        {
            var list = new List<Promotion>();
            foreach (var code in stored.PromotionCodes)
            {
                var promotion = seed.Promotions.FirstOrDefault(o => string.Equals(o.Code, code, StringComparison.OrdinalIgnoreCase));
                if (promotion == null || subTotal < promotion.MinimumSubtotal)
                {
                    continue;
                }

                decimal amount;
                var isShipping = false;
                switch (promotion.Type)
                {
                    case "PercentOffOrder":
                        amount = MoneyDisplay.Round(subTotal * promotion.Value / 100);
                        break;
                    case "AmountOffOrder":
                        amount = Math.Min(subTotal, promotion.Value);
                        break;
                    case "FreeShipping":
                        amount = shipping;
                        isShipping = true;
                        break;
                    default:
                        amount = 0;
                        break;
                }

                list.Add(new Promotion
                {
                    Id = PromotionId(promotion.Code),
                    Name = promotion.Name,
                    PromotionCode = promotion.Code,
                    Amount = amount,
                    AmountDisplay = MoneyDisplay.Format(amount),
                    IsShippingDiscount = isShipping,
                    Properties = new Dictionary<string, string>()
                });
            }

            return list;
        }

        private static string PromotionId(string code)
        {
            return code.ToUpperInvariant();
        }

        /// <summary>A copy of the cart for an answer, with only the parts asked for.</summary>
        private Cart Reply(StoredCart stored, HashSet<string> expand)
        {
            var reply = (Cart)stored.Cart.Clone();
            if (!expand.Contains("cartlines"))
            {
                reply.CartLines = null;
            }

            if (expand.Contains("carriers"))
            {
                reply.Carriers = seed.Carriers.Select(o => new CarrierDto
                {
                    Id = o.Id,
                    Description = o.Description,
                    ShipVias = o.ShipVias.Select(v => new ShipViaDto { Id = v.Id, Description = v.Description, IsDefault = v.IsDefault }).ToList()
                }).ToList();
                if (reply.Carrier != null)
                {
                    reply.Carrier.ShipVias = reply.Carriers.First(o => o.Id == reply.Carrier.Id).ShipVias;
                }
            }

            if (expand.Contains("paymentoptions"))
            {
                reply.PaymentOptions = new PaymentOptionsDto
                {
                    PaymentMethods = Payments.MethodsFor(stored.UserName),
                    CreditCard = stored.Cart.PaymentOptions?.CreditCard,
                    CanStorePaymentProfile = stored.UserName != null,
                    StorePaymentProfile = stored.Cart.PaymentOptions?.StorePaymentProfile ?? false
                };
            }
            else
            {
                reply.PaymentOptions = null;
            }

            return reply;
        }
    }

    /// <summary>
    /// Money as the store shows it: rounded to cents, "$1,234.50".
    /// </summary>
    public static class MoneyDisplay
    {
        public const string Symbol = "$";

        public static decimal Round(decimal amount)
        {
            return Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        }

        public static string Format(decimal amount)
        {
            var text = Symbol + Math.Abs(Round(amount)).ToString("#,##0.00", CultureInfo.InvariantCulture);
            return amount < 0 ? "-" + text : text;
        }
    }

    public static class CartEndpoints
    {
        private const string CurrentUrl = "/api/v1/carts/current";

        private class PromotionRequest
        {
            public string PromotionCode { get; set; }
        }

        private class CartLineBatch
        {
            public List<AddCartLine> CartLines { get; set; }
        }

        public static void Register(IServiceCollection services, string seedDirectory)
        {
            var seed = Json.Load<CartSeed>(seedDirectory, "carts.json");
            services.AddSingleton(provider => new CartStore(seed, provider));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/carts", (HttpContext context, CartStore store) => Handle(context, store, visitor =>
            {
                if (visitor.UserName == null)
                {
                    throw new CartException(401, "Sign in to see saved orders.");
                }

                var query = context.Request.Query;
                var status = query["status"].ToString();
                var list = store.CartsOf(visitor.Owner, string.IsNullOrEmpty(status) ? CartStatus.Saved.ToString() : status);
                var sorted = ListQuery.Sort(list, query["sort"], CartKey, "OrderDate DESC");
                var page = ListQuery.Page(sorted, query, 16, out var pagination);
                return Json.Ok(new CartCollectionModel { Carts = page, Pagination = pagination });
            }));

            app.MapGet("/api/v1/carts/{cartId}", (HttpContext context, string cartId, CartStore store) => Handle(context, store, visitor =>
                Json.Ok(store.View(Find(store, visitor, cartId), Expand(context)))));

            app.MapMethods("/api/v1/carts/{cartId}", new[] { "PATCH" }, async (HttpContext context, string cartId, CartStore store) =>
            {
                var body = await Json.Read<Cart>(context.Request);
                return Handle(context, store, visitor =>
                {
                    if (body == null)
                    {
                        throw new CartException(400, "The cart is missing.");
                    }

                    return Json.Ok(store.Update(Find(store, visitor, cartId), body, visitor.Owner, visitor.UserName));
                });
            });

            app.MapDelete("/api/v1/carts/{cartId}", (HttpContext context, string cartId, CartStore store) => Handle(context, store, visitor =>
            {
                store.Delete(Find(store, visitor, cartId), visitor.Owner);
                return Results.Ok();
            }));

            app.MapGet(CurrentUrl + "/cartlines", (HttpContext context, CartStore store) => Handle(context, store, visitor =>
                Json.Ok(new CartLineCollectionModel { CartLines = store.View(visitor.Current, new[] { "cartlines" }).CartLines })));

            app.MapPost(CurrentUrl + "/cartlines", async (HttpContext context, CartStore store) =>
            {
                var line = await Json.Read<AddCartLine>(context.Request);
                return Handle(context, store, visitor =>
                {
                    if (line == null)
                    {
                        throw new CartException(400, "The line is missing.");
                    }

                    return Json.Ok(store.AddLine(visitor.Current, line.ProductId, line.QtyOrdered, line.UnitOfMeasure, line.Notes));
                });
            });

            app.MapPost(CurrentUrl + "/cartlines/batch", async (HttpContext context, CartStore store) =>
            {
                var batch = await Json.Read<CartLineBatch>(context.Request);
                return Handle(context, store, visitor =>
                {
                    var added = new List<CartLine>();
                    foreach (var line in batch?.CartLines ?? new List<AddCartLine>())
                    {
                        try
                        {
                            added.Add(store.AddLine(visitor.Current, line.ProductId, line.QtyOrdered, line.UnitOfMeasure, line.Notes));
                        }
                        catch (CartException)
                        {
                            // A line that cannot be added is left out; the others go in.
                        }
                    }

                    return Json.Ok(new CartLineCollectionModel { CartLines = added });
                });
            });

            app.MapMethods(CurrentUrl + "/cartlines/{cartLineId}", new[] { "PATCH" }, async (HttpContext context, string cartLineId, CartStore store) =>
            {
                var changes = await Json.Read<CartLine>(context.Request);
                return Handle(context, store, visitor =>
                {
                    if (changes == null)
                    {
                        throw new CartException(400, "The line is missing.");
                    }

                    var line = store.UpdateLine(visitor.Current, cartLineId, changes);
                    return line == null ? Json.Ok(new CartLine { Id = cartLineId, QtyOrdered = 0 }) : Json.Ok(line);
                });
            });

            app.MapDelete(CurrentUrl + "/cartlines/{cartLineId}", (HttpContext context, string cartLineId, CartStore store) => Handle(context, store, visitor =>
                store.RemoveLine(visitor.Current, cartLineId) ? Results.Ok() : Results.NotFound("Cart line not found.")));

            app.MapPost(CurrentUrl + "/wishlists/{wishListId}", (HttpContext context, Guid wishListId, CartStore store) => Handle(context, store, visitor =>
            {
                if (visitor.UserName == null)
                {
                    throw new CartException(401, "Sign in to use lists.");
                }

                var lines = context.RequestServices.GetRequiredService<WishListStore>().GetWishListLines(visitor.UserName, wishListId);
                if (lines == null)
                {
                    throw new CartException(404, "List not found.");
                }

                var added = new List<CartLine>();
                foreach (var line in lines.Where(o => o.CanAddToCart && o.QtyOrdered > 0))
                {
                    try
                    {
                        added.Add(store.AddLine(visitor.Current, line.ProductId, line.QtyOrdered, line.UnitOfMeasure, line.Notes));
                    }
                    catch (CartException)
                    {
                        // A product that is gone from the catalog is skipped.
                    }
                }

                if (added.Count == 0)
                {
                    throw new CartException(400, "No line of the list can be added to the cart.");
                }

                return Json.Ok(new CartLineCollectionModel { CartLines = added });
            }));

            app.MapGet(CurrentUrl + "/promotions", (HttpContext context, CartStore store) => Handle(context, store, visitor =>
                Json.Ok(new PromotionCollectionModel { Promotions = store.Promotions(visitor.Current) })));

            app.MapPost(CurrentUrl + "/promotions", async (HttpContext context, CartStore store) =>
            {
                var request = await Json.Read<PromotionRequest>(context.Request);
                return Handle(context, store, visitor => Json.Ok(store.ApplyPromotion(visitor.Current, request?.PromotionCode)));
            });

            app.MapDelete(CurrentUrl + "/promotions/{promotionId}", (HttpContext context, string promotionId, CartStore store) => Handle(context, store, visitor =>
                store.RemovePromotion(visitor.Current, promotionId) ? Results.Ok() : Results.NotFound("Promotion not found.")));
        }

        /// <summary>The visitor's cart by id ("current" included); 404 when not theirs.</summary>
        private static StoredCart Find(CartStore store, CartVisitor visitor, string cartId)
        {
            return store.Find(visitor.Owner, visitor.UserName, cartId) ?? throw new CartException(404, "Cart not found.");
        }

        private static string[] Expand(HttpContext context)
        {
            return context.Request.Query["expand"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        private static Func<Cart, object> CartKey(string key)
        {
            switch (key.ToLowerInvariant())
            {
                case "orderdate":
                    return o => o.OrderDate;
                case "ordergrandtotal":
                    return o => o.OrderGrandTotal;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Works out who is asking (anonymous visitors only where the store lets them browse),
        /// moves an anonymous cart into a user's cart at sign-in, and turns CartException into
        /// its status and message.
        /// </summary>
        private static IResult Handle(HttpContext context, CartStore store, Func<CartVisitor, IResult> action)
        {
            try
            {
                var userName = Auth.UserName(context);
                if (userName == null && !CartCustomer.MayBrowseAnonymously(context.RequestServices))
                {
                    throw new CartException(401, "Sign in to use the cart.");
                }

                var owner = userName == null ? Auth.SessionKey(context) : CartStore.OwnerOf(userName);
                if (userName != null && context.Request.Cookies.TryGetValue(Auth.SessionCookieName, out var cookie) && !string.IsNullOrEmpty(cookie))
                {
                    store.MergeAnonymous("anonymous:" + cookie, owner, userName);
                }

                return action(new CartVisitor(owner, userName, store));
            }
            catch (CartException exception)
            {
                return Results.Text(Newtonsoft.Json.JsonConvert.SerializeObject(new { message = exception.Message }), "application/json", statusCode: exception.StatusCode);
            }
        }
    }

    /// <summary>
    /// Who is using the cart: the owner key, the user (null when anonymous) and their current cart.
    /// </summary>
    public class CartVisitor
    {
        private readonly CartStore store;

        public CartVisitor(string owner, string userName, CartStore store)
        {
            Owner = owner;
            UserName = userName;
            this.store = store;
        }

        public string Owner { get; }

        public string UserName { get; }

        public StoredCart Current => store.Current(Owner, UserName);
    }

    /// <summary>
    /// What the cart needs from the session and settings areas: the user's bill-to, ship-to and
    /// fulfillment method, whether anonymous visitors may browse (and so have a cart), and whether
    /// orders need a PO number.
    /// </summary>
    public static class CartCustomer
    {
        /// <summary>The bill-to and ship-to of the user's session.</summary>
        public static (BillTo BillTo, ShipTo ShipTo) Of(IServiceProvider services, string userName)
        {
            var session = services.GetRequiredService<SessionStore>().ForUser(userName);
            return (session.BillTo, session.ShipTo);
        }

        /// <summary>"Ship" or "PickUp", as chosen in the user's session.</summary>
        public static string FulfillmentMethod(IServiceProvider services, string userName)
        {
            return userName == null ? "Ship" : services.GetRequiredService<SessionStore>().ForUser(userName).FulfillmentMethod ?? "Ship";
        }

        public static bool MayBrowseAnonymously(IServiceProvider services)
        {
            return !services.GetRequiredService<SettingsStore>().SignInRequiredToBrowse;
        }

        public static bool RequiresPoNumber(IServiceProvider services)
        {
            return services.GetRequiredService<SettingsStore>().Settings?.SettingsCollection?.CartSettings?.RequiresPoNumber ?? false;
        }
    }
}
