/*
 * Bindable state for a cell that shows an error message with an image, an image tint and a
 * background colour. Every setter raises PropertyChanged, and nothing here validates or formats
 * the values.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Drawing;

    public class DefaultErrorMessageCellViewModel : BaseCellViewModel
    {
        private string errorMessage;
        private string imagePath;
        /// <summary>
        /// System.Drawing.Color is a struct, so both colours start as default(Color), the empty
        /// colour, until they are assigned. ErrorMessage and ImagePath start as null.
        /// </summary>
        private Color tintColor;
        private Color backgroundColor;

        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                this.errorMessage = value;
                this.RaisePropertyChanged(() => this.ErrorMessage);
            }
        }

        public string ImagePath
        {
            get => this.imagePath;
            set
            {
                this.imagePath = value;
                this.RaisePropertyChanged(() => this.ImagePath);
            }
        }

        public Color TintColor
        {
            get => this.tintColor;
            set
            {
                this.tintColor = value;
                this.RaisePropertyChanged(() => this.TintColor);
            }
        }

        public Color BackgroundColor
        {
            get => this.backgroundColor;
            set
            {
                this.backgroundColor = value;
                this.RaisePropertyChanged(() => this.BackgroundColor);
            }
        }
    }
}
