namespace Jalnotec.Commerce.Core.ViewModels.Settings
{
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// One row of the language list: the language's name, a check mark on the current language,
    /// and dividers only between rows.
    /// </summary>
    public class LanguageCellViewModel : BaseCellViewModel
    {
        private Language language;
        private string name;
        private bool isSelected;
        private bool shouldShowTopDivider;
        private bool shouldShowBottomDivider;

        /// <summary>
        /// Setting the language also sets Name, from its description or, without one, its code.
        /// </summary>
        public Language Language
        {
            get => this.language;
            set
            {
                this.language = value;
                this.RaisePropertyChanged(() => this.Language);
                this.Name = string.IsNullOrEmpty(value?.Description) ? value?.LanguageCode : value.Description;
            }
        }

        public string Name
        {
            get => this.name;
            set
            {
                this.name = value;
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                this.isSelected = value;
                this.RaisePropertyChanged(() => this.IsSelected);
            }
        }

        public bool ShouldShowTopDivider
        {
            get => this.shouldShowTopDivider;
            set
            {
                this.shouldShowTopDivider = value;
                this.RaisePropertyChanged(() => this.ShouldShowTopDivider);
            }
        }

        public bool ShouldShowBottomDivider
        {
            get => this.shouldShowBottomDivider;
            set
            {
                this.shouldShowBottomDivider = value;
                this.RaisePropertyChanged(() => this.ShouldShowBottomDivider);
            }
        }
    }
}
