/*
 * Holds the bindable state of a search bar: titles, query text, hint, filter count, badge flag,
 * filter and sort switches, and the commands behind its buttons. The commands are never created
 * here; the owning screen assigns them, and they stay null until it does. Two events report back
 * to that owner: a query change, raised only when UpdateSearchText is asked to, and a press of the
 * search key. Two interactions go the other way, letting code ask the bound view to clear or focus
 * its text field.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using Jalnotec.Commerce.Core.Services;
using static Jalnotec.Commerce.Core.Services.Constants.LocalizationConstants;

namespace Jalnotec.Commerce.Core.ViewModels
{
	public class SearchBarViewModel : MvxViewModel
	{
		private string title;
		private string contentTitle;
		private string searchQuery;
		/// <summary>
		/// Raised only by UpdateSearchText when shouldEmitEvent is true, and it carries the query
		/// just stored.
		/// </summary>
		public event EventHandler<string> OnSearchQueryChanged;
		/// <summary>
		/// Raised by SearchButtonClicked, whose handlers receive null event args.
		/// </summary>
		public event EventHandler OnSearchKeyPressed;
		private string searchHint;
		private int filtersCount;
		private MvxCommand cancelCommand;
		private MvxCommand<object> overflowCommand;
		private MvxCommand filterCommand;
		private bool filteringEnabled;
		private MvxCommand<object> sortCommand;
		private bool sortingEnabled;
		private bool showBadge;
		private IMvxCommand scanCommand;
		/// <summary>
		/// Both interactions are created once with the instance; a Raise only reaches views that
		/// have subscribed to its Requested event.
		/// </summary>
		private MvxInteraction clearSearchTextInteraction = new MvxInteraction();
		private MvxInteraction focusSearchFieldInteraction = new MvxInteraction();
		private MvxAsyncCommand<string> searchCommand;

		public SearchBarViewModel()
		{
			// Goes through the property so a view bound to the hint sees the change notification.
			SearchHint = Keyword.Search.Localized();
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				// Like every setter in this class, this stores the value without comparing it to
				// the old one, so assigning the same value still raises a notification.
				title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public string ContentTitle
		{
			get
			{
				return contentTitle;
			}
			set
			{
				contentTitle = value;
				RaisePropertyChanged(() => ContentTitle);
			}
		}

		public string SearchQuery
		{
			get
			{
				return searchQuery;
			}
			set
			{
				searchQuery = value;
				RaisePropertyChanged(() => SearchQuery);
			}
		}

		public string SearchHint
		{
			get
			{
				return searchHint;
			}
			set
			{
				searchHint = value;
				RaisePropertyChanged(() => SearchHint);
			}
		}

		/// <summary>
		/// ShowBadge is not derived from this count anywhere in this class; callers set each of
		/// them.
		/// </summary>
		public int FiltersCount
		{
			get
			{
				return filtersCount;
			}
			set
			{
				filtersCount = value;
				RaisePropertyChanged(() => FiltersCount);
			}
		}

		public MvxCommand CancelCommand
		{
			get
			{
				return cancelCommand;
			}
			set
			{
				// Bindings learn of the newly assigned command from the notification raised next.
				cancelCommand = value;
				RaisePropertyChanged(() => CancelCommand);
			}
		}

		public MvxCommand<object> OverflowCommand
		{
			get
			{
				return overflowCommand;
			}
			set
			{
				overflowCommand = value;
				RaisePropertyChanged(() => OverflowCommand);
			}
		}

		public MvxCommand FilterCommand
		{
			get
			{
				return filterCommand;
			}
			set
			{
				filterCommand = value;
				RaisePropertyChanged(() => FilterCommand);
			}
		}

		public bool FilteringEnabled
		{
			get
			{
				return filteringEnabled;
			}
			set
			{
				filteringEnabled = value;
				RaisePropertyChanged(() => FilteringEnabled);
			}
		}

		public MvxCommand<object> SortCommand
		{
			get
			{
				return sortCommand;
			}
			set
			{
				sortCommand = value;
				RaisePropertyChanged(() => SortCommand);
			}
		}

		public bool SortingEnabled
		{
			get
			{
				return sortingEnabled;
			}
			set
			{
				sortingEnabled = value;
				RaisePropertyChanged(() => SortingEnabled);
			}
		}

		public bool ShowBadge
		{
			get
			{
				return showBadge;
			}
			set
			{
				showBadge = value;
				RaisePropertyChanged(() => ShowBadge);
			}
		}

		public IMvxCommand ScanCommand
		{
			get
			{
				return scanCommand;
			}
			set
			{
				scanCommand = value;
				RaisePropertyChanged(() => ScanCommand);
			}
		}

		/// <summary>
		/// Read-only; the view subscribes here to receive clear requests.
		/// </summary>
		public IMvxInteraction ClearSearchTextInteraction => clearSearchTextInteraction;
		public MvxAsyncCommand<string> SearchCommand
		{
			get
			{
				return searchCommand;
			}
			set
			{
				searchCommand = value;
				RaisePropertyChanged(() => SearchCommand);
			}
		}

		public IMvxInteraction FocusSearchFieldInteraction => focusSearchFieldInteraction;

		public void SearchButtonClicked()
		{
			OnSearchKeyPressed?.Invoke(this, null);
		}

		public void UpdateSearchText(string searchQuery, bool shouldEmitEvent)
		{
			// Stored first, so the bound text is already updated when the event handlers run.
			SearchQuery = searchQuery;

			// With false, the text changes without OnSearchQueryChanged handlers being told.
			if (shouldEmitEvent == true)
			{
				OnSearchQueryChanged?.Invoke(this, searchQuery);
			}			
		}

		public void ClearSearchText()
		{
			// Only signals the view; SearchQuery itself is left unchanged here.
			clearSearchTextInteraction.Raise();
		}

		public void FocusSearchField()
		{
			focusSearchFieldInteraction.Raise();
		}
	}
}
