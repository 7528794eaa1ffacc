namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// A base class that houses 
    /// functionality that is common for all widgets
    /// It is derived from Mvx(Multiplateform MVVM framework) view model that implements 
    /// INotifyPropertyChanged
    /// </summary>
    public class WidgetViewModel : MvxViewModel
    {
        protected readonly IMvxNavigationService navigationService;
        protected readonly ITrackingService trackingService;
        
        /// <summary>
        /// Protected, so subclasses can change the flag without raising a change notification;
        /// setting IsLoading does notify the view.
        /// </summary>
        protected bool isLoading;
        private bool doesDataLoadingFailed;
        private string dataLoadingFailMessage;

        /// <summary>
        /// Gets or sets the page content type, who hosting the widget
        /// </summary>
        public virtual ContentType PageContentType { get; set; }
        
        /// <summary>
        /// Gets or sets the Widget model.
        /// </summary>
        public virtual Widget Widget { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether data loading should be forced.
        /// </summary>
        public bool ShouldForceLoadData { get; set; }

        public virtual bool IsLoading
        {
            get => this.isLoading;
            set
            {
                isLoading = value;
                this.RaisePropertyChanged(() => this.IsLoading);
            }
        }

        public bool DoesDataLoadingFailed
        {
            get => this.doesDataLoadingFailed;
            set
            {
                doesDataLoadingFailed = value;
                this.RaisePropertyChanged(() => this.DoesDataLoadingFailed);
            }
        }

        public string DataLoadingFailMessage
        {
            get => this.dataLoadingFailMessage;
            set
            {
                dataLoadingFailMessage = value;
                this.RaisePropertyChanged(() => this.DataLoadingFailMessage);
            }
        }

        public WidgetViewModel(IMvxNavigationService navigationService, ITrackingService trackingService)
        {
            this.navigationService = navigationService;
            this.trackingService = trackingService;
            // Every widget starts in the loading state, and nothing in this class clears it.
            this.IsLoading = true;
        }

        /// <summary>
        /// Reloads localization (if any)
        /// </summary>        
        public virtual void ReloadLocalization()
        {
        }
    }
}
