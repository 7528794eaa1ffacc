/*
 * Tests wish lists and saved cards through their screens, with helpers for overflow menus, product
 * search, form fields and the saved payments list. List names and card holders get a random
 * eight-character suffix, so runs against the same store never match an earlier list or card.
 * Hammer and Wrench are product ids for lines added through the wish list service rather than the
 * screens. The card test expects its first save to be refused, and only then sets the number and
 * code the card entry form accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Webkit;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels.SavedPayments;
using Jalnotec.Commerce.Core.ViewModels.Search;
using Jalnotec.Commerce.Droid.Helpers;
using Xunit;
using static JalnotecCommerce.Tests.AccountTests;

namespace JalnotecCommerce.Tests
{
    /// <summary>Wish lists and saved payments.</summary>
    [Collection("App")]
    public class WishListAndPaymentTests
    {
        /// <summary>
        /// Product ids used only when wish list lines are added through the service.
        /// </summary>
        private static readonly Guid Hammer = Guid.Parse("a3000000-0000-0000-0010-000000000004");
        private static readonly Guid Wrench = Guid.Parse("a3000000-0000-0000-0010-000000000006");

        /// <summary>
        /// An empty name and then a duplicate name must both be refused. A unique name creates the
        /// list, a hammer is added to it from product detail, and adding the list to the cart must
        /// raise the hammer quantity by one.
        /// </summary>
        [Fact]
        public async Task WishListIsCreatedFilledFromProductDetailAndAddedToTheCart()
        {
            var app = await StartAtMain();
            await app.SignIn();
            var name = "Job site " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var account = await OpenAccount(app);
            await Run(Action(account, ActionType.WishLists).SelectCommand);
            await AppHarness.Until(() => app.Current<WishListCollectionViewModel>()?.ModelList != null);
            var lists = app.Current<WishListCollectionViewModel>();

            // Saving with an empty name must raise the name alert and leave the form open for the
            // retry below.
            var create = await SaveNewList(app, lists, string.Empty);
            Assert.Equal("Enter a name for your list", app.Alerts.Last());
            NameCell(create).Value = name;
            await Run(create.HeaderViewModel.RightButtonCommand);
            await AppHarness.Until(() => lists.ModelList.Any(l => l.WishList.Name == name));

            // A second list with the same name must be refused, and the form stays current until
            // its left button closes it.
            create = await SaveNewList(app, lists, name);
            Assert.Equal($"A list named \"{name}\" already exists.", app.Alerts.Last());
            Assert.Same(create, app.Current<WishListInformationViewModel>());
            await Run(create.HeaderViewModel.LeftButtonCommand);

            var product = await OpenProductFromSearch(app, "hammer", "CW-HM16");
            // The add command waits on the list picker, so it is started without awaiting, the
            // picker is answered, and only then is it awaited.
            var adding = Run(product.DetailItems.OfType<DefaultButtonViewModel>().Single(b => b.ButtonText == "Add to List").ButtonCommand);
            await AppHarness.Until(() => app.Current<WishListAddToViewModel>()?.ModelList?.Any(l => l.WishList.Name == name) == true);
            var picker = app.Current<WishListAddToViewModel>();
            await picker.SelectWishListCommand.ExecuteAsync(picker.ModelList.Single(l => l.WishList.Name == name));
            await adding;

            var cart = app.Resolve<ICartService>();
            // The ?? 0 covers a cart with no CartLines.
            var hammersBefore = (await cart.GetCurrentCart(true)).CartLines?.Where(l => l.ErpNumber == "CW-HM16").Sum(l => l.QtyOrdered) ?? 0;
            lists.SelectWishListCommand.Execute(lists.ModelList.Single(l => l.WishList.Name == name));
            await AppHarness.Until(() => app.Current<WishListDetailViewModel>()?.ModelList?.Count == 1);
            var detail = app.Current<WishListDetailViewModel>();
            Assert.Equal("CW-HM16", detail.ModelList.Single().WishListLine.ERPNumber);
            await detail.AddWishListToCartCommand.ExecuteAsync();
            var hammersAfter = (await cart.GetCurrentCart(true)).CartLines.Where(l => l.ErpNumber == "CW-HM16").Sum(l => l.QtyOrdered);
            // The list's one hammer line adds one to what the cart held before.
            Assert.Equal(hammersBefore + 1, hammersAfter);
        }

        [Fact]
        public async Task WishListLineQuantityChangeAndRemovalReachTheStore()
        {
            var app = await StartAtMain();
            await app.SignIn();
            // The list and its two lines are created through the services, so only the quantity
            // change and the removal go through the screen.
            var list = await app.Resolve<IWishListService>().CreateWishList("Lines " + Guid.NewGuid().ToString("N").Substring(0, 8), string.Empty);
            await app.Resolve<IWishListService>().AddWishListLinesToWishList(list.Id, new WishListAddToCartCollection
            {
                WishListLines = new List<AddCartLine>
                {
                    new AddCartLine { ProductId = Hammer, QtyOrdered = 1, UnitOfMeasure = "EA" },
                    new AddCartLine { ProductId = Wrench, QtyOrdered = 2, UnitOfMeasure = "EA" }
                }
            });
            var account = await OpenAccount(app);
            await Run(Action(account, ActionType.WishLists).SelectCommand);
            await AppHarness.Until(() => app.Current<WishListCollectionViewModel>()?.ModelList?.Any(l => l.WishList.Id == list.Id) == true);
            var lists = app.Current<WishListCollectionViewModel>();
            lists.SelectWishListCommand.Execute(lists.ModelList.Single(l => l.WishList.Id == list.Id));
            await AppHarness.Until(() => app.Current<WishListDetailViewModel>()?.ModelList?.Count == 2);
            var detail = app.Current<WishListDetailViewModel>();
            var lines = app.Resolve<IWishListLineService>();

            var hammer = detail.ModelList.Single(l => l.WishListLine.ProductId == Hammer);
            hammer.ChangeQuantityCommand.Execute("3");
            // A changed line is detected as a new item instance for the hammer, meaning the detail
            // reloaded its lines.
            await AppHarness.Until(() => detail.ModelList?.SingleOrDefault(l => l.WishListLine.ProductId == Hammer) is var reloaded && reloaded != null && reloaded != hammer);
            // The service read confirms the new quantity reached the store, not just the screen.
            Assert.Equal(3, (await lines.GetWishListLines(list.Id)).WishListLines.Single(l => l.ProductId == Hammer).QtyOrdered);

            await detail.DeleteWishListLineCommand.ExecuteAsync(detail.ModelList.Single(l => l.WishListLine.ProductId == Wrench));
            await AppHarness.Until(() => detail.ModelList?.Count == 1);
            // After removing the wrench, the store must hold only the hammer line.
            Assert.Equal(Hammer, (await lines.GetWishListLines(list.Id)).WishListLines.Single().ProductId);
        }

        /// <summary>
        /// A save with an invalid card number must be refused. An accepted card is saved, renamed
        /// and made the only default, and then deleted.
        /// </summary>
        [Fact]
        public async Task SavedCardIsRefusedByTheCardFormThenAddedEditedMadeDefaultAndDeleted()
        {
            var app = await StartAtMain();
            await app.SignIn();
            var holder = "Card " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var account = await OpenAccount(app);
            await Run(Action(account, ActionType.SavedPayments).SelectCommand);
            await AppHarness.Until(() => app.Current<SavedPaymentsViewModel>()?.ModelList != null);
            var payments = app.Current<SavedPaymentsViewModel>();

            payments.AddCreditCardCommand.Execute();
            var card = await CardScreen(app);
            // The card form is there once the screen's list has laid out its row.
            await AppHarness.Until(() => app.Shows<TokenExWebViewItem>());
            Field<DefaultTextCellViewModel>(card, "CardHolderName").Value = holder;
            // Month 12 of the year two years ahead is always in the future.
            Field<DefaultPickerTextCellViewModel>(card, "ExpirationMonth").SelectedValue = 12;
            Field<DefaultPickerTextCellViewModel>(card, "ExpirationYear").SelectedValue = DateTime.Today.Year + 2;
            var cardForm = Field<TokenExCellViewModel>(card, "CardNumber");
            await Run(Field<ListViewButtonViewModel>(card, "Save").ButtonCommand);
            // The refusal shows as the card number cell's error, and the card screen stays
            // current.
            await AppHarness.Until(() => cardForm.ErrorMessage == "Credit card number is invalid.");
            Assert.Same(card, app.Current<CreditCardViewModel>());

            CardEntryForm.AcceptedCardNumber = "4111 1111 1111 1111";
            CardEntryForm.AcceptedSecurityCode = "123";
            await Run(Field<ListViewButtonViewModel>(card, "Save").ButtonCommand);
            var saved = await Listed(app, payments, holder);
            // The description is built from the card's last four digits: a number ending in 1111
            // reads "Visa ending in 1111".
            Assert.Equal("Visa ending in 1111", saved.AccountPaymentProfile.Description);
            Assert.Equal("12/" + (DateTime.Today.Year + 2), saved.AccountPaymentProfile.ExpirationDate);

            payments.SelectSavedPaymentsCommand.Execute(saved);
            card = await CardScreen(app);
            Field<DefaultTextCellViewModel>(card, "CardHolderName").Value = holder + " Jr";
            Field<DefaultSwitchCellViewModel>(card, "DefaultCard").IsEnabled = true;
            await Run(Field<ListViewButtonViewModel>(card, "Save").ButtonCommand);
            var edited = await Listed(app, payments, holder + " Jr");
            Assert.True(edited.AccountPaymentProfile.IsDefault);
            // Making this card the default must leave exactly one default profile in the list.
            Assert.Single(payments.ModelList, p => p.AccountPaymentProfile.IsDefault);

            payments.SelectSavedPaymentsCommand.Execute(edited);
            card = await CardScreen(app);
            await Run(Field<ListViewButtonViewModel>(card, "Delete").ButtonCommand);
            // StartsWith matches the holder name both with and without " Jr", so no card from this
            // test may remain.
            await AppHarness.Until(() => !payments.IsLoading && payments.ModelList.All(p => !p.AccountPaymentProfile.CardHolderName.StartsWith(holder)));
        }

        /// <summary>"Create New List" from the lists' overflow menu, saved with the name typed.</summary>
        private static async Task<WishListInformationViewModel> SaveNewList(AppHarness app, WishListCollectionViewModel lists, string name)
        {
            lists.OverflowMenuCommand.Execute(null);
            var menu = app.Menus.Last();
            // The menu selects by index, so the index of the single "Create New List" item is
            // looked up first.
            menu.Select(menu.Items.IndexOf(menu.Items.Single(i => i.Title == "Create New List")));
            await AppHarness.Until(() => app.Current<WishListInformationViewModel>()?.Sections != null);
            var create = app.Current<WishListInformationViewModel>();
            NameCell(create).Value = name;
            await Run(create.HeaderViewModel.RightButtonCommand);
            return create;
        }

        /// <summary>A product's detail, found through the Search tab.</summary>
        private static async Task<ProductDetailViewModel> OpenProductFromSearch(AppHarness app, string query, string erpNumber)
        {
            // Uses the most recently opened main screen, since more than one can be open.
            app.Navigation.OpenViewModels.OfType<MainViewModel>().Last().ShowSearch((int)TabIndex.Search);
            await AppHarness.Until(() => app.Current<SearchLandingViewModel>()?.SearchBarViewModel != null);
            await Run(app.Current<SearchLandingViewModel>().SearchBarViewModel.SearchCommand, query);
            await AppHarness.Until(() => app.Current<SearchViewModel>()?.ModelList?.Count > 0);
            var search = app.Current<SearchViewModel>();
            await search.SelectProductCommand.ExecuteAsync(search.ModelList.Single(p => p.Product.ERPNumber == erpNumber));
            // The detail counts as ready once its items include a button, which the caller needs
            // for "Add to List".
            await AppHarness.Until(() => app.Current<ProductDetailViewModel>()?.DetailItems.OfType<DefaultButtonViewModel>().Any() == true);
            return app.Current<ProductDetailViewModel>();
        }

        /// <summary>
        /// The name field is the first cell of the first section, and the cast throws if the layout
        /// differs.
        /// </summary>
        private static DefaultTextCellViewModel NameCell(WishListInformationViewModel screen)
        {
            return (DefaultTextCellViewModel)screen.Sections.SectionViewModels[0].Cells[0];
        }

        /// <summary>
        /// Waits until the card screen exists and has built its sections, then returns it.
        /// </summary>
        private static async Task<CreditCardViewModel> CardScreen(AppHarness app)
        {
            await AppHarness.Until(() => app.Current<CreditCardViewModel>()?.Sections != null);
            return app.Current<CreditCardViewModel>();
        }

        /// <summary>
        /// Looks up a cell by its TestLabel across all sections, and Single throws if no cell or
        /// more than one cell of type T matches.
        /// </summary>
        private static T Field<T>(CreditCardViewModel screen, string label) where T : BaseCellViewModel
        {
            return screen.Sections.SectionViewModels.SelectMany(s => s.Cells).OfType<T>().Single(c => c.TestLabel == label);
        }

        /// <summary>Back on the saved payments list, which reloads as it appears again.</summary>
        private static async Task<SavedPaymentsItemViewModel> Listed(AppHarness app, SavedPaymentsViewModel payments, string holder)
        {
            // The first wait ensures the same payments instance is current again. The second waits
            // for its reload to finish with the holder listed, so the returned item is never taken
            // from a stale list.
            await AppHarness.Until(() => app.Current<SavedPaymentsViewModel>() == payments);
            await AppHarness.Until(() => !payments.IsLoading && payments.ModelList.Any(p => p.AccountPaymentProfile.CardHolderName == holder));
            return payments.ModelList.Single(p => p.AccountPaymentProfile.CardHolderName == holder);
        }
    }
}
