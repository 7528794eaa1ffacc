/*
 * Drives the dealer locator and the vendor-managed inventory screens through AppHarness, each test
 * starting its own app through AccountTests.StartAtMain. OpenVmi sets the test doubles for
 * location permission and device position before opening the VMI page, so the location state each
 * VMI test sees depends on the position it passes. ShopAction opens the Shop tab and runs one of
 * its CMS actions. It is internal, so tests outside this class can use it too. VmiAction and
 * NoteCell find a VMI action or the note editor's text cell inside the loaded sections.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Location;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Dealers;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Core.ViewModels.VMI;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Xamarin.Essentials;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>The dealer locator and vendor-managed inventory.</summary>
    [Collection("App")]
    public class DealerAndVmiTests
    {
        [Fact]
        public async Task DealerLocatorFindsAPlaceAndListsItsDealersNearestFirst()
        {
            var app = await AccountTests.StartAtMain();
            await ShopAction(app, ActionType.Dealers);
            var finder = app.Current<DealerLocationFinderViewModel>();
            // The finder loads on opening, and searching only starts once that load is done.
            await AppHarness.Until(() => !finder.IsLoading);

            await finder.SearchLocationCommand.ExecuteAsync("Atlantis");
            Assert.Equal("Unable to find location. Check your search location and try again.", app.Alerts.Last());
            // A failed search raises an alert and also sets the no-results flag.
            Assert.True(finder.NoSearchResultsFound);

            // The padded text is searched, yet the history holds the trimmed "St. Paul", as
            // checked below.
            await finder.SearchLocationCommand.ExecuteAsync(" St. Paul ");
            await AppHarness.Until(() => !finder.IsLoading && finder.DealerLocationViewModels?.Count > 0);
            var dealers = finder.DealerLocationViewModels;
            Assert.Equal("Capitol Industrial", dealers[0].DealerName);
            // Comparing the distances with their sorted copy shows the list is in ascending order
            // of distance.
            Assert.Equal(dealers.Select(d => d.Dealer.Distance).OrderBy(d => d), dealers.Select(d => d.Dealer.Distance));
            Assert.Contains("St. Paul", finder.SearchHistoryItems.OfType<string>());

            var dealer = dealers[0];
            // Showing hours makes them visible, and the hours text carries the dealer's opening
            // times.
            dealer.ShowHours();
            Assert.True(dealer.IsVisibleHour);
            Assert.Contains("Mon-Fri 8am-5pm", dealer.HourTextHtml);
            dealer.DirectionsCommand.Execute(null);
            // Invariant formatting keeps a point as the decimal separator whatever the current
            // culture, to match the URI.
            var position = FormattableString.Invariant($"{dealer.Dealer.Latitude},{dealer.Dealer.Longitude}");
            // Directions start an intent whose data is a geo URI, with the dealer position used as
            // both the point and the query.
            Assert.Equal($"geo:{position}?q={position}", Intent.LastStarted?.Data?.ToString());

            // The distance unit is shown in the chosen language, as the titles are.
            var spanish = (await app.Resolve<IWebsiteService>().GetLanguages()).Languages.Single(l => l.LanguageCode == "es-mx");
            Assert.True(await app.Resolve<ILocalizationService>().ChangeLanguage(spanish));
            await finder.SearchLocationCommand.ExecuteAsync("St. Paul");
            // The search is repeated after the language change, and the wait ends once the first
            // distance reads in the Spanish unit.
            await AppHarness.Until(() => !finder.IsLoading && finder.DealerLocationViewModels?.FirstOrDefault()?.Distance.EndsWith(" millas") == true);
        }

        [Fact]
        public async Task VmiHomeWithoutLocationAccessAsksToChooseALocationThroughTheFinder()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            // With no position passed, OpenVmi refuses location access, so the VMI page has no
            // location.
            var vmi = await OpenVmi(app);
            // With access refused, an alert asks to turn location settings on.
            Assert.StartsWith("Turn on your location settings for", app.Alerts.Last());
            var current = vmi.DataSource.OfType<CurrentLocationWidgetViewModel>().Single();
            Assert.False(current.HasLocation);

            // Count inventory needs a location. Without one it alerts and stays on the VMI page.
            await AccountTests.Run(VmiAction(vmi, ActionType.CountInventory).SelectCommand);
            Assert.Equal("Select Location", app.Alerts.Last());
            Assert.Same(vmi, app.Current<VmiMainViewModel>());

            // The change task ends only after the finder's ChangeLocationCommand, so it is awaited
            // afterwards.
            var choosing = current.ChangeLocationCommand.ExecuteAsync();
            // The finder first lists two locations, and the wait also needs its loading finished.
            await AppHarness.Until(() => app.Current<VmiLocationFinderViewModel>()?.ModelList?.Count == 2 && !app.Current<VmiLocationFinderViewModel>().IsLoading);
            var finder = app.Current<VmiLocationFinderViewModel>();
            // Continue is disabled until a location is selected.
            Assert.False(finder.IsContinueEnabled);
            finder.SelectLocationCommand.Execute(finder.ModelList.Single(l => l.LocationName == Lakeside));
            Assert.True(finder.IsContinueEnabled);
            await finder.ChangeLocationCommand.ExecuteAsync();
            await choosing;
            Assert.Equal(Lakeside, current.LocationName);
            Assert.Equal(Lakeside, app.Resolve<IVmiService>().CurrentVmiLocation.Name);
            // The chosen location is also persisted under the current VMI location key, and the
            // stored value contains its name.
            Assert.Contains(Lakeside, app.Resolve<ILocalStorageService>().Load(CoreConstants.Current_VMI_Location_Key));
        }

        [Fact]
        public async Task VmiLocationFinderGoesToATypedPlaceAndListsTheLocationsInItsArea()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            // At this position the finder starts with the same two locations as above.
            var vmi = await OpenVmi(app, new Location(44.98, -93.27));
            _ = vmi.DataSource.OfType<CurrentLocationWidgetViewModel>().Single().ChangeLocationCommand.ExecuteAsync();
            await AppHarness.Until(() => app.Current<VmiLocationFinderViewModel>()?.ModelList?.Count == 2 && !app.Current<VmiLocationFinderViewModel>().IsLoading);
            var finder = app.Current<VmiLocationFinderViewModel>();
            // The user sees the map settle on the two pins before typing.
            await Task.Delay(500);

            await finder.SearchLocationCommand.ExecuteAsync("Atlantis");
            Assert.Equal("Unable to find location. Check your search location and try again.", app.Alerts.Last());

            // The map goes to the place found; searching the area it shows lists what is there.
            await finder.SearchLocationCommand.ExecuteAsync("Saint Paul");
            // After the map moves to the place found, the search-this-area button becomes enabled,
            // and the area search can then run.
            await AppHarness.Until(() => finder.SearchThisAreaButtonEnable);
            await finder.SearchThisAreaCommand.ExecuteAsync();
            // Only the Lakeside location lies in the area shown for Saint Paul.
            Assert.Equal(Lakeside, finder.ModelList.Single().LocationName);
        }

        [Fact]
        public async Task VmiHomePicksTheNearestLocationWhoseNoteIsEditedFromTheNoteWidget()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            // At this position, the nearest location picked for the VMI page is Lakeside.
            var vmi = await OpenVmi(app, new Location(44.95, -93.09));
            var current = vmi.DataSource.OfType<CurrentLocationWidgetViewModel>().Single();
            Assert.Equal(Lakeside, current.LocationName);
            var noteWidget = vmi.DataSource.OfType<LocationNoteWidgetViewModel>().Single();
            // A missing note is treated as empty, so it compares equal with an empty editor cell.
            var note = noteWidget.VmiLocationNote ?? string.Empty;

            noteWidget.EditLocationNoteCommand.Execute(null);
            var editor = app.Current<VmiLocationNoteViewModel>();
            await AppHarness.Until(() => editor.Sections != null);
            NoteCell(editor).Value = "Not this";
            // Cancelling closes the editor and leaves the widget's note unchanged.
            editor.CancelCommand.Execute();
            await AppHarness.Until(() => app.Current<VmiLocationNoteViewModel>() == null);
            Assert.Equal(note, noteWidget.VmiLocationNote ?? string.Empty);

            noteWidget.EditLocationNoteCommand.Execute(null);
            editor = app.Current<VmiLocationNoteViewModel>();
            await AppHarness.Until(() => editor.Sections != null);
            // The reopened editor starts from the current note, not from the cancelled text.
            Assert.Equal(note, NoteCell(editor).Value ?? string.Empty);
            NoteCell(editor).Value = "Gate code 4411; count on Fridays.";
            await editor.SaveCommand.ExecuteAsync();
            Assert.Equal("Location Note Updated", app.Alerts.Last());
            await AppHarness.Until(() => noteWidget.VmiLocationNote == "Gate code 4411; count on Fridays.");
            // The note is read back through the locations service. Page 1 with 16 per page is
            // assumed to include Lakeside.
            var saved = await app.Resolve<IVmiLocationsService>().GetVmiLocations(new VmiLocationQueryParameters { Page = 1, PageSize = 16 });
            Assert.Equal("Gate code 4411; count on Fridays.", saved.VmiLocations.Single(l => l.Name == Lakeside).Note);
        }

        [Fact]
        public async Task CountInventoryOfATypedBinRefusesAnEmptyCountAndListsTheCount()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            var vmi = await OpenVmi(app, new Location(44.98, -93.27));
            await AccountTests.Run(VmiAction(vmi, ActionType.CountInventory).SelectCommand);
            var quickCount = app.Current<VmiQuickCountViewModel>();
            await AppHarness.Until(() => !quickCount.IsLoading);

            // An unknown bin raises the not-found alert, and no count screen opens.
            await quickCount.SearchBarViewModel.SearchCommand.ExecuteAsync("B-99");
            Assert.Equal("Not found for B-99", app.Alerts.Last());

            // Searching a known bin opens the count screen. The search task ends only after a
            // count is submitted, so it is awaited later.
            var scanning = quickCount.SearchBarViewModel.SearchCommand.ExecuteAsync("B-02");
            await AppHarness.Until(() => app.Current<CountInventoryViewModel>()?.Sections != null);
            var count = app.Current<CountInventoryViewModel>();
            var qty = count.Sections.SectionViewModels[0].Cells.OfType<StaticActionBarViewModel>().Single();
            // The quantity starts at 12, the same as the bin's previous count below.
            Assert.Equal(12, qty.QtyValue);
            // The bin's one count so far is shown as the previous count.
            var info = count.Sections.SectionViewModels[0].Cells.OfType<CountInventoryProductInfoViewModel>().Single();
            Assert.Equal("12", info.PreviousCountQtyValue);
            Assert.NotEmpty(info.PreviousCountDateValue);
            // A count of zero is refused with an alert, and the count screen stays current.
            qty.QtyValue = 0;
            count.SubmitCommand.Execute();
            Assert.Equal("Quantity is required or greater than 0.", app.Alerts.Last());
            Assert.Same(count, app.Current<CountInventoryViewModel>());

            qty.QtyValue = 9;
            count.SubmitCommand.Execute();
            // A valid count closes the count screen, which lets the search task finish.
            await scanning;
            Assert.Same(quickCount, app.Current<VmiQuickCountViewModel>());
            var row = quickCount.QuickScanList.Single();
            Assert.Equal("B-02", row.VmiBin.BinNumber);
            // The quick count list holds one row for the bin, carrying the submitted count of 9.
            Assert.Equal(9, row.QuantityOrdered);
        }

        [Fact]
        public async Task QuickCreatePutsTheProductsOfTypedBinsIntoTheCart()
        {
            var app = await AccountTests.StartAtMain();
            await app.SignIn();
            var vmi = await OpenVmi(app, new Location(44.98, -93.27));
            await AccountTests.Run(VmiAction(vmi, ActionType.CreateOrder).SelectCommand);
            var create = app.Current<VmiQuickCreateViewModel>();
            await AppHarness.Until(() => !create.IsLoading);

            await create.SearchBarViewModel.SearchCommand.ExecuteAsync("B-99");
            Assert.Equal("Not found for B-99", app.Alerts.Last());
            // An unknown bin adds no row.
            Assert.Empty(create.QuickScanList);

            await create.SearchBarViewModel.SearchCommand.ExecuteAsync("B-04");
            // Searching the same bin twice leaves one row with its quantity raised to 2, not two
            // rows.
            await create.SearchBarViewModel.SearchCommand.ExecuteAsync("B-04");
            var row = create.QuickScanList.Single();
            Assert.Equal(2, row.QuantityOrdered);
            row.ChangeQuantity("3");
            var productId = row.Product.Id.ToString();
            // The cart may already hold this product, so the quantity before is read to check the
            // increase.
            var before = await OrderTests.QtyInCart(app, productId);

            await create.AddToCartCommand.ExecuteAsync();
            // The cart quantity rises by the row's 3, and the create screen closes.
            Assert.Equal(before + 3, await OrderTests.QtyInCart(app, productId));
            Assert.Null(app.Current<VmiQuickCreateViewModel>());
        }

        private const string Lakeside = "Acme Builders - Lakeside Job Site";

        /// <summary>
        /// The VMI page from the Shop tab's action, on a device whose location access is granted
        /// at the given position, or refused when there is none.
        /// </summary>
        private static async Task<VmiMainViewModel> OpenVmi(AppHarness app, Location device = null)
        {
            // Permission is granted exactly when a position is passed. The fused provider then
            // reports that position as the device location, or null when none is given.
            Context.PermissionsGranted = device != null;
            FusedLocationProviderClient.DeviceLocation = device == null ? null : new Android.Locations.Location { Latitude = device.Latitude, Longitude = device.Longitude };
            await ShopAction(app, ActionType.Vmi);
            // The wait holds until the note widget exists, which shows the page's widgets have
            // loaded. A second wait then covers its own loading.
            await AppHarness.Until(() => app.Current<VmiMainViewModel>()?.DataSource?.OfType<LocationNoteWidgetViewModel>().Any() == true);
            var vmi = app.Current<VmiMainViewModel>();
            await AppHarness.Until(() => !vmi.IsLoading);
            return vmi;
        }

        private static ActionViewModel VmiAction(VmiMainViewModel vmi, ActionType type)
        {
            // Single fails the test unless exactly one action of the type exists across all
            // actions widgets.
            return vmi.DataSource.OfType<ActionsWidgetViewModel>().SelectMany(w => w.ActionsSectionList).SelectMany(s => s.Actions).Single(a => a.Type == type);
        }

        private static DefaultTextViewCellViewModel NoteCell(VmiLocationNoteViewModel editor)
        {
            // The note editor's first section holds exactly one text view cell.
            return editor.Sections.SectionViewModels[0].Cells.OfType<DefaultTextViewCellViewModel>().Single();
        }

        /// <summary>The Shop tab as the bottom navigation opens it, then one of its CMS actions.</summary>
        internal static async Task ShopAction(AppHarness app, ActionType type)
        {
            // ShowShop takes the tab index as an int.
            app.Current<MainViewModel>().ShowShop((int)TabIndex.Shop);
            // The Shop page's CMS widgets load after it opens, so the test waits for an actions
            // widget before looking for the action.
            await AppHarness.Until(() => app.Current<ShopViewModel>()?.DataSource?.OfType<ActionsWidgetViewModel>().Any() == true);
            var action = app.Current<ShopViewModel>().DataSource.OfType<ActionsWidgetViewModel>()
                .SelectMany(w => w.ActionsSectionList).SelectMany(s => s.Actions).Single(a => a.Type == type);
            // The action's select command is run through AccountTests.Run.
            await AccountTests.Run(action.SelectCommand);
        }
    }
}
