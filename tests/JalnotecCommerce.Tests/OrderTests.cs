/*
 * Drives the order and invoice screens through their view models, as a signed-in user who reaches
 * them from the account screen. Each step runs a command, takes the screen the harness now reports
 * as current, and awaits Until with a condition on that screen's list before asserting. Alert
 * answers are set on the harness before the command that raises the alert. QtyInCart reads the
 * cart through the cart service, so the reorder checks compare store state and not what a screen
 * shows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Invoice;
using Jalnotec.Commerce.Core.ViewModels.Order;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>Order history, detail, reorder and shipment tracking; invoices.</summary>
    [Collection("App")]
    public class OrderTests
    {
        /// <summary>
        /// Searches, filters to shipped orders, opens one by its ERP number, tracks its first
        /// package and reorders. A cancelled reorder must leave the cart as it was, and a confirmed
        /// one must add the order's quantity.
        /// </summary>
        [Fact]
        public async Task OrderHistoryFiltersByStatusOpensDetailTracksShipmentAndReorders()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            var account = await AccountTests.OpenAccount(app);
            await AccountTests.Run(AccountTests.Action(account, ActionType.Orders).SelectCommand);
            var list = app.Current<OrderListViewModel>();
            // The list loads after the screen opens, so the search and filter checks need a filled
            // first page.
            await AppHarness.Until(() => list.ModelList?.Count > 0);

            // A search with no match must empty the list and set NoSearchResultsFound. Clearing
            // the text to null must bring the orders back before the filter step.
            list.CurrentSearchText = "no such order";
            await AppHarness.Until(() => list.NoSearchResultsFound && list.ModelList.Count == 0);
            list.CurrentSearchText = null;
            await AppHarness.Until(() => list.ModelList.Count > 0);

            list.SelectFilterCommand.Execute();
            var filter = app.Current<OrderFilterViewModel>();
            await AppHarness.Until(() => filter.Filters != null);
            // Single throws unless the filter screen has exactly one filter group, and that group
            // has exactly one value titled "Shipped".
            var shipped = filter.Filters.Single().Values.Single(v => v.Title == "Shipped");
            shipped.IsSelected = true;
            await filter.SelectFilter(shipped);
            filter.SaveCommand.Execute();
            // All is true on an empty list, so the Count guard keeps an empty result from passing
            // as "all shipped".
            await AppHarness.Until(() => list.ModelList.Count > 0 && list.ModelList.All(o => o.Status == "Shipped"));

            // First throws if ERP-50288 is missing from the shipped orders, so the test data must
            // list it as shipped.
            list.SelectOrderCommand.Execute(list.ModelList.First(o => o.ErpOrderNumber == "ERP-50288"));
            var detail = app.Current<OrderDetailViewModel>();
            // Both parts are needed: the order lines for the quantity check, and the reorder view
            // for the reorder command.
            await AppHarness.Until(() => detail.Order?.OrderLines != null && detail.IsReorderViewVisible);

            var shipment = detail.Order.ShipmentPackages.First();
            await detail.TrackShipmentCommand.ExecuteAsync(shipment.TrackingUrl);
            // Tracking opens a web content screen at the package's own tracking URL.
            Assert.Equal(shipment.TrackingUrl, app.Current<WebContentViewModel>().WebUrl);

            var line = detail.Order.OrderLines.First();
            var before = await QtyInCart(app, line.ProductId);
            // With Cancel as the alert answer, the reorder must stop at its confirmation and leave
            // the quantity unchanged.
            app.AlertAnswer = AlertAction.Cancel;
            await detail.ReorderAllProductsCommand.ExecuteAsync();
            Assert.Equal(before, await QtyInCart(app, line.ProductId));
            app.AlertAnswer = AlertAction.Ok;
            await detail.ReorderAllProductsCommand.ExecuteAsync();
            // Only the first line is checked. For example, 2 already in the cart and 3 ordered
            // must give 5.
            Assert.Equal(before + line.QtyOrdered, await QtyInCart(app, line.ProductId));
        }

        /// <summary>
        /// The recent orders widget on the account screen must list at most five orders, and its
        /// first entry must open that order's detail. Its view-all action must lead to the history,
        /// where choosing the Total sort twice gives descending and then ascending totals.
        /// </summary>
        [Fact]
        public async Task RecentOrdersWidgetShowsNewestOrdersAndLeadsToHistorySortedByTotal()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            var account = await AccountTests.OpenAccount(app);
            var recent = account.DataSource.OfType<PreviousOrdersWidgetViewModel>().Single();
            await AppHarness.Until(() => recent.DataSource?.Count > 0);
            Assert.False(recent.IsNotFound);
            Assert.True(recent.DataSource.Count <= 5);

            recent.SelectOrderCommand.Execute(recent.DataSource[0]);
            var detail = app.Current<OrderDetailViewModel>();
            await AppHarness.Until(() => detail.Order != null);
            Assert.Equal(recent.DataSource[0].OrderNumber, detail.Order.OrderNumber);

            recent.ViewAllOrdersCommand.Execute(null);
            // Sorting needs more than one order to prove anything.
            await AppHarness.Until(() => app.Current<OrderListViewModel>()?.ModelList?.Count > 1);
            var list = app.Current<OrderListViewModel>();
            list.SortButtonCommand.Execute(null);
            var menu = app.Menus.Last();
            // The menu selects by index, so the index of the one item whose title starts with
            // "Total" is taken from the projected pairs.
            var total = menu.Items.Select((item, index) => (item, index)).Single(o => o.item.Title.StartsWith("Total")).index;
            menu.Select(total);
            // IsLoading must also be false, so the comparison runs on the reloaded list and not on
            // the one shown before the sort.
            await AppHarness.Until(() => list.CurrentSortOrder == OrderSortOrder.TotalDescending && !list.IsLoading);
            Assert.Equal(list.ModelList.Select(o => o.OrderTotal).OrderByDescending(t => t), list.ModelList.Select(o => o.OrderTotal));
            // Choosing the same item again must flip the order to ascending.
            menu.Select(total);
            await AppHarness.Until(() => list.CurrentSortOrder == OrderSortOrder.TotalAscending && !list.IsLoading);
            Assert.Equal(list.ModelList.Select(o => o.OrderTotal).OrderBy(t => t), list.ModelList.Select(o => o.OrderTotal));
        }

        /// <summary>
        /// The default user's three invoices include at least one closed invoice, so the open-only
        /// filter has something to remove. The test then opens one invoice's detail and emails it,
        /// and an address with no at sign must be refused before a valid one is sent.
        /// </summary>
        [Fact]
        public async Task InvoicesFilterToOpenOnesOpenDetailAndEmailOneRefusingABadAddress()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            var account = await AccountTests.OpenAccount(app);
            await AccountTests.Run(AccountTests.Action(account, ActionType.Invoices).SelectCommand);
            var list = app.Current<InvoiceViewModel>();
            await AppHarness.Until(() => list.ModelList?.Count == 3);
            Assert.Contains(list.ModelList, i => !i.Invoice.IsOpen);

            list.SelectFilterCommand.Execute();
            var filter = app.Current<InvoiceFilterViewModel>();
            await AppHarness.Until(() => filter.Sections != null);
            // The filter screen must hold exactly one switch cell, and enabling it is expected to
            // keep only open invoices.
            filter.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<DefaultSwitchCellViewModel>().Single().IsEnabled = true;
            filter.ApplyCommand.Execute();
            // Applying the filter must return to the same list instance, which keeps the list
            // reference valid for the waits that follow.
            Assert.Same(list, app.Current<InvoiceViewModel>());
            await AppHarness.Until(() => !list.IsLoading && list.ModelList.Count > 0 && list.ModelList.All(i => i.Invoice.IsOpen));

            var row = list.ModelList[0];
            list.SelectInvoiceCommand.Execute(row);
            var detail = app.Current<InvoiceDetailViewModel>();
            await AppHarness.Until(() => detail.Sections != null);
            Assert.Equal(row.InvoiceNumber, detail.Invoice.InvoiceNumber);
            // The detail's last section must carry the invoice lines.
            Assert.NotEmpty(detail.Sections.SectionViewModels.Last().Cells.OfType<InvoiceLinesViewModel>());

            detail.OverflowMenuCommand.Execute(null);
            var menu = app.Menus.Last();
            menu.Selected = menu.Items.Single(i => i.Title == "Email Invoice");
            var email = app.Current<InvoiceEmailViewModel>();
            await AppHarness.Until(() => email.Sections != null);
            var emailTo = email.Sections.SectionViewModels[0].Cells.OfType<DefaultTextCellViewModel>().Single(c => c.TestLabel == "EmailTo");
            // A value with no at sign must be refused. The email screen stays current, and the
            // last alert repeats the field's ErrorMessage.
            emailTo.Value = "ap.example.com";
            await email.SendCommand.ExecuteAsync();
            Assert.Same(email, app.Current<InvoiceEmailViewModel>());
            Assert.Equal(emailTo.ErrorMessage, app.Alerts.Last());

            emailTo.Value = "ap@example.com";
            await email.SendCommand.ExecuteAsync();
            // A valid address closes the email screen and returns to the same detail instance.
            Assert.Null(app.Current<InvoiceEmailViewModel>());
            Assert.Same(detail, app.Current<InvoiceDetailViewModel>());
        }

        /// <summary>
        /// The second user has 17 invoices but the first page holds 16. Scrolling to the last row
        /// must load the one remaining invoice with no duplicates, and sorting by invoice number
        /// must reload the first page. A reversed date range must be refused with an alert.
        /// </summary>
        [Fact]
        public async Task InvoiceHistoryPagesOnScrollSortsAndRefusesAReversedDateRange()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn("shopper2");
            var account = await AccountTests.OpenAccount(app);
            await AccountTests.Run(AccountTests.Action(account, ActionType.Invoices).SelectCommand);
            var list = app.Current<InvoiceViewModel>();
            await AppHarness.Until(() => list.ModelList?.Count == 16);
            Assert.Equal(17, list.HitCount);

            // Showing the last row asks for the next page. The distinct count proves the page
            // boundary added no invoice twice.
            await list.InvoiceAppearingCommand.ExecuteAsync(list.ModelList.Last());
            Assert.Equal(17, list.ModelList.Select(i => i.InvoiceNumber).Distinct().Count());
            Assert.Equal(17, list.ModelList.Count);

            list.SortCommand.Execute(null);
            var menu = app.Menus.Last();
            menu.Select(menu.Items.Select((item, index) => (item, index)).Single(o => o.item.Title.StartsWith("Invoice Number")).index);
            // The sort reloads from the first page, so the count drops back to 16 and INV-40017
            // comes first.
            await AppHarness.Until(() => !list.IsLoading && list.ModelList.Count == 16 && list.ModelList[0].InvoiceNumber == "INV-40017");

            list.SelectFilterCommand.Execute();
            var filter = app.Current<InvoiceFilterViewModel>();
            await AppHarness.Until(() => filter.Sections != null);
            // ToLocalTime turns the UTC midnight into local time before it goes into the filter.
            filter.RequestFromDate = new DateTimeOffset(2024, 9, 1, 0, 0, 0, TimeSpan.Zero).ToLocalTime();
            filter.RequestToDate = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero).ToLocalTime();
            filter.ApplyCommand.Execute();
            // A from date later than the to date must keep the filter screen open and show the
            // fixed alert text.
            Assert.Same(filter, app.Current<InvoiceFilterViewModel>());
            Assert.Equal("From Date should be less than or equal To Date", app.Alerts.Last());

            // With the end of the range moved past the start, only INV-40009 must fall inside it.
            filter.RequestToDate = new DateTimeOffset(2024, 9, 30, 0, 0, 0, TimeSpan.Zero).ToLocalTime();
            filter.ApplyCommand.Execute();
            await AppHarness.Until(() => !list.IsLoading && list.ModelList.Count == 1);
            Assert.Equal("INV-40009", list.ModelList[0].InvoiceNumber);
        }

        /// <summary>
        /// Sums QtyOrdered over the cart lines whose ProductId, as a string, equals productId.
        /// Lines with no ProductId never match, and a product not in the cart gives 0.
        /// </summary>
        internal static async Task<decimal> QtyInCart(AppHarness app, string productId)
        {
            var lines = await app.Resolve<ICartService>().GetCartLines();
            return lines.CartLines.Where(l => l.ProductId?.ToString() == productId).Sum(l => l.QtyOrdered);
        }
    }
}
