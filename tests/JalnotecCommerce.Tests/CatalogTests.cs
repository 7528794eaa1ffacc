/*
 * Drives the app's catalog screens end to end against the in-process store server and asserts on
 * the view models a user would meet. Each test starts a Shopper, which seeds local storage with
 * the server URL under "DomainKey" so the app opens past the domain pick, waits for MainViewModel
 * and can sign in. Tests move between screens by executing the commands a tap would run, then read
 * the new screen through AppHarness.Current or Shown. Background loads are awaited with
 * AppHarness.Until, which polls every 20 ms for up to 5 seconds and then fails. The "App"
 * collection keeps the tests from running in parallel because they share one UI thread, one
 * service container and one server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Widget;
using AndroidX.Fragment.App;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Brand;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Categories;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels.Search;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Jalnotec.Commerce.Droid;
using Jalnotec.Commerce.Droid.Fragments.Search;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Services;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>Categories, brands, product list filter and sort, search, product detail, image gallery, stock per warehouse.</summary>
    [Collection("App")]
    public class CatalogTests
    {
        [Fact]
        public async Task CategoriesLeadFromTheTopThroughASubcategoryToItsProducts()
        {
            var shopper = await Shopper.Start();
            await shopper.OpenShopAction(ActionType.Categories);
            var top = shopper.App.Current<TopCategoryViewModel>();
            // Assert.Equal compares the two sequences element by element, so the server's order of
            // categories is checked along with their names.
            Assert.Equal(new[] { "Tools", "Safety", "Fasteners" }, top.Categories.Select(c => c.ShortDescription));

            // Current returns the view model on top, or the activity that hosts a fragment, so it
            // finds the subcategory screen as soon as the awaited navigation ends.
            await top.SelectCategoryCommand.ExecuteAsync(top.Categories[0]);
            var tools = shopper.App.Current<SubcategoryViewModel>();
            Assert.Equal(new[] { "Power Tools", "Hand Tools" }, tools.Categories.Select(c => c.ShortDescription));

            await tools.SelectCategoryCommand.ExecuteAsync(tools.Categories[0]);
            var list = shopper.App.Current<ProductListViewModel>();
            Assert.Equal(new[] { "BL-DR200", "BL-CS725", "CW-ID12", "BL-CK20" }, list.ModelList.Select(p => p.ProductNumber));
            // The list's rows arrive before their prices, so the first row's price text is polled
            // rather than read at once.
            await AppHarness.Until(() => list.ModelList[0].PriceValueText == "$129.00");

            // Offline with nothing cached (signing in drops the cache), a category shows the offline message.
            await shopper.App.SignIn();
            // The tools subcategory screen is still open beneath the list; picking its second
            // entry, Hand Tools, opens a new list while the device has no connection.
            shopper.App.Online = false;
            await tools.SelectCategoryCommand.ExecuteAsync(tools.Categories[1]);
            Assert.True(shopper.App.Current<ProductListViewModel>().ShowOfflineMessage);
        }

        [Fact]
        public async Task BrandsLeadFromTheListToADetailAndOnToItsCategoryAndProductLineProducts()
        {
            var shopper = await Shopper.Start();
            await shopper.OpenShopAction(ActionType.Brands);
            var brands = shopper.App.Current<BrandListViewModel>();
            // Each section here holds exactly one brand, and the later Single on the first
            // section's brands depends on that.
            Assert.Equal(new[] { "B", "C", "S" }, brands.BrandSections.Select(s => s.Title));

            // A name that matches no brand suggests nothing.
            brands.SearchBarViewModel.UpdateSearchText("zzz", true);
            // Autocomplete runs in the background, so the test waits for it to finish before it
            // reads ShouldShowAutocompleteResults; reading earlier could pass on a stale false.
            await AppHarness.Until(() => !brands.IsAutocompleteLoading);
            Assert.False(brands.ShouldShowAutocompleteResults);

            brands.SelectBrandCommand.Execute(brands.BrandSections[0].Brands.Single());
            // Execute is not awaited, so the test polls for the detail screen and its DataSource.
            await AppHarness.Until(() => shopper.App.Current<BrandDetailViewModel>()?.DataSource != null);
            // Cells from every section are flattened so each kind can be picked out with OfType;
            // Single checks that each kind appears exactly once.
            var cells = shopper.App.Current<BrandDetailViewModel>().DataSource.SectionViewModels.SelectMany(s => s.Cells).ToList();
            var categories = cells.OfType<BrandCategorySelectionViewModel>().Single();
            var productLines = cells.OfType<BrandProductLineSelectionViewModel>().Single();
            var topSellers = cells.OfType<ProductSelectionViewModel>().Single();
            // The three cells load independently, so all three flags must clear before the top
            // sellers are read.
            await AppHarness.Until(() => !categories.IsLoading && !productLines.IsLoading && !topSellers.IsLoading);
            Assert.Equal(new[] { "BL-DR200", "BL-SD10", "BL-CS725", "BL-CK20" }, topSellers.Products.Select(p => p.ProductNumber));

            await categories.SelectBrandCommand.ExecuteAsync(categories.BrandCategories.Single(c => c.CategoryName == "Tools"));
            var brandTools = shopper.App.Current<BrandCategoryViewModel>();
            await brandTools.SelectCategoryCommand.ExecuteAsync(brandTools.Categories.Single(c => c.CategoryName == "Power Tools"));
            Assert.Equal(new[] { "BL-DR200", "BL-CS725", "BL-CK20" }, shopper.App.Current<ProductListViewModel>().ModelList.Select(p => p.ProductNumber));

            // The product-line cell taken from the brand detail is reused after a category list
            // has been pushed on top, and its command still opens a new list.
            await productLines.SelectProductLineCommand.ExecuteAsync(productLines.BrandProductLines.Single(l => l.Name == "Home Series"));
            Assert.Equal(new[] { "BL-SD10" }, shopper.App.Current<ProductListViewModel>().ModelList.Select(p => p.ProductNumber));

            // The product line's filter: Reset also drops a category picked there.
            shopper.App.Current<ProductListViewModel>().SelectFilterCommand.Execute();
            // SelectFilterCommand.Execute is not awaited, so the filter screen's Filters and
            // IsLoading are polled until loading is done.
            var filter = shopper.App.Current<ProductFilterViewModel>();
            await AppHarness.Until(() => filter.Filters != null && !filter.IsLoading);
            await Tick(filter, "Categories", "Tools");
            Assert.Equal(1, filter.SelectedFilterCount);
            filter.ClearCommand.Execute();
            await AppHarness.Until(() => !filter.IsLoading);
            Assert.Equal(0, filter.SelectedFilterCount);
        }

        [Fact]
        public async Task ProductListSortsFromTheSortMenuAndFiltersByAFacet()
        {
            var shopper = await Shopper.Start();
            var list = await shopper.OpenPowerTools();

            // SortCommand shows the sort options as a tool menu. The harness's PopupMenu hook
            // records that menu in Menus, and calling an item's Action stands in for the tap.
            list.SortCommand.Execute(null);
            shopper.Menus.Last().Items.Single(i => i.Title == "Price: High to Low").Action();
            // The re-sorted list arrives asynchronously; BL-CK20 reaching the first row shows the
            // new order, and IsLoading must also have cleared.
            await AppHarness.Until(() => list.ModelList?.FirstOrDefault()?.ProductNumber == "BL-CK20" && !list.IsLoading);
            Assert.Equal(new[] { "BL-CK20", "BL-CS725", "BL-DR200", "CW-ID12" }, list.ModelList.Select(p => p.ProductNumber));

            list.SelectFilterCommand.Execute();
            var filter = shopper.App.Current<ProductFilterViewModel>();
            await AppHarness.Until(() => filter.Filters != null && !filter.IsLoading);
            // A wrong value ticked, then Reset: nothing stays selected.
            await Tick(filter, "Brand", "Brightline");
            filter.ClearCommand.Execute();
            await AppHarness.Until(() => !filter.IsLoading && filter.SelectedFilterCount == 0);
            await Tick(filter, "Brand", "Castor Works");
            // Done, as the user taps it: the filter screen bound its button to SaveCommand.
            shopper.App.Resolve<IMvxAndroidCurrentTopActivity>().Activity.FindViewById<Button>(Resource.Id.filterDoneButton).PerformClick();

            // Saving reloads the list in the background. One row and a FiltersCount of 1 show that
            // only the Castor Works tick survived the Reset.
            await AppHarness.Until(() => list.ModelList.Count == 1 && !list.IsLoading);
            Assert.Equal("CW-ID12", list.ModelList.Single().ProductNumber);
            Assert.Equal(1, list.SearchBarViewModel.FiltersCount);
        }

        [Fact]
        public async Task SearchTabSuggestsWhileTypingFindsProductsAndKeepsTheHistory()
        {
            var shopper = await Shopper.Start();
            // The landing screen of the search tab becomes current and offers the search bar.
            shopper.Main.ShowSearch((int)TabIndex.Search);
            var landing = shopper.App.Current<SearchLandingViewModel>();

            // An empty search opens the search screen without searching.
            await landing.SearchBarViewModel.SearchCommand.ExecuteAsync("  ");
            // The blank query still navigates, so SearchViewModel is current while its ModelList
            // stays null.
            var search = shopper.App.Current<SearchViewModel>();
            Assert.Null(search.ModelList);

            // Typed into the search screen's field, which hands each change to the search bar.
            var searchFragment = ((FragmentActivity)shopper.App.Resolve<IMvxAndroidCurrentTopActivity>().Activity).SupportFragmentManager.Fragments.OfType<SearchFragment>().Last();
            ((EditText)searchFragment.View.FindViewById<SearchHeaderView>(Resource.Id.searchHeaderView).GetChildAt(0)).Text = "Cas";
            // The first child of the search header view is cast to EditText. The wait covers both
            // the change travelling to the search bar and the suggestion fetch.
            await AppHarness.Until(() => search.AutocompleteResults != null && !search.IsAutocompleteLoading);
            var brandCells = search.AutocompleteResults.SectionViewModels.SelectMany(s => s.Cells).OfType<SearchAutocompleteBrandCellViewModel>();
            Assert.Equal("Castor Works", brandCells.Single().AutocompleteBrand.Title);

            // Searching hides the suggestions, and the results are compared in the exact order the
            // server returns them.
            await search.SearchBarViewModel.SearchCommand.ExecuteAsync("drill");
            Assert.False(search.ShouldShowAutocompleteResults);
            Assert.Equal(new[] { "BL-DR200", "BL-CK20" }, search.ModelList.Select(p => p.ProductNumber));

            // Opening the search tab again gives a landing screen whose widgets include the search
            // history.
            shopper.Main.ShowSearch((int)TabIndex.Search);
            var again = shopper.App.Current<SearchLandingViewModel>();
            // A carousel that finds no products leaves DataSource in the background, so read copies.
            await AppHarness.Until(() => again.DataSource.ToArray().OfType<SearchHistoryWidgetViewModel>().Any());
            var history = again.DataSource.ToArray().OfType<SearchHistoryWidgetViewModel>().Single();
            // Each harness is a fresh install with its own data folder, so the history holds only
            // the one query searched in this test.
            Assert.Equal(new object[] { "drill" }, history.SearchHistoryItems);
            await history.SelectSearchHistoryQueryCommand.ExecuteAsync("drill");
            // Replaying the history query runs the same search and gives the two drill results
            // again.
            Assert.Equal(2, shopper.App.Current<SearchViewModel>().ModelList.Count);
        }

        [Fact]
        public async Task MisspeltSearchIsCorrectedAndTheTypedWordCanStillBeSearched()
        {
            var shopper = await Shopper.Start();
            shopper.Main.ShowSearch((int)TabIndex.Search);
            await shopper.App.Current<SearchLandingViewModel>().SearchBarViewModel.SearchCommand.ExecuteAsync("glvoes");
            var search = shopper.App.Current<SearchViewModel>();
            // The server corrects the misspelt term: CurrentSearchTerm holds the correction and
            // OriginalSearchTerm holds the typed text.
            Assert.Equal("gloves", search.ResultsViewModel.CurrentSearchTerm);
            Assert.Equal("glvoes", search.ResultsViewModel.OriginalSearchTerm);
            Assert.Equal(2, search.ModelList.Count);

            // Searching for the typed word exactly as typed finds nothing.
            await search.ResultsViewModel.SearchOriginalSuggestionCommand.ExecuteAsync();
            Assert.True(search.NoSearchResultsFound);
        }

        [Fact]
        public async Task ProductDetailShowsPriceAttributesDocumentsAndRecommendsAConfigurableKit()
        {
            var shopper = await Shopper.Start();
            var drill = await shopper.OpenDrill();
            Assert.Equal("BL-DR200", drill.ProductNumber);
            // Each part of the detail screen is a separate view model in DetailItems and is picked
            // out by its type.
            var price = drill.DetailItems.OfType<ProductDetailPriceViewModel>().Single();
            Assert.Equal("$129.00", price.PriceValueText);
            Assert.True(price.ViewQuantityPricingButtonShown);
            var attributes = drill.DetailItems.OfType<ProductDetailAttributesViewModel>().Single().ProductAttributes;
            // Each attribute is expected to carry a single value; it is joined here as "label:
            // value" for comparison.
            Assert.Equal(new[] { "Voltage: 20V", "Color: Yellow" }, attributes.Select(a => a.Label + ": " + a.AttributeValues.Single().ValueDisplay));
            Assert.Equal(2, drill.DetailItems.OfType<ProductDetailDocumentsViewModel>().Single().Documents.Count);

            var recommended = drill.DetailItems.OfType<ProductSelectionViewModel>().Single();
            // Selecting the kit pushes a second ProductDetailViewModel, so Current now returns the
            // kit and not the drill.
            await recommended.SelectProductCommand.ExecuteAsync(recommended.Products.Single(p => p.ProductNumber == "BL-CK20"));
            var kit = shopper.App.Current<ProductDetailViewModel>();
            var sections = kit.DetailItems.OfType<ProductDetailStandardConfigurationViewModel>().Single().Sections;
            // The kit's standard configuration names one selected option for each section.
            Assert.Equal(new[] { "Battery: 2.0Ah battery", "Case: Soft bag" }, sections.Select(s => s.SectionName + ": " + s.SelectedOption.Description));
        }

        [Fact]
        public async Task PickingAStyleValueSwitchesToTheVariantAndTappingItAgainUndoesIt()
        {
            var shopper = await Shopper.Start();
            var gloves = await shopper.OpenFromSearch("SW-NG100");
            // addToCart is captured before the variant switch, and the later checks expect that
            // same object to be updated in place.
            var addToCart = gloves.DetailItems.OfType<ProductDetailAddToCartViewModel>().Single();
            var size = gloves.DetailItems.OfType<ProductDetailStyleTraitsViewModel>().Single().StyleTraits.Single();
            Assert.Equal(new[] { "Small", "Medium", "Large" }, size.StyleValues.Select(v => v.DisplayName));
            // Until a size is chosen the product is the base style, and its add-to-cart button
            // starts disabled.
            Assert.False(addToCart.AddToCartButtonEnabled);

            var medium = size.StyleValues[1];
            size.SelectStyleValueCommand.Execute(medium);
            // Execute is not awaited, so the variant switch is detected by polling ProductNumber.
            await AppHarness.Until(() => gloves.ProductNumber == "SW-NG100-M");
            Assert.True(addToCart.AddToCartButtonEnabled);
            // Assert.Same checks that the trait holds the very value object that was tapped, not
            // an equal copy.
            Assert.Same(medium, size.SelectedStyleValue);

            // Tapping the chosen value again clears the choice.
            size.SelectStyleValueCommand.Execute(medium);
            await AppHarness.Until(() => gloves.ProductNumber == "SW-NG100");
            Assert.False(addToCart.AddToCartButtonEnabled);
        }

        [Fact]
        public async Task ImageGalleryOpensAtTheTappedImage()
        {
            var shopper = await Shopper.Start();
            var drill = await shopper.OpenDrill();
            var info = drill.DetailItems.OfType<ProductDetailsGeneralInfoViewModel>().Single();
            Assert.Equal(2, info.ImageCount);

            // The scroller wraps: its first cell is a copy of the last image.
            info.SelectProductImageCommand.Execute(info.Thumbnails[0]);
            await AppHarness.Until(() => shopper.App.Current<ProductImageGalleryViewModel>()?.ProductImages != null);
            var gallery = shopper.App.Current<ProductImageGalleryViewModel>();
            // With two images the scroller's cells are [copy of image 2, image 1, image 2].
            // Tapping Thumbnails[0], the copy, opens the gallery at index 1, the real second
            // image.
            Assert.Equal(1, gallery.InitiallySelectedImageIndex);
            Assert.EndsWith("BL-DR200_2_lg.jpg", gallery.ProductImages[1].ProductImage.LargeImagePath);

            // Done closes the gallery and returns to the same drill screen instance.
            await gallery.DoneButtonCommand.ExecuteAsync();
            Assert.Same(drill, shopper.App.Current<ProductDetailViewModel>());
        }

        [Fact]
        public async Task StockPerWarehouseShowsForTrackedProductsFromTheListAndTheDetail()
        {
            var shopper = await Shopper.Start();
            var list = await shopper.OpenPowerTools();
            var drillRow = list.ModelList.Single(p => p.ProductNumber == "BL-DR200");
            // Each row gets its parent's stock command in the background, so the row is polled
            // until that command is set.
            await AppHarness.Until(() => drillRow.ParentPresentWarehouseInventoryCommand != null);
            Assert.True(drillRow.ShouldShowWarehouseInventoryButton);
            drillRow.PresentWarehouseInventoryCommand.Execute();
            // The panel is read from the platform service's private field by reflection. Its
            // warehouse entries fill in one by one, so the test waits until none is null.
            await AppHarness.Until(() => shopper.WarehousePanel?.Warehouses.All(w => w.Warehouse != null) == true);
            // The quantities are formatted with "0", so a stock of 40 shows as "40" without
            // decimals.
            Assert.Equal(new[] { "MAIN 40", "WEST 12" }, shopper.WarehousePanel.Warehouses.Select(w => w.Warehouse.Name + " " + w.Warehouse.Qty.ToString("0")));

            await list.SelectProductCommand.ExecuteAsync(drillRow);
            var drill = shopper.App.Current<ProductDetailViewModel>();
            // The price cell's command shows the panel bound to the detail's own inventory view
            // model, which Assert.Same confirms.
            await drill.DetailItems.OfType<ProductDetailPriceViewModel>().Single().ViewInventoryByWarehouseCommand.ExecuteAsync();
            Assert.Same(drill.ProductWarehouseInventoryViewModel, shopper.WarehousePanel);
            Assert.Equal(2, shopper.WarehousePanel.Warehouses.Count);

            // The made-to-order vest keeps no stock, so its row offers no stock button.
            shopper.Main.ShowSearch((int)TabIndex.Search);
            await shopper.App.Current<SearchLandingViewModel>().SearchBarViewModel.SearchCommand.ExecuteAsync("vest");
            // Single expects the vest search to return exactly one row.
            var vest = shopper.App.Current<SearchViewModel>().ModelList.Single();
            await AppHarness.Until(() => vest.ParentPresentWarehouseInventoryCommand != null);
            Assert.False(vest.ShouldShowWarehouseInventoryButton);
        }

        /// <summary>
        /// Sets IsSelected before calling SelectFilter, as a checkbox tap would, then awaits the
        /// call so SelectedFilterCount is current afterwards. Single throws if the group title or
        /// the value title is missing or repeated.
        /// </summary>
        private static async Task Tick(ProductFilterViewModel filter, string group, string value)
        {
            var filterValue = filter.Filters.Single(f => f.Title == group).Values.Single(v => v.Title == value);
            filterValue.IsSelected = true;
            await filter.SelectFilter(filterValue);
        }
    }

    /// <summary>
    /// The app started past the domain pick onto the main screen (signed in when a user is given), and what its
    /// platform service shows: the tool menus and the warehouse stock panel. Steps shared by the catalog and cart tests.
    /// </summary>
    internal sealed class Shopper
    {
        public AppHarness App { get; private set; }

        public MainViewModel Main { get; private set; }

        /// <summary>
        /// If the field is renamed, GetField returns null and every WarehousePanel read then throws
        /// a NullReferenceException.
        /// </summary>
        private static readonly FieldInfo WarehousePanelField = typeof(PlatformService).GetField("productWarehouseInventoryView", BindingFlags.NonPublic | BindingFlags.Instance);

        public List<IToolMenu> Menus => this.App.Menus;

        /// <summary>The stock per warehouse the platform service's panel shows now, or null when it is hidden.</summary>
        public ProductWarehouseInventoryViewModel WarehousePanel =>
            WarehousePanelField.GetValue(this.App.Resolve<IPlatformService>()) is ProductWarehouseInventoryView panel && panel.Parent != null
                ? panel.DataContext as ProductWarehouseInventoryViewModel
                : null;

        public static async Task<Shopper> Start(string userName = null)
        {
            // ServerUrl is set only when the server first starts, so EnsureServer must run before
            // the URL is copied into local storage.
            AppHarness.EnsureServer();
            var shopper = new Shopper { App = new AppHarness() };
            shopper.App.LocalStorage["DomainKey"] = AppHarness.ServerUrl;
            await shopper.App.Start();
            // MainViewModel appears only after the app's start sequence has run, so it is polled
            // for.
            await AppHarness.Until(() => shopper.App.Current<MainViewModel>() != null);
            shopper.Main = shopper.App.Current<MainViewModel>();
            if (userName != null)
            {
                await shopper.App.SignIn(userName);
            }
            return shopper;
        }

        public async Task OpenShopAction(ActionType type)
        {
            this.Main.ShowShop((int)TabIndex.Shop);
            var shop = this.App.Current<ShopViewModel>();
            // The shop's widgets load in the background; the actions widget is ready once its
            // section list is set.
            await AppHarness.Until(() => shop.DataSource.OfType<ActionsWidgetViewModel>().Any(a => a.ActionsSectionList != null));
            var action = shop.DataSource.OfType<ActionsWidgetViewModel>().Single().ActionsSectionList.SelectMany(s => s.Actions).Single(a => a.Type == type);
            // SelectCommand is exposed as a plain command, so it is cast to IMvxAsyncCommand so
            // the navigation can be awaited.
            await ((IMvxAsyncCommand)action.SelectCommand).ExecuteAsync();
        }

        public async Task<ProductListViewModel> OpenPowerTools()
        {
            await this.OpenShopAction(ActionType.Categories);
            var top = this.App.Current<TopCategoryViewModel>();
            // Categories are matched here by Name, while the category test compares
            // ShortDescription.
            await top.SelectCategoryCommand.ExecuteAsync(top.Categories.Single(c => c.Name == "Tools"));
            var tools = this.App.Current<SubcategoryViewModel>();
            await tools.SelectCategoryCommand.ExecuteAsync(tools.Categories.Single(c => c.Name == "Power Tools"));
            return this.App.Current<ProductListViewModel>();
        }

        public async Task<ProductDetailViewModel> OpenDrill()
        {
            var list = await this.OpenPowerTools();
            await list.SelectProductCommand.ExecuteAsync(list.ModelList.Single(p => p.ProductNumber == "BL-DR200"));
            return this.App.Current<ProductDetailViewModel>();
        }

        public async Task<ProductDetailViewModel> OpenFromSearch(string productNumber)
        {
            this.Main.ShowSearch((int)TabIndex.Search);
            await this.App.Current<SearchLandingViewModel>().SearchBarViewModel.SearchCommand.ExecuteAsync(productNumber);
            var search = this.App.Current<SearchViewModel>();
            // First is used because the search may list other rows as well; the first row with the
            // exact number is opened.
            await search.SelectProductCommand.ExecuteAsync(search.ModelList.First(p => p.ProductNumber == productNumber));
            return this.App.Current<ProductDetailViewModel>();
        }

        public async Task<CartViewModel> OpenCart()
        {
            // The cart is opened with the platform service's tab switch and read through Shown,
            // which takes the fragment on top, instead of Current.
            this.App.Resolve<IPlatformService>().ShowTab(TabIndex.Cart);
            // Shown is evaluated again on each poll, because the cart fragment may not be placed
            // right away.
            await AppHarness.Until(() => this.App.Shown<CartViewModel>()?.Cart != null && !this.App.Shown<CartViewModel>().IsLoading);
            return this.App.Shown<CartViewModel>();
        }
    }
}
