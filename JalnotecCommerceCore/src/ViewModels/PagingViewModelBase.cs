/*
 * Gives list screens page-by-page loading on top of ViewModelBase. A subclass fetches one page in
 * LoadMore and passes the items and pagination data to UpdateModelList. That call either replaces
 * ModelList on the first page or appends to it on later pages, then records the hit count and page
 * count. The command made by CreateModelAppearingCommand raises CurrentPage and calls LoadMore
 * when the last loaded item appears. It does so only while not loading and while pages remain. A
 * second generic class fixes the result type to DefaultResult.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using Xamarin.Essentials;

    public abstract class PagingViewModelBase<TParameter, TModel, TResult>
        : ViewModelBase<TParameter, TResult>
        where TParameter : class
        where TModel : class
        where TResult : class
    {
        /// <summary>
        /// Total page count from the most recent pagination data. ModelAppearing compares it with
        /// CurrentPage to decide whether another page exists. It stays 0 until SetNumberOfPages
        /// runs.
        /// </summary>
        protected int numberOfPages;

        public const int DefaultPageSize = 16;
        /// <summary>
        /// Page numbering starts at 1. UpdateModelList treats this page as a fresh list rather than
        /// an addition.
        /// </summary>
        protected const int DefaultFirstPage = 1;

        private bool showBottomLoadingSpinner;

        private int hitCount;

        private MvxObservableCollection<TModel> modelList;

        private List<TModel> addRangeModelList;

        private bool noSearchResultsFound;

        public PagingViewModelBase(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService, 
            ISettingsService settingsService)
            : base(
                websiteService,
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
        { }

        #region Properties

        /// <summary>
        /// Has no change notification, unlike the other properties. It is raised by ModelAppearing
        /// before LoadMore runs.
        /// </summary>
        protected int currentPage = DefaultFirstPage;
        
        public int CurrentPage
        {
            get => this.currentPage;

            set => this.currentPage = value;
        }

        public bool ShowBottomLoadingSpinner
        {
            get => this.showBottomLoadingSpinner;

            set
            {
                this.showBottomLoadingSpinner = value;
                this.RaisePropertyChanged(() => this.ShowBottomLoadingSpinner);
            }
        }

        public int HitCount
        {
            get => this.hitCount;

            set
            {
                this.hitCount = value;
                this.RaisePropertyChanged(() => this.HitCount);
            }
        }

        public MvxObservableCollection<TModel> ModelList
        {
            get => this.modelList;

            set
            {
                this.modelList = value;
                this.RaisePropertyChanged(() => this.ModelList);
            }
        }

        public List<TModel> AddRangeModelList
        {
            get => this.addRangeModelList;

            set
            {
                this.addRangeModelList = value;
                this.RaisePropertyChanged(() => this.AddRangeModelList);
            }
        }

        public virtual bool NoSearchResultsFound
        {
            get => this.noSearchResultsFound;

            set
            {
                // While offline the stored value is always false, even when true is assigned. An
                // empty result then never shows the no-results state.
                this.noSearchResultsFound = value && !this.IsOffline;
                this.RaisePropertyChanged(() => this.NoSearchResultsFound);
            }
        }

        #endregion

        protected abstract Task LoadMore();

        /// <summary>
        /// On a null or empty list the collection is reset to empty and the method returns early.
        /// It does not reach SetNumberOfPages, so HitCount and numberOfPages keep their earlier
        /// values.
        /// </summary>
        protected void UpdateModelList(IList<TModel> list, Pagination pagination)
        {
            if (list == null || list.Count == 0)
            {
                this.NoSearchResultsFound = true;
                this.CreateModelList(null);

                return;
            }

            this.NoSearchResultsFound = false;

            // A null ModelList also starts a new collection, so appending never runs against a
            // missing list.
            if (this.CurrentPage == DefaultFirstPage || this.ModelList == null)
            {
                this.CreateModelList(list);
            }
            else
            {
                this.AppendToModelList(list);
            }

            this.SetNumberOfPages(pagination);
        }

        /// <summary>
        /// Null pagination, or null fields inside it, set both counts to 0. With 0 pages,
        /// ModelAppearing never requests another page.
        /// </summary>
        protected void SetNumberOfPages(Pagination pagination)
        {
            this.HitCount = pagination?.TotalItemCount ?? 0;
            this.numberOfPages = pagination?.NumberOfPages ?? 0;
        }

        protected void CreateModelList(IList<TModel> initialList = null)
        {
            this.ModelList = initialList == null
                ? new MvxObservableCollection<TModel>()
                : new MvxObservableCollection<TModel>(initialList);
        }

        /// <summary>
        /// Keeps a copy of only the newest batch in AddRangeModelList and raises a notification for
        /// it, then adds the same items to ModelList.
        /// </summary>
        protected void AppendToModelList(IList<TModel> newList)
        {
            this.AddRangeModelList = new List<TModel>(newList);
            this.ModelList.AddRange(newList);
        }

        /// <summary>
        /// The command takes the item that has just appeared on screen. The list view is expected
        /// to run it for each visible item.
        /// </summary>
        protected MvxAsyncCommand<TModel> CreateModelAppearingCommand()
        {
            return new MvxAsyncCommand<TModel>(this.ModelAppearing);
        }

        /// <summary>
        /// Example: with numberOfPages 3 and CurrentPage 1, the last item appearing moves
        /// CurrentPage to 2 and calls LoadMore. If that page then goes through UpdateModelList, it
        /// is appended because CurrentPage is no longer 1.
        /// </summary>
        private async Task ModelAppearing(TModel model)
        {
            if (!this.IsLoading
                && this.ModelList != null
                && model == this.ModelList[System.Math.Max(this.ModelList.Count - 1, 0)]
                && this.CurrentPage < this.numberOfPages)
            {
                // CurrentPage is raised before LoadMore runs, so the subclass loads the page after
                // the one already shown.
                this.CurrentPage++;
                await this.LoadMore();
            }
        }

        /// <summary>
        /// Resets both the main loading flag and the bottom spinner. While IsLoading is set,
        /// ModelAppearing requests no further pages.
        /// </summary>
        protected void ClearLoadingSpinners()
        {
            this.IsLoading = false;
            this.ShowBottomLoadingSpinner = false;
        }
    }

    public abstract class PagingViewModelBase<TParameter, TModel>
        : PagingViewModelBase<TParameter, TModel, DefaultResult>
        where TParameter : class
        where TModel : class
    {
        protected PagingViewModelBase(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService, 
            ISettingsService settingsService)
            : base(
                websiteService,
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
        { }
    }
}
