/*
 * Base for filter screens that keep a list of selected filter value ids and rebuild the displayed
 * Filters from that list. Initialize sets localized title and button captions, then calls the
 * subclass's LoadFilters. Every later selection change or clear edits the id list and calls
 * LoadFilters again, so LoadFilters must read AllSelectedFilterValueIds to show the current
 * choice. Unless overridden, Save only closes the screen through the navigation service.
 * FilterValueViewModelCollection and FilterValueViewModel are plain data holders for one facet
 * group and for one value.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Empty class. Inside FilterBaseViewModel the generic type parameter of the same name hides
    /// it, so this class is not the type used there.
    /// </summary>
    public class FilterParameter
    {
    }

    /// <summary>
    /// Derived classes must supply LoadFilters and may override Save, Clear, SelectFilter and
    /// AllSelectedFilterValueIds.
    /// </summary>
    public abstract class FilterBaseViewModel<FilterParameter> : ViewModelBase<FilterParameter>
        where FilterParameter : class
    {
        private MvxObservableCollection<FilterValueViewModelCollection> filters;
        private MvxCommand clearCommand;
        private MvxCommand saveCommand;

        private List<string> allSelectedFilterValueIds;
        private bool noFacetsFound;
        private string noFacetsFoundInfoText;
        private string resetButtonText;
        private string doneButtonText;

        public MvxObservableCollection<FilterValueViewModelCollection> Filters
        {
            get => this.filters;
            set
            {
                this.filters = value;
                this.RaisePropertyChanged(() => this.Filters);
            }
        }

        public virtual List<string> AllSelectedFilterValueIds
        {
            get
            {
                // Created on first read, so callers never get null even after null is assigned.
                // This lazy creation raises no notification.
                this.allSelectedFilterValueIds = this.allSelectedFilterValueIds ?? new List<string>();
                return this.allSelectedFilterValueIds;
            }
            set
            {
                this.allSelectedFilterValueIds = value;
                this.RaisePropertyChanged(() => this.AllSelectedFilterValueIds);
            }
        }

        public bool NoFacetsFound
        {
            get => this.noFacetsFound;
            set
            {
                this.noFacetsFound = value;
                this.RaisePropertyChanged(() => this.NoFacetsFound);
            }
        }

        public string NoFacetsFoundInfoText
        {
            get => this.noFacetsFoundInfoText;
            set
            {
                this.noFacetsFoundInfoText = value;
                this.RaisePropertyChanged(() => this.NoFacetsFoundInfoText);
            }
        }

        public string ResetButtonText
        {
            get => this.resetButtonText;
            set
            {
                this.resetButtonText = value;
                this.RaisePropertyChanged(() => this.ResetButtonText);
            }
        }

        public string DoneButtonText
        {
            get => this.doneButtonText;
            set
            {
                this.doneButtonText = value;
                this.RaisePropertyChanged(() => this.DoneButtonText);
            }
        }

        protected FilterBaseViewModel(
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
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }

        public override async Task Initialize()
        {
            // Base initialisation runs first, before the captions are set and the filters are
            // loaded.
            await base.Initialize();
            this.Title = LocalizationConstants.Keyword.Filter.Localized();
            this.ResetButtonText = LocalizationConstants.Keyword.Reset.Localized();
            this.DoneButtonText = LocalizationConstants.Keyword.Done.Localized();

            await this.LoadFilters();
        }

        protected abstract Task LoadFilters();

        protected virtual void Save()
        {
            this.navigationService.Close(this);
        }

        public virtual async Task SelectFilter(FilterValueViewModel filterValue)
        {
            if (filterValue.IsSelected)
            {
                // Assumes the caller has already flipped IsSelected. Ids are not de-duplicated:
                // selecting id "red" twice without deselecting it leaves two entries.
                this.AllSelectedFilterValueIds.Add(filterValue.Id);
            }
            else
            {
                // RemoveAll drops every copy, so a single deselection also clears any duplicates.
                this.AllSelectedFilterValueIds.RemoveAll(u => u == filterValue.Id);
            }

            // Filters are rebuilt after every change so that the list reflects the new selection.
            await this.LoadFilters();
        }

        public MvxCommand ClearCommand
        {
            get
            {
                // Created once on first access and reused afterwards, so bindings always see the
                // same command object.
                this.clearCommand = this.clearCommand ?? new MvxCommand(this.Clear);
                return this.clearCommand;
            }
        }

        /// <summary>
        /// Declared async void to fit MvxCommand's parameterless Action, so the command returns to
        /// its caller before LoadFilters completes.
        /// </summary>
        protected virtual async void Clear()
        {
            this.AllSelectedFilterValueIds.Clear();
            await this.LoadFilters();
        }

        public MvxCommand SaveCommand
        {
            get
            {
                this.saveCommand = this.saveCommand ?? new MvxCommand(this.Save);
                return this.saveCommand;
            }
        }
    }

    public class FilterValueViewModelCollection
    {
        public const int ItemsPerRow = 2;
        public const int CollapsedRows = 3;

        public string Title { get; set; }

        public List<FilterValueViewModel> Values { get; set; }

        /// <summary>
        /// Plain flag set by whoever builds the collection, because nothing here computes it.
        /// </summary>
        public bool ExpandCollapseButtonVisible { get; set; }

        /// <summary>
        /// Computed on each read. Values must be set, because Any throws on a null list, and an
        /// empty list gives false.
        /// </summary>
        public bool AnyFiltersSelected => this.Values.Any(x => x.IsSelected);
    }

    public class FilterValueViewModel
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public bool IsSelected { get; set; }

        public FacetType FacetType { get; set; }
    }
}
