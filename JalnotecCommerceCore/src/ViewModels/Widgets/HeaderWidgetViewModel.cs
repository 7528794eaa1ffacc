/*
 * Turns the widget's title and subtitle into localized texts for binding, filling them on
 * Initialize and again on each ReloadLocalization, so a language change updates the heading.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using MvvmCross.Navigation;

    /// <summary>
    /// A heading with an optional line under it, both from the widget's content.
    /// </summary>
    public class HeaderWidgetViewModel : WidgetViewModel
    {
        private HeaderWidget widget;
        private string title;
        private string subtitle;

        public HeaderWidgetViewModel(IMvxNavigationService navigationService, ITrackingService trackingService)
            : base(navigationService, trackingService)
        {
        }

        /// <summary>
        /// Hides the base Widget. The texts are read from it on Initialize.
        /// </summary>
        public new HeaderWidget Widget
        {
            get => this.widget;
            set
            {
                this.widget = value;
                base.Widget = value;
            }
        }

        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public string Subtitle
        {
            get => this.subtitle;
            set
            {
                this.subtitle = value;
                this.RaisePropertyChanged(() => this.Subtitle);
                // HasSubtitle is computed from Subtitle and has no setter, so it is raised here;
                // without it a bound visibility would not update.
                this.RaisePropertyChanged(() => this.HasSubtitle);
            }
        }

        /// <summary>
        /// An empty subtitle counts as missing, the same as null.
        /// </summary>
        public bool HasSubtitle => !string.IsNullOrEmpty(this.Subtitle);

        public override async Task Initialize()
        {
            await base.Initialize();
            this.UpdateDataSource();
        }

        public override void ReloadLocalization()
        {
            base.ReloadLocalization();
            // Rereads both texts from the widget so they follow a language change.
            this.UpdateDataSource();
        }

        private void UpdateDataSource()
        {
            // With no widget or no title, Title becomes an empty string, while Subtitle below
            // stays null; HasSubtitle treats null and empty alike.
            this.Title = this.Widget?.Title?.Localized() ?? string.Empty;
            this.Subtitle = this.Widget?.Subtitle?.Localized();
            // Loading ends once both texts are set.
            this.IsLoading = false;
        }
    }
}
