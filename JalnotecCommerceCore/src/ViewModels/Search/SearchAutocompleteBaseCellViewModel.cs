namespace Jalnotec.Commerce.Core.ViewModels.Search
{
    /// <summary>
    /// Shared base for the brand and category rows of the search autocomplete list. The row shows
    /// Title and highlights the typed text inside it.
    /// </summary>
    public class SearchAutocompleteBaseCellViewModel : BaseCellViewModel
    {
        private string title;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
    }
}
