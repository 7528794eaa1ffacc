/*
 * Holds the bindable texts and image paths of a brand's general-information cell, plus the command
 * behind its shop-all button. Each setter stores the value and then raises a change notification,
 * so a bound view updates as soon as the code that fills the cell assigns it. The class contains
 * no logic of its own: the values and the command are all supplied from outside.
 */
using MvvmCross.Commands;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    public class BrandDetailGeneralInfoViewModel : BaseCellViewModel
    {
        private string logoImagePath;
        private string description;
        private string featuredImagePath;
        private string featuredText;
        private string shopAllButtonTitle;

        public string LogoImagePath
        {
            get => logoImagePath;
            set
            {
                logoImagePath = value;
                RaisePropertyChanged(() => LogoImagePath);
            }
        }
        public string Description
        {
            get => description;
            set
            {
                description = value;
                RaisePropertyChanged(() => Description);
            }
        }
        public string FeaturedImagePath
        {
            get => featuredImagePath;
            set
            {
                featuredImagePath = value;
                RaisePropertyChanged(() => FeaturedImagePath);
            }
        }
        public string FeaturedText
        {
            get => featuredText;
            set
            {
                featuredText = value;
                RaisePropertyChanged(() => FeaturedText);
            }
        }
        public string ShopAllButtonTitle
        {
            get => shopAllButtonTitle;
            set
            {
                shopAllButtonTitle = value;
                RaisePropertyChanged(() => ShopAllButtonTitle);
            }
        }
        /// <summary>
        /// Has no default, so it stays null until assigned, and the cell's button does nothing
        /// until then.
        /// </summary>
        public MvxAsyncCommand ShopAllCommand { get; set; }
    }
}
