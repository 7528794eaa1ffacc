using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    /// <summary>
    /// One index section of the brand list: a heading letter and the brands filed under it.
    /// </summary>
    public class BrandListSectionViewModel : MvxViewModel
    {
        private string title;
        private MvxObservableCollection<Jalnotec.Commerce.API.Models.Brand> brands;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public MvxObservableCollection<Jalnotec.Commerce.API.Models.Brand> Brands
        {
            get => brands;
            set
            {
                brands = value;
                RaisePropertyChanged(() => Brands);
            }
        }
    }
}
