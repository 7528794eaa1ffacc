/*
 * Turns a spacer widget's settings into a height and a background color for the view. Initialize
 * runs the base setup and then UpdateDataSource, which does nothing while Widget is unset.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using System.Drawing;
    using System.Globalization;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using MvvmCross.Navigation;

    public class SpacerWidgetViewModel : WidgetViewModel
    {
        private SpacerWidget widget;
        private int? height;
        private Color? backgroundColor;

        public SpacerWidgetViewModel(IMvxNavigationService navigationService, ITrackingService trackingService)
            : base(navigationService, trackingService)
        {
        }
        
        /// <summary>
        ///     Gets or sets the Widget model.
        /// </summary>
        public SpacerWidget Widget
        {
            get => this.widget;
            set => widget = value;
        }
        
        /// <summary>
        /// Bound spacer height. Once UpdateDataSource has run with a widget, it holds the widget's
        /// height or the fallback of 8.
        /// </summary>
        public int? Height
        {
            get => this.height;
            set
            {
                this.height = value;
                this.RaisePropertyChanged(() => this.Height);
            }
        }
        
        public Color? BackgroundColor
        {
            get => this.backgroundColor;
            set
            {
                this.backgroundColor = value;
                this.RaisePropertyChanged(() => this.BackgroundColor);
            }
        }
        
        public override async Task Initialize()
        {
            await base.Initialize();
            this.UpdateDataSource();
        }

        /// <summary>
        /// Update data source 
        /// Should be used after localization update or when any control property changed
        /// </summary>
        public void UpdateDataSource()
        {
            if (this.Widget == null)
            {
                return;
            }

            this.Height = this.Widget?.Height ?? 8;
            // An empty color string uses the app's spacer color. Otherwise the string is parsed as
            // bare hex digits (no "#") into a packed ARGB value. Eight digits set alpha, so
            // FFFF0000 is opaque red; six digits leave alpha 0, so FF0000 is fully transparent
            // red.
            if (string.IsNullOrEmpty(this.Widget?.BackgroundColor))
            {
                this.BackgroundColor = AppColors.SpacerBackgroundColor;
            }
            else
            {
                this.BackgroundColor = Color.FromArgb(int.Parse(this.Widget?.BackgroundColor,
                    NumberStyles.AllowHexSpecifier));
            }
        }
    }
}
