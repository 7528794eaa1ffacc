namespace Jalnotec.Commerce.Core.ViewModels
{
	/// <summary>
	/// Settings for the quick scanner's search and for its local storage key.
	/// </summary>
	public class QuickScannerOptions
	{
		public QuickScannerOptions(string storageQueueKey)
		{
			// A null key falls back to the default, replacing the initializer value.
			StorageQueueKey = storageQueueKey ?? "quick_scanner";
			// Delay before a search runs, likely in milliseconds.
			SearchDelay = 500;
			MinimumNumberCharactersSearch = 1;
		}

		/// <summary>
		/// Default key for where this is stored in local storage is quick_scanner
		/// </summary>
		public string StorageQueueKey { get; set; } = "quick_scanner";

		public int SearchDelay { get; set; }

		public int MinimumNumberCharactersSearch { get; set; }
	}
}
