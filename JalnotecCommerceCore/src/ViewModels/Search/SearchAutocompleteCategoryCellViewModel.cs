using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;

namespace Jalnotec.Commerce.Core.ViewModels.Search
{
    /// <summary>
    /// Autocomplete row for a category. SearchViewModel reads AutocompleteCategory back when the
    /// row is selected.
    /// </summary>
    public class SearchAutocompleteCategoryCellViewModel : SearchAutocompleteBaseCellViewModel
    {
        private AutocompleteCategory autocompleteCategory;

        public AutocompleteCategory AutocompleteCategory
        {
            get => autocompleteCategory;
            set
            {
                autocompleteCategory = value;

                // A category with a subtitle (its parent) reads "<category> in <parent>", so two
                // categories with the same name can be told apart.
                if (!string.IsNullOrEmpty(value?.Subtitle))
                {
                    Title = string.Format(LocalizationConstants.Keyword.AutocompleteCategoryOrBrandCombinedTitle.Localized(), value.Title, value.Subtitle);
                }
                else
                {
                    Title = value?.Title;
                }

                RaisePropertyChanged(() => AutocompleteCategory);
            }
        }
    }
}
