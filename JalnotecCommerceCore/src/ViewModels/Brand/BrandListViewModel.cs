/*
 * Shows every brand of the store in lettered sections and lets the user open one, either from the
 * list or from a brand-only autocomplete search in the header. Initialize creates the search bar
 * and subscribes to its query event before it loads the brands. Each keystroke then reaches
 * OnSearchQueryChanged, which cancels the previous token source, creates a new one and starts
 * LoadAutocomplete without awaiting it. LoadAutocomplete waits SearchDelay milliseconds, queries,
 * and publishes results only while its own token is still uncancelled. A brand picked from the
 * list opens its detail page at once, while an autocomplete hit is first read again by id and then
 * opens a product line list or the brand detail. ViewDestroy cancels any pending search and
 * unsubscribes from the search bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels.Search;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    /// <summary>
    /// All brands of the store, filed under their first letter, with a type-ahead brand search in
    /// the header. Picking a brand opens its detail page.
    /// </summary>
    public class BrandListViewModel : ViewModelBase
    {
        /// <summary>
        /// Milliseconds LoadAutocomplete waits before it queries. A keystroke inside this window
        /// cancels the waiting call, so a quick burst of typing sends one request. For example,
        /// three letters typed 200 ms apart send a single request, for the full three-letter text.
        /// </summary>
        private const int SearchDelay = 500;
        /// <summary>
        /// Queries shorter than this close the autocomplete list instead of searching.
        /// </summary>
        private const int MinimumNumberCharactersSearch = 1;

        /// <summary>
        /// Supplies the whole brand list in LoadBrands and the single brand read again by id when
        /// an autocomplete hit is picked.
        /// </summary>
        private readonly IBrandService brandService;
        /// <summary>
        /// Used only by LoadAutocomplete, with category and product hits switched off.
        /// </summary>
        private readonly IAutocompleteService autocompleteService;

        /// <summary>
        /// Cancelled and replaced on every query change, so an older, slower response cannot
        /// overwrite the results for the current text.
        /// </summary>
        private CancellationTokenSource autocompleteLoadingCancellationTokenSource;

        /// <summary>
        /// Replaced as a whole after each successful load rather than edited in place, so the view
        /// rebinds once per load.
        /// </summary>
        private MvxObservableCollection<BrandListSectionViewModel> brandSections;
        private SearchBarViewModel searchBarViewModel;
        /// <summary>
        /// Null while there is no query. After each completed query it is a new collection, which
        /// may be empty.
        /// </summary>
        private MvxObservableCollection<SearchAutocompleteBrandCellViewModel> autocompleteResults;
        private bool isAutocompleteLoading;
        /// <summary>
        /// Set true as soon as a query starts so the dropdown opens with its spinner. It goes back
        /// to false when the text is cleared, the query fails or the query finds no hits.
        /// </summary>
        private bool shouldShowAutocompleteResults;
        /// <summary>
        /// Starts at 4, and nothing in this class changes it; the view reads it through the
        /// property below.
        /// </summary>
        private int maximumNumberAutocompleteRows = 4;
        /// <summary>
        /// Built on the first read of SelectBrandCommand and reused for every later read.
        /// </summary>
        private MvxCommand<Jalnotec.Commerce.API.Models.Brand> selectBrandCommand;
        private MvxAsyncCommand<SearchAutocompleteBrandCellViewModel> selectAutocompleteItemCommand;

        protected override string ScreenName => AnalyticsConstants.ScreenNameBrands;

        protected override string WebsitePath => "/brands";

        public MvxObservableCollection<BrandListSectionViewModel> BrandSections
        {
            get => brandSections;
            set
            {
                brandSections = value;
                RaisePropertyChanged(() => BrandSections);
            }
        }

        public SearchBarViewModel SearchBarViewModel
        {
            get => searchBarViewModel;
            set
            {
                searchBarViewModel = value;
                RaisePropertyChanged(() => SearchBarViewModel);
            }
        }

        public MvxObservableCollection<SearchAutocompleteBrandCellViewModel> AutocompleteResults
        {
            get => autocompleteResults;
            set
            {
                autocompleteResults = value;
                RaisePropertyChanged(() => AutocompleteResults);
            }
        }

        public bool IsAutocompleteLoading
        {
            get => isAutocompleteLoading;
            set
            {
                isAutocompleteLoading = value;
                RaisePropertyChanged(() => IsAutocompleteLoading);
            }
        }

        public bool ShouldShowAutocompleteResults
        {
            get => shouldShowAutocompleteResults;
            set
            {
                shouldShowAutocompleteResults = value;
                RaisePropertyChanged(() => ShouldShowAutocompleteResults);
            }
        }

        /// <summary>
        /// The most autocomplete rows the view sizes its dropdown for.
        /// </summary>
        public int MaximumNumberAutocompleteRows
        {
            get => maximumNumberAutocompleteRows;
            set
            {
                maximumNumberAutocompleteRows = value;
                RaisePropertyChanged(() => MaximumNumberAutocompleteRows);
            }
        }

        /// <summary>
        /// A plain (not async) command, because the list adapter takes an MvxCommand of Brand.
        /// </summary>
        public MvxCommand<Jalnotec.Commerce.API.Models.Brand> SelectBrandCommand => selectBrandCommand = selectBrandCommand
            ?? new MvxCommand<Jalnotec.Commerce.API.Models.Brand>(SelectBrand);

        /// <summary>
        /// Built on first access and cached, so every binding gets the same command instance. Being
        /// async, it awaits the brand lookup and the navigation.
        /// </summary>
        public MvxAsyncCommand<SearchAutocompleteBrandCellViewModel> SelectAutocompleteItemCommand => selectAutocompleteItemCommand = selectAutocompleteItemCommand
            ?? new MvxAsyncCommand<SearchAutocompleteBrandCellViewModel>(SelectAutocompleteItem);

        /// <summary>
        /// Hands the shared services to the base class and keeps only the brand and autocomplete
        /// services for this screen.
        /// </summary>
        public BrandListViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IBrandService brandService,
            IAutocompleteService autocompleteService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
            : base(websiteService,
                appConfigurationService,
                trackingService,
                clientService,
                deviceService,
                networkService,
                platformService,
                navigationService,
                cartLineService,
                localStorageService,
                settingsService)
        {
            this.brandService = brandService;
            this.autocompleteService = autocompleteService;
        }

        public override async Task Initialize()
        {
            // The search bar must exist before the first query can reach OnSearchQueryChanged.
            SearchBarViewModel = new SearchBarViewModel
            {
                CancelCommand = CancelCommand,
                OverflowCommand = OverflowMenuCommand,
                FilteringEnabled = false,
                SortingEnabled = false
            };
            // Paired with the removal in ViewDestroy. Both go through SearchBarViewModel, so both
            // must see the instance created here.
            SearchBarViewModel.OnSearchQueryChanged += OnSearchQueryChanged;

            await base.Initialize();
            HasOverflowMenu = true;

            // Awaited, so Initialize completes only after the brand load has finished or failed.
            await LoadBrands();
        }

        /// <summary>
        /// Copies the localized screen title onto the search bar as well. The null check covers
        /// calls made while the bar does not exist yet.
        /// </summary>
        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();
            Title = LocalizationConstants.Keyword.Brands.Localized();
            if (SearchBarViewModel != null)
            {
                SearchBarViewModel.Title = Title;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Logged on every appearance, not only the first.
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
        }

        /// <summary>
        /// Detaches the search bar handler so a destroyed screen no longer reacts to typing.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Stops a pending LoadAutocomplete from publishing results after the screen is gone.
            // The task notices the cancellation at its next token check.
            autocompleteLoadingCancellationTokenSource?.Cancel();
            if (SearchBarViewModel != null)
            {
                SearchBarViewModel.OnSearchQueryChanged -= OnSearchQueryChanged;
            }

            base.ViewDestroy(viewFinishing);
        }

        protected override void Cancel()
        {
            // Closes this screen through the navigation service.
            navigationService.Close(this);
        }

        /// <summary>
        /// Loads every brand in one page and files them by the upper-case first letter of the
        /// name; names starting with anything else go under "#". A failed load keeps the sections
        /// already shown.
        /// </summary>
        public async Task LoadBrands()
        {
            try
            {
                // Updates IsOffline before the request, so the failure branch below can tell a
                // lost connection from a server failure.
                RefreshOnlineStatus();
                // A second call while a load is running returns at once instead of starting
                // another request.
                if (IsLoading)
                {
                    return;
                }

                IsLoading = true;

                // int.MaxValue as the page size asks for every brand in one response, since the
                // sections need the whole alphabet at once.
                var result = await brandService.GetBrands(new BrandsQueryParameters
                {
                    PageSize = int.MaxValue
                });

                // A null result or a missing brand list counts as a failure. The sections already
                // shown stay unchanged, and only the message differs between offline and online.
                if (result?.Brands == null)
                {
                    if (IsOffline)
                    {
                        ShowOfflineMessage = true;
                    }
                    else
                    {
                        var message = await websiteService.GetSiteMessage(SiteMessageConstants.NameBrandLoadFail, SiteMessageConstants.DefaultValueBrandLoadFail);
                        platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), message, LocalizationConstants.Keyword.OK.Localized());
                    }

                    return;
                }

                // Trace for "Zed", "apple", "3M", "Bolt": the names sort, ignoring case, as 3M,
                // apple, Bolt, Zed. GroupBy keeps that first-seen order, giving #, A, B, Z. The
                // key ordering then moves # last and sorts the rest, giving A, B, Z, #. Within
                // each group the brands keep their name order. The Where also keeps
                // SectionTitleForName from indexing an empty string.
                var sections = result.Brands
                    .Where(b => !string.IsNullOrWhiteSpace(b?.Name))
                    .OrderBy(b => b.Name, StringComparer.CurrentCultureIgnoreCase)
                    .GroupBy(b => SectionTitleForName(b.Name))
                    .OrderBy(g => g.Key == "#" ? 1 : 0)
                    .ThenBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
                    .Select(g => new BrandListSectionViewModel
                    {
                        Title = g.Key,
                        Brands = new MvxObservableCollection<Jalnotec.Commerce.API.Models.Brand>(g)
                    });

                // The LINQ query above runs only here, when the collection is built.
                BrandSections = new MvxObservableCollection<BrandListSectionViewModel>(sections);
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and shown as a popup. The finally block clears
                // IsLoading in every case.
                trackingService.TrackException(ex);
                DisplayDataErrorPopup();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private static string SectionTitleForName(string name)
        {
            // The whitespace filter in LoadBrands guarantees that at least one character remains
            // after Trim, so "  delta" files under D.
            var firstCharacter = name.Trim()[0];
            // char.IsLetter also accepts letters outside A–Z, so "éclair" files under É, while
            // "3M" and "&Co" go under "#". ToUpperInvariant keeps headings independent of the
            // device culture.
            return char.IsLetter(firstCharacter) ? char.ToUpperInvariant(firstCharacter).ToString() : "#";
        }

        /// <summary>
        /// async void, because MvxCommand takes a void action. A null brand is ignored.
        /// </summary>
        private async void SelectBrand(Jalnotec.Commerce.API.Models.Brand brand)
        {
            if (brand == null)
            {
                return;
            }

            await navigationService.Navigate<BrandDetailViewModel, Jalnotec.Commerce.API.Models.Brand>(brand);
        }

        private void OnSearchQueryChanged(object sender, string searchQuery)
        {
            // The previous token is cancelled even when the new text is empty, so a slower earlier
            // query never fills the dropdown again after it was cleared.
            autocompleteLoadingCancellationTokenSource?.Cancel();

            // With MinimumNumberCharactersSearch at 1, only empty or all-whitespace text reaches
            // this branch, since any other text trims to at least one character.
            if (string.IsNullOrWhiteSpace(searchQuery) || searchQuery.Trim().Length < MinimumNumberCharactersSearch)
            {
                ShouldShowAutocompleteResults = false;
                IsAutocompleteLoading = false;
                AutocompleteResults = null;
                return;
            }

            autocompleteLoadingCancellationTokenSource = new CancellationTokenSource();
            // Deliberately not awaited; the task checks its token after each await to find out
            // whether it is still current.
            LoadAutocomplete(searchQuery.Trim(), autocompleteLoadingCancellationTokenSource.Token);
        }

        /// <summary>
        /// Asks for brand hits only. The dropdown and spinner appear at once; an empty result hides
        /// the dropdown again.
        /// </summary>
        private async Task LoadAutocomplete(string searchQuery, CancellationToken cancellationToken)
        {
            try
            {
                ShouldShowAutocompleteResults = true;
                IsAutocompleteLoading = true;

                // This delay is the debounce. If a newer keystroke cancels the token during the
                // wait, this call returns before any request is sent.
                await Task.Delay(SearchDelay);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                var result = await autocompleteService.GetAutocompleteResults(new AutocompleteQueryParameters
                {
                    Query = searchQuery,
                    BrandEnabled = true,
                    CategoryEnabled = false,
                    ProductEnabled = false
                });
                // Checked again because the user may have typed while the request was in flight.
                // Stale results are dropped without touching the spinner, which the newer query
                // now owns.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // A null result or a null brand list becomes an empty list. Its Count of 0 then
                // sets ShouldShowAutocompleteResults to false.
                var cells = result?.Brands?
                    .Select(b => new SearchAutocompleteBrandCellViewModel { AutocompleteBrand = b })
                    .ToList() ?? new List<SearchAutocompleteBrandCellViewModel>();

                // The results are set first, then the spinner is cleared, and the visibility flag
                // is set last from the hit count.
                AutocompleteResults = new MvxObservableCollection<SearchAutocompleteBrandCellViewModel>(cells);
                IsAutocompleteLoading = false;
                ShouldShowAutocompleteResults = cells.Count > 0;
            }
            catch (Exception ex)
            {
                // A failure is logged and closes the dropdown rather than leaving the spinner
                // running.
                trackingService.TrackException(ex);
                IsAutocompleteLoading = false;
                ShouldShowAutocompleteResults = false;
            }
        }

        /// <summary>
        /// A hit that carries a product line opens that line's product list; any other hit opens
        /// the brand page. The search text is cleared only once the brand has loaded.
        /// </summary>
        private async Task SelectAutocompleteItem(SearchAutocompleteBrandCellViewModel brandCell)
        {
            var autocompleteBrand = brandCell?.AutocompleteBrand;
            if (autocompleteBrand == null)
            {
                return;
            }

            // Cancelled so that a query still pending cannot reopen the dropdown while the brand
            // is read.
            autocompleteLoadingCancellationTokenSource?.Cancel();
            ShouldShowAutocompleteResults = false;

            // Navigation needs the full Brand model, so it is read by id. A null answer shows the
            // data error popup and keeps the typed text.
            var brand = await brandService.GetBrand(autocompleteBrand.Id);
            if (brand == null)
            {
                DisplayDataErrorPopup();
                return;
            }

            SearchBarViewModel.ClearSearchText();

            // ProductLineId is nullable. A value means the hit names one of the brand's product
            // lines, which is rebuilt from the hit's id and name.
            if (autocompleteBrand.ProductLineId != null)
            {
                var parameter = new ProductListViewModelParameter
                {
                    ListType = ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts,
                    Brand = brand,
                    BrandProductLine = new BrandProductLine
                    {
                        Id = autocompleteBrand.ProductLineId.Value,
                        Name = autocompleteBrand.ProductLineName
                    }
                };

                await navigationService.Navigate<ProductListViewModel, ProductListViewModelParameter>(parameter);
            }
            else
            {
                await navigationService.Navigate<BrandDetailViewModel, Jalnotec.Commerce.API.Models.Brand>(brand);
            }
        }
    }
}
