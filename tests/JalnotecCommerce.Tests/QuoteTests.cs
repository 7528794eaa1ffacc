/*
 * Drives the app's quote screens end to end through an AppHarness. Each test starts at the main
 * screen with AccountTests.StartAtMain, signs in as a buyer or a sales rep, and steers view models
 * by running their commands. AppHarness.Until waits for asynchronous loads and navigation to
 * settle between steps. Helpers at the end give the signed-in user a one-line cart through the
 * cart services, open the quote list from the account screen or the quote request from the cart
 * tab, and pick cells out of a screen's sections by type. One test creates a quote in a buyer
 * session, and a second harness signed in as a sales rep then finds it in its list by number,
 * prices it and submits it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Checkout;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Core.ViewModels.Selection;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>Quotes, pricing, messages, requesting a quote, a job quote turned into an order.</summary>
    [Collection("App")]
    public class QuoteTests
    {
        [Fact]
        public async Task QuoteListFiltersByStatusOpensDetailsAndExchangesMessages()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            var list = await OpenQuotes(app);

            // The From date is now and the To date a week earlier, so saving must keep the filter
            // screen current and raise the range alert instead of reloading the list.
            list.SelectFilterCommand.Execute();
            var filter = app.Current<QuoteFilterViewModel>();
            await AppHarness.Until(() => filter.Sections != null);
            filter.RequestFromDate = DateTimeOffset.Now;
            filter.RequestToDate = DateTimeOffset.Now.AddDays(-7);
            filter.SaveCommand.Execute();
            Assert.Same(filter, app.Current<QuoteFilterViewModel>());
            Assert.Equal("From Date should be less than or equal To Date", app.Alerts.Last());
            // Clearing both dates and setting the first picker cell to "Proposed" lets the save go
            // through. The wait then requires a loaded, non-empty list in which every quote has
            // that status.
            filter.RequestFromDate = null;
            filter.RequestToDate = null;
            filter.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<DefaultPickerTextCellViewModel>().First().SelectedValue = "Proposed";
            filter.SaveCommand.Execute();
            await AppHarness.Until(() => !list.IsLoading && list.ModelList.Count > 0 && list.ModelList.All(q => q.Quote.Status == "Proposed"));

            // Saving the filter a second time reloads the list once.
            var loads = 0;
            // Counts only ModelList change notifications, so other property changes on the list do
            // not count as reloads.
            list.PropertyChanged += (sender, e) => loads += e.PropertyName == nameof(QuoteViewModel.ModelList) ? 1 : 0;
            list.SelectFilterCommand.Execute();
            await AppHarness.Until(() => app.Current<QuoteFilterViewModel>()?.Sections != null);
            app.Current<QuoteFilterViewModel>().SaveCommand.Execute();
            // Once the first reload is seen and loading has stopped, the half-second pause gives a
            // second reload time to show up, so a count of one shows that a single save reloads
            // the list once.
            await AppHarness.Until(() => loads > 0 && !list.IsLoading);
            await Task.Delay(500);
            Assert.Equal(1, loads);

            // Selecting Q1003 opens the details screen for a proposed quote, and the test expects
            // that quote to have two lines.
            list.SelectQuoteCommand.Execute(list.ModelList.Single(q => q.QuoteNumber == "Q1003"));
            var details = app.Current<QuoteDetailsProposedViewModel>();
            await AppHarness.Until(() => details.DataSource != null);
            Assert.Equal(2, details.Quote.QuoteLineCollection.Count);

            var messageRow = details.DataSource.SectionViewModels.SelectMany(s => s.Cells).OfType<QuoteDetailsMessageViewModel>().Single();
            // The message row opens the communications screen. The counts fall back to 0 because
            // MessageCollection can be null before any message exists.
            await details.ViewMessageCommand.ExecuteAsync(messageRow);
            var messages = app.Current<QuoteCommunicationsViewModel>();
            await AppHarness.Until(() => messages.Sections != null);
            var count = messages.Quote.MessageCollection?.Count ?? 0;
            // An empty message must leave the count unchanged, while a real one adds exactly one
            // message and shows it among the first section's cells.
            await messages.SendMessageCommand.ExecuteAsync(string.Empty);
            Assert.Equal(count, messages.Quote.MessageCollection?.Count ?? 0);
            await messages.SendMessageCommand.ExecuteAsync("Can you ship these by Friday?");
            Assert.Equal(count + 1, messages.Quote.MessageCollection.Count);
            Assert.Contains(messages.Sections.SectionViewModels[0].Cells.OfType<QuoteMessageViewModel>(), m => m.QuoteMessage.Body == "Can you ship these by Friday?");
            Assert.False(messages.NotFound);

            // Cancelling must return to the same details instance, and the wait lasts until its
            // rebuilt message row shows the text just sent.
            messages.CancelCommand.Execute();
            await AppHarness.Until(() => app.Shown<QuoteDetailsProposedViewModel>() == details
                && details.DataSource?.SectionViewModels.SelectMany(s => s.Cells).OfType<QuoteDetailsMessageViewModel>().SingleOrDefault()?.MessageContent == "Can you ship these by Friday?");
        }

        [Fact]
        public async Task BuyerRequestsAJobQuoteFromTheCartOnlyWithAJobName()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn("shopper2");
            await AddToCart(app, Drill, 3);
            var request = await OpenQuoteRequest(app);

            // Running the radio cell's link turns the request into a job quote, which brings a job
            // name cell. That cell is found as the only text cell limited to 100 characters.
            Cell<RadioOptionsCellViewModel>(request).ActionLink.Execute(null);
            Assert.True(request.IsActiveJob);
            var jobName = request.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<DefaultTextCellViewModel>().Single(c => c.CharactersLimit == 100);
            // A name of spaces only fails validation: the request screen stays current, and the
            // error shows on the cell rather than as an alert.
            jobName.Value = "   ";
            await request.SubmitQuoteCommand.ExecuteAsync();
            Assert.Same(request, app.Current<QuoteRequestViewModel>());
            Assert.Equal("Job Name is required to create a Quote.", jobName.ErrorMessage);

            // With a real name, submitting moves to the confirmation screen. The quote there is a
            // job quote holding the three drills, and the cart has been emptied.
            jobName.Value = "Harbor warehouse fit-out";
            await request.SubmitQuoteCommand.ExecuteAsync();
            var confirmation = app.Current<QuoteRequestConfirmationViewModel>();
            await AppHarness.Until(() => confirmation.DataSource != null);
            Assert.True(confirmation.Quote.IsJobQuote);
            Assert.Equal("Harbor warehouse fit-out", confirmation.Quote.JobName);
            Assert.Equal(3, confirmation.Quote.QuoteLineCollection.Single().QtyOrdered);
            Assert.Empty((await app.Resolve<ICartService>().GetCartLines()).CartLines);
        }

        [Fact]
        public async Task QuoteRequestEmptiedByDeletingItsLastLineCannotBeSubmitted()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn("shopper2");
            await AddToCart(app, Drill, 1);
            var request = await OpenQuoteRequest(app);

            // ToList copies the cart line cells first, so the deletes do not change the sequence
            // while it is being enumerated.
            foreach (var line in request.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<CartLineViewModel>().ToList())
            {
                await request.DeleteItemCommand.ExecuteAsync(line);
            }

            // With its last line gone, the request reports that it has no lines, and it can no
            // longer be submitted.
            Assert.True(request.NoQuoteLinesFound);
            Assert.False(request.CanSubmitForQuote);
        }

        [Fact]
        public async Task SalesRepCreatesAQuoteFromTheCartOnlyForAChosenUser()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn("salesrep1");
            await AddToCart(app, Drill, 2);
            var request = await OpenQuoteRequest(app);
            Assert.True(request.IsSalesPerson);

            // A sales rep must choose the user the quote is for. Submitting without one raises an
            // alert and stays on the request screen.
            await request.SubmitQuoteCommand.ExecuteAsync();
            Assert.Equal("User is required to create a Quote.", app.Alerts.Last());
            Assert.Same(request, app.Current<QuoteRequestViewModel>());

            // The cell's link opens the user picker. Its task is started without being awaited and
            // is only awaited after a user has been chosen. Afterwards the cell holds the id of
            // the user whose name contains "Buyer".
            var picking = AccountTests.Run(Cell<OptionalCatalogTypeViewModel>(request).ActionLink);
            await AppHarness.Until(() => app.Current<UserSelectingViewModel>()?.Items?.Count > 0);
            var users = app.Current<UserSelectingViewModel>();
            await users.SelectItemCommand.ExecuteAsync(users.Items.Single(u => u.Item.Name.Contains("Buyer")));
            await picking;
            Assert.Equal("buyer1", Cell<OptionalCatalogTypeViewModel>(request).Item.Id);

            // Submitting now opens the requested-quote details. The quote there belongs to buyer1
            // and holds the two drills.
            await request.SubmitQuoteCommand.ExecuteAsync();
            var details = app.Current<QuoteDetailsRequestedViewModel>();
            await AppHarness.Until(() => details.DataSource != null && app.Shown<QuoteDetailsRequestedViewModel>() == details);
            Assert.Equal("buyer1", details.Quote.UserName);
            Assert.Equal(2, details.Quote.QuoteLineCollection.Single().QtyOrdered);
        }

        [Fact]
        public async Task SalesRepFiltersTheQuoteListByARepChosenInThePicker()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn("salesrep1");
            var list = await OpenQuotes(app);

            list.SelectFilterCommand.Execute();
            await AppHarness.Until(() => app.Current<QuoteFilterViewModel>()?.Sections != null);
            var filter = app.Current<QuoteFilterViewModel>();
            // Among the filter's catalog cells, the sales rep cell is the one identified by its
            // hint.
            var repCell = filter.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<OptionalCatalogTypeViewModel>().Single(c => c.Hint == "Select Sales Rep");
            // As with the user picker, the link's task is awaited only after a rep is chosen in
            // the selecting screen.
            var picking = AccountTests.Run(repCell.ActionLink);
            await AppHarness.Until(() => app.Current<SalesRepSelectingViewModel>()?.Items?.Count > 0);
            var reps = app.Current<SalesRepSelectingViewModel>();
            await reps.SelectItemCommand.ExecuteAsync(reps.Items.Single(r => r.Item.Id == "SR01"));
            await picking;
            filter.SaveCommand.Execute();

            // The wait lasts until the list's parameters carry SR01 and a reload has finished. The
            // badge on the search bar marks an active filter, and every quote shows the chosen
            // rep's name.
            await AppHarness.Until(() => list.QuoteParameters.SalesRepNumber == "SR01" && !list.IsLoading && list.ModelList.Count > 0);
            Assert.True(list.SearchBarViewModel.ShowBadge);
            Assert.All(list.ModelList, q => Assert.Equal("Sam Seller", q.SalesPersonNameDisplay));
        }

        [Fact]
        public async Task SalesRepPricesALineWithBreaksQuotesAllLinesWithinTheLimitAndSendsTheQuote()
        {
            // The buyer side uses services only. A twelve-drill cart is turned into a quote by
            // passing "current" as the QuoteId, and the sales rep session then finds that quote in
            // its list by number.
            var buyer = await AccountTests.StartAtMain();
            await buyer.SignIn();
            await AddToCart(buyer, Drill, 12);
            var requested = await buyer.Resolve<IQuoteService>().RequestQuote(new RequesteAQuoteParameters { QuoteId = "current", Note = "Twelve drills, please." });

            var app = await AccountTests.StartAtMain();
            await app.SignIn("salesrep1");
            var list = await OpenQuotes(app);
            list.SelectQuoteCommand.Execute(list.ModelList.Single(q => q.QuoteNumber == requested.QuoteNumber));
            var details = app.Current<QuoteDetailsRequestedViewModel>();
            await AppHarness.Until(() => details.DataSource != null);

            // Only the drill line, identified by its ERP number, is priced.
            var line = details.DataSource.SectionViewModels.SelectMany(s => s.Cells).OfType<QuoteLineViewModel>().Single(l => l.QuoteLine.ErpNumber == "BL-DR200");
            // The line offers Quote to a sales rep once it has read the session.
            await AppHarness.Until(() => { line.QuoteLineAction.Execute(null); return app.Menus.Last().Items.Any(i => i.Title == "Quote"); });
            // Selecting "Quote" in the line's menu opens the pricing screen.
            var lineMenu = app.Menus.Last();
            lineMenu.Selected = lineMenu.Items.Single(i => i.Title == "Quote");
            await AppHarness.Until(() => app.Current<QuotePricingViewModel>()?.Sections != null);
            var pricing = app.Current<QuotePricingViewModel>();
            // Saving before any price is entered raises the alert and leaves pricing open.
            await pricing.SaveCommand.ExecuteAsync();
            Assert.Equal("Price is required", app.Alerts.Last());
            // The first break gets 120. A second break is added, the first ends at 9 and the
            // second starts at 10, which splits the quantities into two tiers. "$115.00" is
            // entered with its currency sign.
            Breaks(pricing)[0].ChangePrice("120.00");
            pricing.Sections.SectionViewModels.Last().Cells.OfType<QuoteLinePricingFooterViewModel>().Single().AddPriceBreakCommand.Execute(null);
            Breaks(pricing)[0].ChangeEndQty("9");
            Breaks(pricing)[1].ChangeStartQty("10");
            Breaks(pricing)[1].ChangePrice("$115.00");
            await pricing.SaveCommand.ExecuteAsync();
            Assert.Null(app.Current<QuotePricingViewModel>());
            // Twelve drills fall in the second tier, so the total is 12 × 115 = 1,380. The details
            // show this in the last text cell of the last section, as read by Total.
            await AppHarness.Until(() => line.QuoteLine?.PricingRfq?.PriceBreaks?.Count == 2 && Total(details) == "$1,380.00");
            Assert.Equal(new decimal?[] { 120m, 115m }, line.QuoteLine.PricingRfq.PriceBreaks.Select(b => b.Price));

            // "Quote All" comes from the details' overflow menu. Its discount method caps the
            // discount at 30, so 40 is refused with the cell's own message and the screen stays
            // open, while 10 is accepted.
            details.OverflowMenuCommand.Execute(null);
            var menu = app.Menus.Last();
            menu.Selected = menu.Items.Single(i => i.Title == "Quote All");
            var quoteAll = app.Current<QuoteAllViewModel>();
            await AppHarness.Until(() => quoteAll.Sections != null);
            var discount = quoteAll.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<QuoteAllDiscountViewModel>().Single();
            Assert.Equal("30", discount.SelectedCalculationMethod.MaximumDiscount);
            discount.ChangeQuantity("40");
            await quoteAll.CalculateQuoteCommand.ExecuteAsync();
            Assert.Same(quoteAll, app.Current<QuoteAllViewModel>());
            Assert.Equal(discount.DiscountMessage, app.Alerts.Last());
            discount.ChangeQuantity("10");
            await quoteAll.CalculateQuoteCommand.ExecuteAsync();
            // Calculating closes Quote All and reloads the details. The drill line now has a
            // single break at 90% of its list price, rounded to cents; for example, a list price
            // of 150.00 gives 135.00.
            await AppHarness.Until(() => app.Current<QuoteAllViewModel>() == null && !details.IsLoading);
            var priced = details.Quote.QuoteLineCollection.Single(l => l.ErpNumber == "BL-DR200").PricingRfq;
            Assert.Equal(Math.Round(priced.ListPrice * 0.9m, 2), priced.PriceBreaks.Single().Price);

            // After an expiration date is set, submitting moves the quote to AwaitingApproval, and
            // it can no longer be submitted or deleted.
            details.ExpirationDate = DateTimeOffset.Now.AddDays(14);
            await details.SubmitQuoteCommand.ExecuteAsync();
            Assert.Equal("AwaitingApproval", details.Quote.Status);
            Assert.False(details.CanBeSubmittedOrDeleted);
            // Going back from the last open main view model must show the same list instance, with
            // the quote now displayed as "Awaiting Approval".
            app.Navigation.OpenViewModels.OfType<MainViewModel>().Last().GoBack();
            await AppHarness.Until(() => app.Shown<QuoteViewModel>() == list && list.ModelList.Any(q => q.QuoteNumber == requested.QuoteNumber && q.StatusDisplay == "Awaiting Approval"));
        }

        [Fact]
        public async Task ActiveJobQuoteReleasesAQuantityAsAnOrderThroughCheckout()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            var list = await OpenQuotes(app);
            // The actions link switches the list to job quotes. The wait lasts until job J1001 has
            // loaded.
            list.ActionsViewModel.ActionLink.Execute(null);
            await AppHarness.Until(() => list.IsActiveJob && !list.IsLoading && list.ModelList.Any(q => q.JobQuote?.QuoteNumber == "J1001"));
            list.SelectQuoteCommand.Execute(list.ModelList.Single(q => q.JobQuote?.QuoteNumber == "J1001"));
            var job = app.Current<JobQuoteDetailsViewModel>();
            await AppHarness.Until(() => job.DataSource != null);

            // Takes the first job line with at least two units left to release, that is, ordered
            // minus sold.
            var line = job.DataSource.SectionViewModels.Last().Cells.OfType<JobQuoteLineViewModel>().First(l => l.JobQuoteLine.QtyOrdered - l.JobQuoteLine.QtySold >= 2);
            var sold = line.JobQuoteLine.QtySold;
            var remaining = line.JobQuoteLine.QtyOrdered - sold;
            // For example, 10 ordered and 3 sold leaves 7. Asking for 8 disables Generate Order,
            // while asking for 2 enables it.
            line.InitiateChangeInQuantity((remaining + 1).ToString());
            Assert.False(job.IsGenerateOrderEnabled);
            line.InitiateChangeInQuantity("2");
            Assert.True(job.IsGenerateOrderEnabled);

            // The generate-order task is not awaited here. The test drives checkout while it runs
            // and awaits it only after checkout is done.
            var ordering = job.GenerateOrderCommand.ExecuteAsync();
            await AppHarness.Until(() => app.Current<CheckoutViewModel>()?.Sections != null && app.Current<CheckoutViewModel>().IsContinueEnabled);
            var checkout = app.Current<CheckoutViewModel>();
            // The first Continue opens the payment section, where ACCOUNT is chosen. The next two
            // Continues carry checkout through to the confirmation, whose order number is used to
            // read the order back.
            await checkout.ContinueCommand.ExecuteAsync();
            var payment = (CheckoutSectionPaymentDetailsViewModel)checkout.Sections[checkout.ExpandedSectionIndex];
            payment.SelectedPaymentMethod = payment.PaymentMethods.Single(m => m.Name == "ACCOUNT");
            await checkout.ContinueCommand.ExecuteAsync();
            await checkout.ContinueCommand.ExecuteAsync();
            var order = await app.Resolve<IOrderService>().GetOrder(checkout.ConfirmationViewModel.OrderNumber);
            Assert.Equal(2, order.OrderLines.Single().QtyOrdered);
            await checkout.DoneButtonCommand.ExecuteAsync();
            // When checkout is done, the job details screen is closed. The job quote read again
            // through its service shows the line's sold quantity raised by 2.
            await ordering;
            Assert.Null(app.Current<JobQuoteDetailsViewModel>());
            var again = await app.Resolve<IJobQuoteService>().GetJobQuote(job.JobQuote.Id);
            Assert.Equal(sold + 2, again.JobQuoteLineCollection.Single(l => l.Id == line.JobQuoteLine.Id).QtySold);
        }

        /// <summary>
        /// Id of the drill product used by the cart-based tests. AddToCart parses it as a Guid.
        /// </summary>
        internal const string Drill = "a3000000-0000-0000-0010-000000000001";

        internal static async Task<QuoteViewModel> OpenQuotes(AppHarness app)
        {
            // Opens the account screen and runs its Quotes action. The null-safe count treats a
            // list that has not loaded yet as empty, so the wait lasts until quotes have arrived.
            var account = await AccountTests.OpenAccount(app);
            await AccountTests.Run(AccountTests.Action(account, ActionType.Quotes).SelectCommand);
            var list = app.Current<QuoteViewModel>();
            await AppHarness.Until(() => list.ModelList?.Count > 0);
            return list;
        }

        /// <summary>Makes the product the only line of the signed-in user's cart, as emptying the cart and adding it from its page do.</summary>
        internal static async Task AddToCart(AppHarness app, string productId, decimal qty)
        {
            // The current cart must be deleted successfully before the add, so that the drill
            // becomes its only line, in EA with empty properties.
            var carts = app.Resolve<ICartService>();
            Assert.True(await carts.DeleteCart((await carts.GetCurrentCart()).Id));
            var line = await app.Resolve<ICartLineService>().AddCartLine(new AddCartLine { ProductId = Guid.Parse(productId), QtyOrdered = qty, UnitOfMeasure = "EA", Properties = new Properties() });
            Assert.NotNull(line);
        }

        /// <summary>The Cart tab, then its Request a Quote button; the screen's texts load as it appears.</summary>
        private static async Task<QuoteRequestViewModel> OpenQuoteRequest(AppHarness app)
        {
            // The wait for the Request a Quote button comes first because the command is only used
            // once the cart shows it. The request screen is returned only when it has sections,
            // can be submitted and has its submit title text.
            app.Current<MainViewModel>().ShowCart((int)TabIndex.Cart);
            var cart = app.Current<CartViewModel>();
            await AppHarness.Until(() => cart.IsRequestQuoteVisible);
            await cart.RequestQuoteCommand.ExecuteAsync();
            var request = app.Current<QuoteRequestViewModel>();
            await AppHarness.Until(() => request.Sections != null && request.CanSubmitForQuote && request.SubmitQuoteTitle != null);
            return request;
        }

        private static string Total(QuoteDetailsRequestedViewModel details)
        {
            // Returns null while the data source is not yet built, so Until can keep polling it
            // safely.
            return details.DataSource?.SectionViewModels.Last().Cells.OfType<DefaultTextCellViewModel>().LastOrDefault()?.Value;
        }

        private static QuoteLinePricingPriceBreakItemViewModel[] Breaks(QuotePricingViewModel pricing)
        {
            // Breaks come back in section order, so index 0 is the first price tier.
            return pricing.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<QuoteLinePricingPriceBreakItemViewModel>().ToArray();
        }

        private static T Cell<T>(QuoteRequestViewModel request)
        {
            // Single throws when there are no cells of the type or more than one, so this helper
            // is only used for cell types that appear once on the request screen.
            return request.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<T>().Single();
        }
    }
}
