/*
 * Holds the bindable state of a search results screen: counts, search terms, suggestion texts,
 * filter and sort flags, and the commands a view binds to. Each setter stores its value and raises
 * change notifications. Where a text is computed from other properties, it also notifies that text
 * so the view re-reads it. Setting a suggestion term or the filter count also updates its matching
 * visibility flag. The class contains no search logic, and its commands come from whatever code
 * owns the view model.
 */
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Search
{
    /// <summary>
    /// The parameterless constructor leaves every command null until an owner assigns one.
    /// </summary>
    public class SearchResultsViewModel : MvxViewModel
    {
        //ctor
        public SearchResultsViewModel() { }

        //properties
        public string SearchResultsText => string.Format(
            LocalizationConstants.Keyword.ResultsFor.Localized(), ResultsCount, CurrentSearchTerm);

        /// <summary>
        /// SearchResultsText is computed on each read from ResultsCount and CurrentSearchTerm, so
        /// this setter notifies it too; for example, 12 and "boots" become the first and second
        /// format arguments of the ResultsFor string.
        /// </summary>
        public int ResultsCount
        {
            get { return resultsCount; }
            set
            {
                resultsCount = value;
                RaisePropertyChanged(() => ResultsCount);
                RaisePropertyChanged(() => SearchResultsText);
            }
        }

        /// <summary>
        /// Same pairing as ResultsCount: a bound view refreshes the results text only because this
        /// setter also notifies SearchResultsText.
        /// </summary>
        public string CurrentSearchTerm
        {
            get { return currentSearchTerm; }
            set
            {
                currentSearchTerm = value;
                RaisePropertyChanged(() => CurrentSearchTerm);
                RaisePropertyChanged(() => SearchResultsText);
            }
        }

        public string SearchOriginalWordText => string.Format(
            LocalizationConstants.Keyword.SearchInsteadFor.Localized(), OriginalSearchTerm);

        /// <summary>
        /// Besides notifying the derived SearchInsteadFor text, the setter drives the visibility
        /// flag: null or empty hides the suggestion, and any other value shows it.
        /// </summary>
        public string OriginalSearchTerm
        {
            get { return originalSearchTerm; }
            set
            {
                originalSearchTerm = value;
                RaisePropertyChanged(() => OriginalSearchTerm);
                RaisePropertyChanged(() => SearchOriginalWordText);
                OriginalSearchSuggestionIsShown = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// Can also be set directly, but the next OriginalSearchTerm assignment overwrites it.
        /// </summary>
        public bool OriginalSearchSuggestionIsShown
        {
            get { return originalSearchSuggestionIsShown; }
            set
            {
                originalSearchSuggestionIsShown = value;
                RaisePropertyChanged(() => OriginalSearchSuggestionIsShown);
            }
        }

        /// <summary>
        /// Supplied by the owner and null until then; the notification lets a bound control pick up
        /// each new instance.
        /// </summary>
        public MvxAsyncCommand SearchOriginalSuggestionCommand
        {
            get
            {
                return searchOriginalSuggestionCommand;
            }

            set
            {
                searchOriginalSuggestionCommand = value;
                RaisePropertyChanged(() => SearchOriginalSuggestionCommand);
            }
        }

        public string DidYouMeanText => string.Format(LocalizationConstants.Keyword.DidYouMean.Localized(), SuggestedSearchTerm);

        public bool SuggestedSearchTermIsShown
        {
            get { return suggestedSearchTermIsShown; }
            set
            {
                suggestedSearchTermIsShown = value;
                RaisePropertyChanged(() => SuggestedSearchTermIsShown);
            }
        }

        /// <summary>
        /// Mirrors OriginalSearchTerm: it notifies DidYouMeanText and sets
        /// SuggestedSearchTermIsShown to false for null or empty and to true otherwise.
        /// </summary>
        public string SuggestedSearchTerm
        {
            get { return suggestedSearchTerm; }
            set
            {
                suggestedSearchTerm = value;
                RaisePropertyChanged(() => SuggestedSearchTerm);
                RaisePropertyChanged(() => DidYouMeanText);
                SuggestedSearchTermIsShown = !string.IsNullOrEmpty(value);
            }
        }

        public MvxAsyncCommand SearchSuggestedTermCommand
        {
            get
            {
                return searchSuggestedTermCommand;
            }

            set
            {
                searchSuggestedTermCommand = value;
                RaisePropertyChanged(() => SearchSuggestedTermCommand);
            }
        }

        /// <summary>
        /// FilteringEnabled and SortingEnabled are plain notifying flags, and nothing in this class
        /// sets them.
        /// </summary>
        public bool FilteringEnabled
        {
            get { return filteringEnabled; }
            set
            {
                filteringEnabled = value;
                RaisePropertyChanged(() => FilteringEnabled);
            }
        }

        public bool SortingEnabled
        {
            get { return sortingEnabled; }
            set
            {
                sortingEnabled = value;
                RaisePropertyChanged(() => SortingEnabled);
            }
        }

        /// <summary>
        /// Nonzero counts show the badge: 0 hides it and 3 shows it, and a negative value would
        /// also show it, since only zero is tested.
        /// </summary>
        public int FiltersCount
        {
            get { return filtersCount; }
            set
            {
                filtersCount = value;
                RaisePropertyChanged(() => FiltersCount);
                FilterCountIsShown = value != 0;
            }
        }

        public bool FilterCountIsShown
        {
            get { return filterCountIsShown; }
            set
            {
                filterCountIsShown = value;
                RaisePropertyChanged(() => FilterCountIsShown);
            }
        }

        public MvxCommand FilterCommand
        {
            get { return filterCommand; }
            set
            {
                filterCommand = value;
                RaisePropertyChanged(() => FilterCommand);
            }
        }

        /// <summary>
        /// Unlike FilterCommand, this command takes an object parameter passed in by the invoking
        /// view.
        /// </summary>
        public MvxCommand<object> SortCommand
        {
            get { return sortCommand; }
            set
            {
                sortCommand = value;
                RaisePropertyChanged(() => SortCommand);
            }
        }

        //fields
        private int resultsCount;
        /// <summary>
        /// Starts empty rather than null, so the derived texts format an empty term until a real
        /// one arrives; every setter raises notifications on each assignment, even when the value
        /// is unchanged.
        /// </summary>
        private string currentSearchTerm = string.Empty;
        private string originalSearchTerm = string.Empty;
        private bool originalSearchSuggestionIsShown;
        private MvxAsyncCommand searchOriginalSuggestionCommand;
        /// <summary>
        /// Starting empty matches suggestedSearchTermIsShown starting false, so no suggestion shows
        /// before one is assigned.
        /// </summary>
        private string suggestedSearchTerm = string.Empty;
        private bool suggestedSearchTermIsShown;
        private MvxAsyncCommand searchSuggestedTermCommand;
        private bool filteringEnabled;
        private bool sortingEnabled;
        private int filtersCount;
        private bool filterCountIsShown;
        private MvxCommand filterCommand;
        private MvxCommand<object> sortCommand;
    }
}
