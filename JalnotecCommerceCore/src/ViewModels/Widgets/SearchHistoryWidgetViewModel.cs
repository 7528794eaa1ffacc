/*
 * Shows a widget listing recent search queries and opens a product search when one is picked.
 * Initialize loads the list through UpdateDataSource. That method passes the widget's title and
 * item count to the history service and loads the stored queries; when none come back, it
 * substitutes a single text cell saying no history is available. ReloadLocalization refreshes only
 * that placeholder text.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Products;
    using Jalnotec.Commerce.Core.ViewModels.Search;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;
    using System.Threading.Tasks;

    public class SearchHistoryWidgetViewModel : WidgetViewModel
    {
        private readonly ISearchHistoryService searchHistoryService;
        private SearchHistoryWidget widget;
        private MvxAsyncCommand<object> selectSearchHistoryQueryCommand;
        private MvxObservableCollection<object> searchHistoryItems;

        public SearchHistoryWidget Widget
        {
            get => this.widget;
            set => widget = value;
        }

        /// <summary>
        /// Created once and reused. It wraps InitiateSearch, so the view can bind selection of any
        /// listed item, including the placeholder cell.
        /// </summary>
        public MvxAsyncCommand<object> SelectSearchHistoryQueryCommand
        {
            get
            {
                this.selectSearchHistoryQueryCommand = this.selectSearchHistoryQueryCommand
                                                       ?? new MvxAsyncCommand<object>(this.InitiateSearch);
                return this.selectSearchHistoryQueryCommand;
            }
        }

        /// <summary>
        /// Gets or sets list of SearchHistoryItems. Used in displaying items and should be 
        /// used instead of model values SearchHistoryWidget.SearchHistoryItems
        /// </summary>
        public MvxObservableCollection<object> SearchHistoryItems
        {
            get => this.searchHistoryItems;
            set
            {
                this.searchHistoryItems       = value;
                this.RaisePropertyChanged(() => this.SearchHistoryItems);
            }
        }
        
        /// <summary>
        /// Gets or sets the Title. Used in displaying Title and should be 
        /// used instead of model values SearchHistoryWidget.Title
        /// </summary>
        public string Title { get; set; }

        public SearchHistoryWidgetViewModel(IMvxNavigationService navigationService,
                                            ITrackingService trackingService,
                                            ISearchHistoryService searchHistoryService)
            : base(navigationService, trackingService)
        {
            this.searchHistoryService = searchHistoryService;
        }

        /// <summary>
        /// Does not call the base Initialize; loading the history is its only setup.
        /// </summary>
        public override async Task Initialize()
        {
            await this.UpdateDataSource();
        }

        public override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Only the placeholder cell is relocalized; real query strings are left as loaded.
            if (this.SearchHistoryItems != null)
            {
                foreach (var item in this.SearchHistoryItems)
                {
                    if (!(item is SimpleTextCellViewModel contentItemDetailCell))
                    {
                        continue;
                    }

                    contentItemDetailCell.Text = LocalizationConstants.Keyword.SearchNoHistoryAvailable.Localized();
                }
            }
        }

        /// <summary>
        /// Widget must be assigned before this runs for its title and item count to apply. With no
        /// widget, the service keeps its previous count and Title is not changed.
        /// </summary>
        public async Task UpdateDataSource()
        {
            if (this.Widget != null)
            {
                // The title is passed through localization, and a null outcome makes Title an
                // empty string.
                this.Title = this.Widget?.Title.Localized() ?? string.Empty;
                this.searchHistoryService.SearchQueryHistoryCount = this.Widget.ItemsCount;
            }

            // Because of ConfigureAwait(false), the assignment below and its PropertyChanged may
            // run off the calling thread.
            var result = await this.searchHistoryService.LoadSearchQueryHistory()
                                      .ConfigureAwait(false);

            var collection = new MvxObservableCollection<object>(result);
            // An empty result still yields a one-item list, so the view always has something to
            // display.
            if (collection.Count != 0)
            {
                this.SearchHistoryItems = collection;
            }
            else
            {
                this.SearchHistoryItems = new MvxObservableCollection<object>()
                {
                    new SimpleTextCellViewModel()
                    {
                       Text = LocalizationConstants.Keyword.SearchNoHistoryAvailable.Localized()
                    }
                };
            }
        }

        /// <summary>
        /// Non-string items, such as the placeholder cell, are ignored. A string opens the search
        /// screen with a product search for that query.
        /// </summary>
        private async Task InitiateSearch(object selectedItem)
        {
            if (selectedItem is string selectedSearchQuery)
            {
                var parameters = new ProductListViewModelParameter
                                 {
                                     ListType    = ProductListViewModelParameter.ProductListType.SearchProducts,
                                     SearchQuery = selectedSearchQuery
                                 };
                await this.navigationService.Navigate<ProductListViewModelParameter>(typeof(SearchViewModel), parameters);
            }
        }
    }
}
