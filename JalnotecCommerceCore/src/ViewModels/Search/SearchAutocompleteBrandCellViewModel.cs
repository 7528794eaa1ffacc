using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;

namespace Jalnotec.Commerce.Core.ViewModels.Search
{
    /// <summary>
    /// Autocomplete row for a brand, or for one of the brand's product lines when the hit carries
    /// one. SearchViewModel reads AutocompleteBrand back when the row is selected.
    /// </summary>
    public class SearchAutocompleteBrandCellViewModel : SearchAutocompleteBaseCellViewModel
    {
        private AutocompleteBrand autocompleteBrand;

        public AutocompleteBrand AutocompleteBrand
        {
            get => autocompleteBrand;
            set
            {
                autocompleteBrand = value;

                // A product line hit reads "<product line> in <brand>"; a plain brand hit shows the
                // brand title alone.
                if (!string.IsNullOrEmpty(value?.ProductLineName))
                {
                    Title = string.Format(LocalizationConstants.Keyword.AutocompleteCategoryOrBrandCombinedTitle.Localized(), value.ProductLineName, value.Title);
                }
                else
                {
                    Title = value?.Title;
                }

                RaisePropertyChanged(() => AutocompleteBrand);
            }
        }
    }
}
