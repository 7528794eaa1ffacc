/*
 * Lists the user's quotes or job quotes, switches between them with a two-option radio control,
 * and sends a tapped item to the matching details screen. Initialize builds the search bar and
 * radio view models and reads quote settings and the session. It then loads page one, because the
 * JobQuoteEnabled and IsSalesPerson flags are copied into every item view model during conversion.
 * ReloadQuote resets to page one, and LoadQuote fetches from the quote or job quote service
 * depending on IsActiveJob, then updates the inherited list and the search bar's hint. The filter
 * screen edits the same QuoteParameters instance that later requests use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
  public class QuoteViewModel : PagingViewModelBase<DefaultParameter, QuoteItemViewModel>
  {
    private readonly ILocatorService locatorService;
    private readonly INavigationState navigationState;
    private readonly IQuoteService quoteService;
    private readonly IJobQuoteService jobQuoteService;
    private readonly ISessionService sessionService;

    /// <summary>
    /// Built once in the constructor, so it exists before any view binds to it.
    /// </summary>
    public MvxAsyncCommand<QuoteItemViewModel > QuoteAppearingCommand { get; private set; }

    // Properties
    private QuoteQueryParameters quoteParameters;
    /// <summary>
    /// The instance is created once, with the default page size and a "saleslist" expansion. Every
    /// read then stamps the current page onto it. After ReloadQuote sets CurrentPage to 1, the next
    /// GetQuotes call therefore asks for page 1. Filter edits made on this same object carry into
    /// every later request.
    /// </summary>
    public QuoteQueryParameters QuoteParameters
    {
      get
      {
        quoteParameters = quoteParameters ?? new QuoteQueryParameters
                          {
                            PageSize = DefaultPageSize,
                            Expand = new List<string> { "saleslist" }
                          };
        quoteParameters.Page = CurrentPage;
        return quoteParameters;
      }
      set { quoteParameters = value; }
    }

    private bool isActiveJob;
    public bool IsActiveJob
    {
      get { return isActiveJob; }
      // The field is assigned before the reload so that LoadQuote fetches for the new mode. The
      // title set here does not reach the search bar; only ReloadLocalization copies it there.
      set
      {
        isActiveJob = value;
        Title = isActiveJob
          ? LocalizationConstants.Keyword.MyJobQuotes.Localized()
          : LocalizationConstants.Keyword.MyQuotes.Localized();
        // Started without awaiting: the setter returns at the reload's first await, and the load
        // carries on afterwards.
        ReloadQuote();
        RaisePropertyChanged(() => IsActiveJob);
      }
    }

    private bool jobQuoteEnabled;
    public bool JobQuoteEnabled
    {
      get { return jobQuoteEnabled; }
      set
      {
        jobQuoteEnabled = value;
        RaisePropertyChanged(() => JobQuoteEnabled);
      }
    }

    private bool isSalesPerson;
    public bool IsSalesPerson
    {
      get { return isSalesPerson; }
      set
      {
        isSalesPerson = value;
        RaisePropertyChanged(() => IsSalesPerson);
      }
    }

    private string notFoundInfoText;
    public string NotFoundInfoText
    {
      get { return notFoundInfoText; }
      set
      {
        notFoundInfoText = value;
        RaisePropertyChanged(() => NotFoundInfoText);
      }
    }

    private MvxCommand<QuoteItemViewModel> selectQuoteCommand;
    public MvxCommand<QuoteItemViewModel> SelectQuoteCommand
    {
      get
      {
        selectQuoteCommand = selectQuoteCommand ?? new MvxCommand<QuoteItemViewModel>(SelectQuote);
        return selectQuoteCommand;
      }
    }

    protected override string ScreenName => AnalyticsConstants.ScreenNameQuotes;

    // Search Bar
    private SearchBarViewModel searchBarViewModel;
    public SearchBarViewModel SearchBarViewModel
    {
      get { return searchBarViewModel; }
      set
      {
        searchBarViewModel = value;
        RaisePropertyChanged(() => SearchBarViewModel);
      }
    }

    private bool filteringEnabled;
    /// <summary>
    /// A value set while no search bar exists is kept only in the field. The search bar picks up
    /// FilteringEnabled only from later assignments.
    /// </summary>
    public virtual bool FilteringEnabled
    {
      get
      {
        return filteringEnabled;
      }
      set
      {
        filteringEnabled = value;
        if (SearchBarViewModel != null)
        {
          SearchBarViewModel.FilteringEnabled = value;
        }
      }
    }

    private bool hasFiltered;
    /// <summary>
    /// Drives the filter badge on the search bar. VerifyFiltered recomputes it after each filter
    /// change.
    /// </summary>
    protected virtual bool HasFiltered
    {
      get
      {
        return hasFiltered;
      }
      set
      {
        hasFiltered = value;
        if (SearchBarViewModel != null)
        {
          SearchBarViewModel.ShowBadge = hasFiltered;
        }
      }
    }

    private MvxCommand selectFilterCommand;
    /// <summary>
    /// Created lazily on first read and reused afterwards, so the search bar and any view share one
    /// command.
    /// </summary>
    public MvxCommand SelectFilterCommand => selectFilterCommand = selectFilterCommand ?? new MvxCommand(SelectFilter);

    public string MyWebsitePath { get; set; }

    /// <summary>
    /// Exposes whichever path ReloadQuote last chose for the current mode.
    /// </summary>
    protected override string WebsitePath => MyWebsitePath;

    private RadioOptionsCellViewModel actionsViewModel;
    public RadioOptionsCellViewModel ActionsViewModel
    {
      get { return actionsViewModel; }
      set
      {
        actionsViewModel = value;
        RaisePropertyChanged(() => ActionsViewModel);
      }
    }

    public string PendingText => LocalizationConstants.Keyword.Pending.Localized();

    public string ActiveJobsText => LocalizationConstants.Keyword.ActiveJobs.Localized();

    public QuoteViewModel(IWebsiteService websiteService,
                          IAppConfigurationService appConfigurationService,
                          ITrackingService trackingService,
                          IClientService clientService,
                          IDeviceService deviceService,
                          INetworkService networkService,
                          IPlatformService platformService,
                          IMvxNavigationService navigationService,
                          ILocatorService locatorService,
                          INavigationState navigationState,
                          ICartLineService cartLineService,
                          ILocalStorageService localStorageService,
                          ISettingsService settingsService,
                          ISessionService sessionService,
                          IQuoteService quoteService,
                          IJobQuoteService jobQuoteService) : base(websiteService,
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
      this.locatorService = locatorService;
      this.navigationState = navigationState;
      this.sessionService = sessionService;
      this.quoteService = quoteService;
      this.jobQuoteService = jobQuoteService;
      QuoteAppearingCommand = CreateModelAppearingCommand();
    }
    /// <summary>
    /// The order matters. The search bar and radio view models come first so that the HasFiltered
    /// and FilteringEnabled setters reach them. The flags are read before ReloadQuote so that each
    /// converted item gets them.
    /// </summary>
    public override async Task Initialize()
    {
      IsLoading = true;
      HasOverflowMenu = true;
      SetupSearchBarViewModel();
      SettupQuoteActionsViewModel();
      HasFiltered = false;

      var quoteSettings = await websiteService.GetQuoteSettingAsync();
      // A null settings result or null session leaves the flag false.
      JobQuoteEnabled = quoteSettings != null && quoteSettings.JobQuoteEnabled;
      var session = await sessionService.GetCurrentSession();
      IsSalesPerson = session != null && session.IsSalesPerson;

      ReloadLocalization();
      await ReloadQuote();

      // The offline message is shown only when nothing was ever loaded and the device is offline.
      if (ModelList == null && IsOffline)
      {
        ShowOfflineMessage = true;
      }
    }

    public override async void ViewAppearing()
    {
      base.ViewAppearing();
      trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
      // A flag stored under QuoteShouldReloadKey asks for one reload on return to this screen. The
      // key is removed whether the flag was true or false, so it takes effect at most once.
      if (navigationState.TryGetValue(CoreConstants.QuoteShouldReloadKey, out object shouldReloadQuote))
      {
        // The stored value must be a bool; any other type makes this cast throw.
        if ((bool)shouldReloadQuote)
        {
          await ReloadQuote();
        }

        navigationState.Remove(CoreConstants.QuoteShouldReloadKey);
      }
    }

    protected override async void ReloadLocalization()
    {
      base.ReloadLocalization();
      // Uses the field directly; the text matches what the IsActiveJob setter produces.
      Title = isActiveJob ? LocalizationConstants.Keyword.MyJobQuotes.Localized() : LocalizationConstants.Keyword.MyQuotes.Localized();
      if (SearchBarViewModel != null)
      {
        SearchBarViewModel.Title = Title;
      }

      // Each mode looks up its own site message key and passes a default text. After
      // ConfigureAwait(false), this assignment may run off the calling context.
      NotFoundInfoText = IsActiveJob ? await websiteService.GetSiteMessage(SiteMessageConstants.JobQuoteNotFoundMessage, SiteMessageConstants.DefaultNoJobQuotesFoundMessage).ConfigureAwait(false) 
        : await websiteService.GetSiteMessage(SiteMessageConstants.QuoteNotFoundMessage, SiteMessageConstants.DefaultNoQuotesFoundMessage).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads whatever page CurrentPage names when this runs; QuoteParameters reads it at call time.
    /// </summary>
    protected override async Task LoadMore()
    {
      await LoadQuote();
    }

    private async Task ReloadQuote()
    {
      // The list may still be null before the first load, hence the null check.
      ModelList?.Clear();
      CurrentPage = 1;
      if (IsActiveJob)
      {
        // Each mode sets both the website path and the not-found text before loading. This keeps
        // the menu link and the empty-state text in step with the list.
        MyWebsitePath = "redirectto/RfqMyJobQuotesPage";
        NotFoundInfoText = await websiteService
          .GetSiteMessage(SiteMessageConstants.JobQuoteNotFoundMessage,
                          SiteMessageConstants.DefaultNoJobQuotesFoundMessage).ConfigureAwait(false);
      }
      else
      {
        MyWebsitePath = "redirectto/RfqMyQuotesPage";
        NotFoundInfoText = await websiteService
          .GetSiteMessage(SiteMessageConstants.QuoteNotFoundMessage,
                          SiteMessageConstants.DefaultNoQuotesFoundMessage).ConfigureAwait(false);
      }
      await LoadQuote();
    }

    private async Task LoadQuote()
    {
      // Page one shows the full loading state and clears the no-results flag. Later pages show
      // only the bottom spinner.
      if (CurrentPage == 1)
      {
        IsLoading = true;
        NoSearchResultsFound = false;
      }
      else
      {
        ShowBottomLoadingSpinner = true;
      }

      try
      {
        List<QuoteItemViewModel> viewModels = null;
        if (IsActiveJob)
        {
          // Job quotes are fetched without paging parameters. The result is wrapped as a single
          // page; for example, 7 job quotes give TotalItemCount 7 and NumberOfPages 1.
          var result = await jobQuoteService.GetJobQuotes();
          if (result?.JobQuotes != null)
          {
            viewModels = await ConvertToViewModels(result.JobQuotes);
            UpdateModelList(viewModels,
                            new Pagination {TotalItemCount = result.JobQuotes.Count, NumberOfPages = 1});
            FilteringEnabled = true;
          }
        }
        else
        {
          // Quotes are fetched with QuoteParameters, so the page and any active filters apply.
          var result = await quoteService.GetQuotes(QuoteParameters);
          if (result?.Quotes != null)
          {
            viewModels = await ConvertToViewModels(result.Quotes);
            UpdateModelList(viewModels, result.Pagination);
            FilteringEnabled = true;
          }
        }

        // Conversion always returns a list, so null here means the service gave no result or no
        // list. An empty list is not null and shows no popup.
        if (viewModels == null)
        {
          DisplayDataErrorPopup();
          // On page one, a failed load disables filtering and marks no results. Later pages keep
          // what is already shown.
          if (CurrentPage == 1)
          {
            FilteringEnabled = false;
            NoSearchResultsFound = true;
            ShowOfflineMessage = IsOffline;
          }
        }
      }
      catch (Exception ex)
      {
        // An exception leaves NoSearchResultsFound unchanged and only reports the error.
        trackingService.TrackException(ex);
        DisplayDataErrorPopup();
      }
      finally
      {
        // Runs on success, failure and exception, so spinners never stay visible.
        ClearLoadingSpinners();
        IsLoading = false;
        if (SearchBarViewModel != null)
        {
          SearchBarViewModel.SortingEnabled = !NoSearchResultsFound;
          // Zero and one take the singular word and larger counts the plural. For example,
          // HitCount 1 reads "1" plus the singular Quote text, and 5 reads "5" plus the plural
          // Quotes text.
          var searchHint = IsActiveJob ? $"{HitCount} {(HitCount <= 1 ? LocalizationConstants.Keyword.JobQuote.Localized() : LocalizationConstants.Keyword.JobQuotes.Localized())}" : $"{HitCount} {(HitCount <= 1 ? LocalizationConstants.Keyword.Quote.Localized() : LocalizationConstants.Keyword.Quotes.Localized())}";
          // With no results, sorting is disabled and the hint is blank.
          SearchBarViewModel.SearchHint = NoSearchResultsFound ? string.Empty : searchHint;
        }
      }
    }

    /// <summary>
    /// Keeps the source order and drops any item whose view model could not be constructed.
    /// </summary>
    private async Task<List<QuoteItemViewModel>> ConvertToViewModels(IList<QuoteDto> dataSource)
    {
      var viewModels = new List<QuoteItemViewModel>();
      foreach (var item in dataSource)
      {
        var viewModel = await ConvertToViewModel(item);
        if (viewModel != null)
        {
          viewModels.Add(viewModel);
        }
      }
      return viewModels;
    }

    private async Task<QuoteItemViewModel> ConvertToViewModel(QuoteDto item)
    {
      // A null from the locator is returned as is and skipped by the caller.
      var viewModel = locatorService.Construct<QuoteItemViewModel>();
      if (viewModel != null)
      {
        // Flags are set before Prepare so the item sees them when it processes the quote.
        viewModel.JobQuoteEnabled = JobQuoteEnabled;
        viewModel.IsSalesPerson = IsSalesPerson;
        viewModel.Prepare(item);
      }

      return viewModel;
    }

    private async Task<List<QuoteItemViewModel>> ConvertToViewModels(IList<JobQuoteDto> dataSource)
    {
      var viewModels = new List<QuoteItemViewModel>();
      foreach (var item in dataSource)
      {
        var viewModel = await ConvertToViewModel(item);
        if (viewModel != null)
        {
          viewModels.Add(viewModel);
        }
      }
      return viewModels;
    }

    private async Task<QuoteItemViewModel> ConvertToViewModel(JobQuoteDto item)
    {
      // Mirrors the quote conversion, but fills the item from a job quote.
      var viewModel = locatorService.Construct<QuoteItemViewModel>();
      if (viewModel != null)
      {
        viewModel.JobQuoteEnabled = JobQuoteEnabled;
        viewModel.IsSalesPerson = IsSalesPerson;
        viewModel.ConvertFromJobQuote(item);
      }

      return viewModel;
    }

    /// <summary>
    /// The search bar starts with filtering and sorting off, no sort command and an empty hint.
    /// LoadQuote turns these on once data arrives.
    /// </summary>
    protected virtual void SetupSearchBarViewModel()
    {
      SearchBarViewModel = new SearchBarViewModel
      {
        FilterCommand = SelectFilterCommand,
        OverflowCommand = OverflowMenuCommand,
        SortCommand = null,
        FilteringEnabled = false,
        SortingEnabled = false,
        SearchHint = string.Empty
      };
    }

    private void SettupQuoteActionsViewModel()
    {
      // Option 0 (pending) starts on, matching IsActiveJob's initial false. Option 1 selects
      // active jobs.
      ActionsViewModel = new RadioOptionsCellViewModel
      {
        FirstOption = new OptionViewModel
        {
          IsOn = true,
          OptionId = 0,
          OptionName = LocalizationConstants.Keyword.Pending.Localized()
        },
        SecondOption = new OptionViewModel
        {
          IsOn = false,
          OptionId = 1,
          OptionName = LocalizationConstants.Keyword.ActiveJobs.Localized()
        },
        HasAction = true,
        ActionLink = new MvxCommand(ChangeQuoteActions)
      };
    }

    protected override IToolMenu GetOverflowToolMenu()
    {
      var toolMenu = base.GetOverflowToolMenu();
      // Replaces whatever items the base menu had with a single view-on-website entry.
      toolMenu.Items = new List<IToolMenuItem>
      {
        new ToolMenuItem
        {
          Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
          Action = ViewOnWebsite
        }
      };
      return toolMenu;
    }

    /// <summary>
    /// The mode follows the second option's state after the switch. Assigning IsActiveJob then
    /// triggers the reload.
    /// </summary>
    private void ChangeQuoteActions()
    {
      ActionsViewModel.SwitchOption();
      IsActiveJob = (ActionsViewModel?.SecondOption?.IsOn).Value;
    }

    /// <summary>
    /// Routing precedence works as follows. A job quote opens job quote details. Otherwise a
    /// salesperson always gets the requested screen, even when Quote is null. Anyone else gets the
    /// proposed screen when the status equals Proposed, ignoring case, and the general details
    /// screen otherwise. A null item opens nothing for a non-salesperson.
    /// </summary>
    public void SelectQuote(QuoteItemViewModel itemViewModel)
    {
      if (itemViewModel?.JobQuote != null)
      {
        navigationService.Navigate<JobQuoteDetailsViewModel, JobQuoteDto>(itemViewModel?.JobQuote);
      }
      else
      {
        if (IsSalesPerson)
        {
          navigationService.Navigate<QuoteDetailsRequestedViewModel, QuoteDto>(itemViewModel?.Quote);
          return;
        }
        if (itemViewModel?.Quote != null)
        {
          if (itemViewModel.Quote.Status.Equals(QuoteStatus.Proposed.ToString(), StringComparison.OrdinalIgnoreCase))
          {
            navigationService.Navigate<QuoteDetailsProposedViewModel, QuoteDto>(itemViewModel?.Quote);
          }
          else
          {
            navigationService.Navigate<QuoteDetailsViewModel, QuoteDto>(itemViewModel?.Quote);
          }
        }
      }
    }
    
    private async void SelectFilter()
    {
      // The filter screen receives the same parameters object, so its edits apply directly to
      // later requests.
      var parameter = new QuoteFilterParameter { QuoteParameters = QuoteParameters };
      var resParameter = await navigationService.Navigate<QuoteFilterViewModel, QuoteFilterParameter, QuoteFilterParameter>(parameter);

      // The filter screen has closed by now, so a close handler attached here would only reload
      // on the next close, alongside that visit's own reload.
      navigationService.AfterClose -= UpdateFiltersHandler;
      // A non-null result reloads right away.
      if (resParameter != null)
      {
        await ReloadQuote();
        VerifyFiltered();
      }
    }

    /// <summary>
    /// Any non-empty text field, non-empty list or set date counts as filtered. For example, only
    /// ToDate set gives true, and all fields blank hides the badge.
    /// </summary>
    private void VerifyFiltered()
    {
      HasFiltered =
        !string.IsNullOrEmpty(QuoteParameters.QuoteNumber) ||
        !string.IsNullOrEmpty(QuoteParameters.CustomerId) ||
        !string.IsNullOrEmpty(QuoteParameters.UserId) ||
        !string.IsNullOrEmpty(QuoteParameters.SalesRepNumber) ||
        QuoteParameters.Statuses != null && QuoteParameters.Statuses.Count > 0 ||
        QuoteParameters.Types != null && QuoteParameters.Types.Count > 0 ||
        QuoteParameters.FromDate.HasValue ||
        QuoteParameters.ToDate.HasValue ||
        QuoteParameters.ExpireFromDate.HasValue ||
        QuoteParameters.ExpireToDate.HasValue;
    }

    /// <summary>
    /// Reacts only when the filter screen closes. It detaches itself first so it runs once per
    /// attachment, then reloads and recomputes the badge.
    /// </summary>
    private async void UpdateFiltersHandler(object sender, IMvxNavigateEventArgs args)
    {
      if (args.ViewModel is QuoteFilterViewModel)
      {
        navigationService.AfterClose -= UpdateFiltersHandler;
        await ReloadQuote();
        VerifyFiltered();
      }
    }
  }
}
