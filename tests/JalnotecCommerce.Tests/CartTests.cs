/*
 * Drives the cart, checkout, requisition, quick order and saved order screens end to end through
 * AppHarness, then checks view model state, the alerts shown and what the cart and order services
 * store. Each test starts its own Shopper session. AddLine puts lines straight into the cart
 * through the cart line service, so a cart view that is already open has to be reloaded before it
 * shows them. Tests for a named user call ClearCart first, so that lines left by an earlier run
 * cannot change the totals. Header and Line reach into the cart view's sections to find the header
 * and a line cell by product number.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Webkit;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Checkout;
using Jalnotec.Commerce.Core.ViewModels.Checkout.BillingAndShipping;
using Jalnotec.Commerce.Core.ViewModels.Checkout.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels.QuickOrder;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Commands;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>
    /// Add to cart, the cart, checkout, requisitions, quick order, saved orders. Carts
    /// are a guest's own or belong to users no other test signs in as (shopper2, requisitioner1).
    /// </summary>
    [Collection("App")]
    public class CartTests
    {
        /// <summary>
        /// Product ids passed to AddLine. The totals asserted below follow from them: two Hammer
        /// and one ScrewdriverSet come to $83.99, and two Hammer alone to $49.00, so one
        /// ScrewdriverSet is $34.99 and one Hammer is $24.50 below the price break.
        /// </summary>
        private static readonly Guid Hammer = new Guid("a3000000-0000-0000-0010-000000000004");
        private static readonly Guid ScrewdriverSet = new Guid("a3000000-0000-0000-0010-000000000005");
        private static readonly Guid ConcreteAnchors = new Guid("a3000000-0000-0000-0010-000000000015");

        [Fact]
        public async Task AddToCartFromProductDetailRefusesQuantityZeroAndAddsTheChosenQuantity()
        {
            var shopper = await Shopper.Start();
            var drill = await shopper.OpenDrill();
            // Single fails the test unless the product detail shows exactly one add-to-cart item.
            var addToCart = drill.DetailItems.OfType<ProductDetailAddToCartViewModel>().Single();

            addToCart.InitiateChangeInQuantity("0");
            // The quantity change starts a price lookup. Waiting for it to finish means the add
            // runs with the quantity just typed.
            await AppHarness.Until(() => !addToCart.IsLoadingPrice);
            await addToCart.AddToCartCommand.ExecuteAsync();
            // A quantity of zero is refused with an alert. Since this is the only alert so far,
            // the whole alert list is compared.
            Assert.Equal(new[] { "Quantity is required or greater than 0." }, shopper.App.Alerts);

            addToCart.InitiateChangeInQuantity("2");
            // Two units give $258.00, which is $129.00 each. Waiting for that text shows the new
            // quantity has been priced.
            await AppHarness.Until(() => addToCart.SubtotalValueText == "$258.00");
            await addToCart.AddToCartCommand.ExecuteAsync();
            Assert.Equal("Product Added to Cart", shopper.App.Alerts.Last());

            var cart = await shopper.OpenCart();
            // Quantities are formatted with no decimals, so a QtyOrdered of 2 reads as x2.
            Assert.Equal(new[] { "BL-DR200 x2" }, cart.Cart.CartLines.Select(l => $"{l.ErpNumber} x{l.QtyOrdered:0}"));
        }

        [Fact]
        public async Task CartChangesAQuantityKeepsALineNoteAndRemovesALineSetToZero()
        {
            var shopper = await Shopper.Start();
            await AddLine(shopper, Hammer, 2);
            await AddLine(shopper, ScrewdriverSet, 1);
            var cart = await shopper.OpenCart();
            // 2 × $24.50 + $34.99 = $83.99.
            Assert.Equal("$83.99", Header(cart).SubtotalAmount);

            // Twelve hammers reach the price break of $22.00.
            Line(cart, "CW-HM16").InitiateChangeInQuantity("12");
            // 12 × $22.00 = $264.00, plus $34.99 for the screwdriver set, gives $298.99. The wait
            // also needs loading to end, so the next step does not act on a cart that is still
            // updating.
            await AppHarness.Until(() => Header(cart).SubtotalAmount == "$298.99" && !cart.IsLoading);

            // The line's action opens a menu. Menus.Last() is the one just opened, and its Line
            // Notes entry opens the notes editor.
            Line(cart, "CW-HM16").QuoteLineAction.Execute(null);
            shopper.Menus.Last().Items.Single(i => i.Title == "Line Notes").Action();
            var notes = shopper.App.Current<QuoteLineNotesViewModel>();
            ((DefaultTextViewCellViewModel)notes.Sections.SectionViewModels.Single().Cells.Single()).Value = "Leave at the gate";
            notes.DoneCommand.Execute();
            // DoneCommand returns to the cart. The wait ends once the same cart view model is
            // current again.
            await AppHarness.Until(() => shopper.App.Current<CartViewModel>() == cart);
            // Reading the cart back from the cart service checks that the note was stored, not
            // only shown.
            var stored = await shopper.App.Resolve<ICartService>().GetCurrentCart(true);
            Assert.Equal("Leave at the gate", stored.CartLines.Single(l => l.ErpNumber == "CW-HM16").Notes);

            // A quantity of zero asks to remove the line (answered OK).
            Line(cart, "BL-SD10").InitiateChangeInQuantity("0");
            // The removal is confirmed through an alert. Waiting for one line and no loading lets
            // the totals settle before they are checked.
            await AppHarness.Until(() => cart.Cart.CartLines.Count == 1 && !cart.IsLoading);
            Assert.StartsWith("Changing quantity to zero will remove this item", shopper.App.Alerts.Last());
            Assert.Equal("$295.64", Header(cart).EstimatedTotalAmount); // 264.00 + 12.50 shipping + 19.14 tax
        }

        [Fact]
        public async Task CartTellsHowManyOfALineAreInStock()
        {
            var shopper = await Shopper.Start();
            await AddLine(shopper, ConcreteAnchors, 8);
            var cart = await shopper.OpenCart();
            Assert.Equal("5 of 8 requested items are in stock.", Line(cart, "CW-CA14").InsufficientInventoryMessage);
        }

        [Fact]
        public async Task CheckoutShipsToAChosenAddressOnAPurchaseOrderWithAPromotionCode()
        {
            var shopper = await Shopper.Start("shopper2");
            // The named user's cart may still hold lines from an earlier run, and those would
            // change the order total asserted below.
            await ClearCart(shopper);
            await AddLine(shopper, Hammer, 2);
            var cart = await shopper.OpenCart();

            // The checkout command stays pending while checkout is open, so its task is kept and
            // awaited only after the confirmation is closed.
            var checkingOut = cart.CheckoutCommand.ExecuteAsync();
            await AppHarness.Until(() => shopper.App.Current<CheckoutViewModel>()?.Sections != null);
            var checkout = shopper.App.Current<CheckoutViewModel>();
            // Continue is enabled only once the billing and shipping section has loaded.
            await AppHarness.Until(() => checkout.IsContinueEnabled);

            var billingShipping = (CheckoutSectionBillingShippingViewModel)checkout.Sections[0];
            // The second section of billing and shipping holds the ship-to address cell, whose
            // action link opens the address selection.
            var shipTo = billingShipping.Sections.SectionViewModels[1].Cells.OfType<OptionalAddressViewModel>().Single();
            // This task ends only after an address is picked in the selection screen, so it is
            // awaited after SelectAddressCommand runs.
            var choosing = ((IMvxAsyncCommand)shipTo.ActionLink).ExecuteAsync();
            // The list must hold more than one address before the wanted one can be chosen.
            await AppHarness.Until(() => shopper.App.Current<ShipToAddressExclusiveSelectingViewModel>()?.ModelList?.Count > 1);
            var shipTos = shopper.App.Current<ShipToAddressExclusiveSelectingViewModel>();
            await shipTos.SelectAddressCommand.ExecuteAsync(shipTos.ModelList.Single(a => a.Address.Address1 == "2500 Lake Road"));
            await choosing;
            // Continue moves on from billing and shipping to the payment details section.
            await checkout.ContinueCommand.ExecuteAsync();

            var payment = (CheckoutSectionPaymentDetailsViewModel)checkout.Sections[1];
            var cells = payment.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<DefaultTextCellViewModel>().ToList();
            var promotionCode = cells.Single(c => c.TestLabel == "PromotionCode");
            promotionCode.Value = "BOGUS";
            await ((IMvxAsyncCommand)promotionCode.ActionLink).ExecuteAsync();
            // An unknown code leaves its error on the promotion code cell.
            Assert.Equal("Invalid Promotion Code", promotionCode.ErrorMessage);
            promotionCode.Value = "SAVE10";
            await ((IMvxAsyncCommand)promotionCode.ActionLink).ExecuteAsync();
            // $4.90 comes off the $49.00 subtotal of two hammers.
            await AppHarness.Until(() => checkout.PromotionValue == "- $4.90");

            payment.SelectedPaymentMethod = payment.PaymentMethods.Single(m => m.Name == "PO");
            cells.Single(c => c.TestLabel == "PONumber").Value = "PO-77";
            // With a PO method and number, Continue reaches the review step, where the button
            // title changes. The next Continue places the order.
            await checkout.ContinueCommand.ExecuteAsync();
            Assert.Equal("Place Your Order", checkout.ContinueButtonTitle);
            await checkout.ContinueCommand.ExecuteAsync();

            Assert.Equal(CheckoutViewModel.CheckoutState.OrderPlaced, checkout.CurrentCheckoutState);
            // The order is fetched by the number on the confirmation, so PO, ship-to and total are
            // checked as stored.
            var order = await shopper.App.Resolve<IOrderService>().GetOrder(checkout.ConfirmationViewModel.OrderNumber);
            Assert.Equal("PO-77", order.CustomerPO);
            Assert.Equal("2500 Lake Road", order.ShipToAddress1);
            Assert.Equal(59.80m, order.OrderTotal); // 49.00 - 4.90 + 12.50 shipping + 3.20 tax

            // Closing the confirmation ends checkout and lets checkingOut complete.
            await checkout.ConfirmationViewModel.ContinueCommand.ExecuteAsync();
            await checkingOut;
            // Placing the order empties the cart held by the cart view model.
            Assert.Empty(cart.Cart.CartLines);
        }

        [Fact]
        public async Task CardDeclinedByTheBillingServiceFailsTheOrderAndKeepsTheCart()
        {
            var shopper = await Shopper.Start("shopper2");
            await ClearCart(shopper);
            await AddLine(shopper, Hammer, 1);
            var cart = await shopper.OpenCart();
            _ = cart.CheckoutCommand.ExecuteAsync(); // runs until the checkout closes
            // Comparing with true keeps the condition false while no checkout is current yet.
            await AppHarness.Until(() => shopper.App.Current<CheckoutViewModel>()?.IsContinueEnabled == true);
            var checkout = shopper.App.Current<CheckoutViewModel>();
            // The first Continue leaves billing and shipping for payment details.
            await checkout.ContinueCommand.ExecuteAsync();

            var payment = (CheckoutSectionPaymentDetailsViewModel)checkout.Sections[1];
            payment.SelectedPaymentMethod = payment.PaymentMethods.Single(m => m.Name == "CC");
            // Choosing CC opens the card screen. The wait also needs the card entry web view to be
            // shown, because the card number and security code go through CardEntryForm.
            await AppHarness.Until(() => shopper.App.Current<CheckoutCreditCardViewModel>()?.Sections != null && shopper.App.Shows<TokenExWebViewItem>());
            var cells = shopper.App.Current<CheckoutCreditCardViewModel>().Sections.SectionViewModels.SelectMany(s => s.Cells).ToList();
            cells.OfType<DefaultTextCellViewModel>().Single(c => c.TestLabel == "CardHolderName").Value = "Shay Shopper";
            cells.OfType<DefaultPickerTextCellViewModel>().Single(c => c.TestLabel == "ExpirationMonth").SelectedValue = 12;
            // Two years ahead of today keeps the expiry date in the future whenever the test runs.
            cells.OfType<DefaultPickerTextCellViewModel>().Single(c => c.TestLabel == "ExpirationYear").SelectedValue = DateTime.Today.Year + 2;
            CardEntryForm.AcceptedCardNumber = "4111111111111111";
            CardEntryForm.AcceptedSecurityCode = "123";
            // The card screen has one button, and it submits the card.
            await ((IMvxAsyncCommand)cells.OfType<ListViewButtonViewModel>().Single().ButtonCommand).ExecuteAsync();
            // Submitting returns to the same checkout, with Continue enabled again.
            await AppHarness.Until(() => shopper.App.Current<CheckoutViewModel>() == checkout && checkout.IsContinueEnabled);

            // The first Continue goes to review and the second tries to place the order.
            await checkout.ContinueCommand.ExecuteAsync();
            await checkout.ContinueCommand.ExecuteAsync();
            Assert.Equal("Order Failed", shopper.App.Alerts.Last());
            // A failed order leaves checkout at the review step rather than at OrderPlaced.
            Assert.Equal(CheckoutViewModel.CheckoutState.ReviewOrder, checkout.CurrentCheckoutState);
            // The one line added above is still in the cart the service holds.
            Assert.Single((await shopper.App.Resolve<ICartService>().GetCurrentCart(true)).CartLines);
        }

        [Fact]
        public async Task RequisitionerSubmitsTheCartAsARequisition()
        {
            var shopper = await Shopper.Start("requisitioner1");
            await ClearCart(shopper);
            var cart = await shopper.OpenCart();

            // Submitting an empty cart does nothing.
            await cart.CheckoutCommand.ExecuteAsync();
            // The view is still the same cart, and no requisition screen opened.
            Assert.Same(cart, shopper.App.Current<CartViewModel>());

            await AddLine(shopper, Hammer, 1);
            // AddLine bypasses the view, so the cart is reloaded before its title and command see
            // the line.
            await cart.LoadCartAsync();
            Assert.Equal("Submit Requisition", cart.CheckoutButtonTitle);
            await cart.CheckoutCommand.ExecuteAsync();
            // Submitting shows a requisition confirmation, and its Continue goes back to shopping.
            await shopper.App.Current<RequisitionConfirmationViewModel>().ContinueCommand.ExecuteAsync();

            // Continue shopping: the shop tab, with the cart emptied.
            Assert.NotNull(shopper.App.Current<ShopViewModel>());
            Assert.Empty(cart.Cart.CartLines);
            var requisitions = await shopper.App.Resolve<ICartService>().GetCarts(new CartQueryParameters { Status = "Requisition" });
            // One hammer at $24.50 is the subtotal of the requisition just submitted. Contains is
            // used because other requisitions may exist.
            Assert.Contains(requisitions.Carts, c => c.OrderSubTotal == 24.50m);
        }

        [Fact]
        public async Task QuickOrderAddsTypedNumbersAndAPickedVariantToTheCart()
        {
            var shopper = await Shopper.Start();
            await shopper.OpenShopAction(ActionType.QuickOrder);
            var quickOrder = shopper.App.Current<QuickOrderViewModel>();

            await quickOrder.SearchBarViewModel.SearchCommand.ExecuteAsync("NOPE-123");
            // Single also proves that no other alert was raised before this search.
            Assert.Equal("Not found for NOPE-123", shopper.App.Alerts.Single());

            // A barcode in front of the camera, once the scanner is open.
            quickOrder.ShowScanViewCommand.Execute();
            // See returns true only while the scanner is open and taking barcodes, and here it
            // hands the scanner one barcode.
            Assert.True(CameraSource.See(new Barcode { RawValue = "CW-HM16" }));
            await AppHarness.Until(() => quickOrder.ScanState == ScanState.Success);
            // A number with variants opens the variant picker. The search task ends only after the
            // picker's Done, so it is awaited afterwards.
            var picking = quickOrder.SearchBarViewModel.SearchCommand.ExecuteAsync("SW-NG100");
            await AppHarness.Until(() => shopper.App.Current<ProductVariantPickerViewModel>()?.DataSource != null);
            var picker = shopper.App.Current<ProductVariantPickerViewModel>();
            picker.SelectStyleValueCommand.Execute(picker.DataSource.SectionViewModels.Single().StyleValues.Single(v => v.DisplayName == "Large"));
            await picker.DataSource.FooterViewModel.DoneCommand.ExecuteAsync();
            await picking;
            // The later entry, the picked variant, comes first in the scan list.
            Assert.Equal(new[] { "SW-NG100-L", "CW-HM16" }, quickOrder.QuickScanList.Select(i => i.ProductNumber));

            await quickOrder.AddToCartCommand.ExecuteAsync();
            // Adding to the cart empties the scan list.
            Assert.Empty(quickOrder.QuickScanList);
            var cart = await shopper.App.Resolve<ICartService>().GetCurrentCart(true);
            // The cart's line order is not relied on, so the numbers are sorted before comparing.
            Assert.Equal(new[] { "CW-HM16", "SW-NG100-L" }, cart.CartLines.Select(l => l.ErpNumber).OrderBy(n => n));

            // Leaving the screen while the scanner is open lets go of the camera.
            quickOrder.ShowScanViewCommand.Execute();
            shopper.Main.GoBack();
            await AppHarness.Until(() => shopper.App.Shown<QuickOrderViewModel>() == null);
            // After the screen closes, See returns false because the scanner no longer takes
            // barcodes.
            Assert.False(CameraSource.See(new Barcode { RawValue = "CW-HM16" }));
        }

        [Fact]
        public async Task SavedOrderIsSavedFromTheCartAndPutBackIntoIt()
        {
            var shopper = await Shopper.Start("shopper2");
            // An empty cart is needed, both for the empty-save check and so the saved order holds
            // only the lines added here.
            await ClearCart(shopper);
            var cart = await shopper.OpenCart();
            var footer = (CartViewFooterViewModel)cart.Sections.FooterViewModel;

            // Saving an empty cart does nothing.
            await ((IMvxAsyncCommand)footer.SaveOrderCommand).ExecuteAsync();
            // No alert at all is raised when an empty cart is saved.
            Assert.Empty(shopper.App.Alerts);

            await AddLine(shopper, ScrewdriverSet, 3);
            // The line went in through the service, so the view reloads before saving.
            await cart.LoadCartAsync();
            await ((IMvxAsyncCommand)footer.SaveOrderCommand).ExecuteAsync();
            Assert.Equal("Order Saved", shopper.App.Alerts.Single());
            // Saving the order empties the current cart.
            Assert.Empty(cart.Cart.CartLines);

            await shopper.OpenShopAction(ActionType.SavedOrders);
            var savedOrders = shopper.App.Current<SavedOrdersViewModel>();
            // The saved orders list loads after the screen opens, so the test waits for at least
            // one entry.
            await AppHarness.Until(() => savedOrders.ModelList?.Count > 0);
            // First is taken because ClearCart leaves earlier saved orders in place.
            savedOrders.SelectSavedOrdersCommand.Execute(savedOrders.ModelList.First());
            await AppHarness.Until(() => shopper.App.Current<SavedOrdersDetailViewModel>()?.DataSource != null);
            var detail = shopper.App.Current<SavedOrdersDetailViewModel>();
            Assert.Equal(new[] { "BL-SD10 x3" }, detail.Cart.CartLines.Select(l => $"{l.ErpNumber} x{l.QtyOrdered:0}"));

            await ((IMvxAsyncCommand)((SavedOrdersDetailFooterViewModel)detail.DataSource.FooterViewModel).PlaceSavedOrderCommand).ExecuteAsync();
            // Placing the saved order returns to the same cart view model. The wait needs loading
            // finished and lines present before they are compared.
            await AppHarness.Until(() => shopper.App.Shown<CartViewModel>() == cart && !cart.IsLoading && cart.Cart.CartLines.Count > 0);
            Assert.Equal(new[] { "BL-SD10 x3" }, cart.Cart.CartLines.Select(l => $"{l.ErpNumber} x{l.QtyOrdered:0}"));
        }

        private static CartViewHeaderViewModel Header(CartViewModel cart) => (CartViewHeaderViewModel)cart.Sections.HeaderViewModel;

        /// <summary>
        /// Single fails the test when no line, or more than one line, has the given product number.
        /// </summary>
        private static CartLineViewModel Line(CartViewModel cart, string productNumber) =>
            cart.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<CartLineViewModel>().Single(l => l.ProductNumber == productNumber);

        /// <summary>
        /// The line is added through the service in the EA unit, so a cart view that is already
        /// open does not show it until it reloads.
        /// </summary>
        private static Task AddLine(Shopper shopper, Guid productId, int quantity) =>
            shopper.App.Resolve<ICartLineService>().AddCartLine(new AddCartLine { ProductId = productId, QtyOrdered = quantity, UnitOfMeasure = "EA" });

        /// <summary>
        /// Deletes the current cart only when it has lines. A cart with no lines, or with null
        /// CartLines, is left alone, since null &gt; 0 is false.
        /// </summary>
        private static async Task ClearCart(Shopper shopper)
        {
            var cartService = shopper.App.Resolve<ICartService>();
            var cart = await cartService.GetCurrentCart(true);
            if (cart.CartLines?.Count > 0)
            {
                await cartService.DeleteCart(cart.Id);
            }
        }
    }
}
