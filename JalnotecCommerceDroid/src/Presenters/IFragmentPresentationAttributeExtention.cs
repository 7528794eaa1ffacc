/*
 * Extra presentation settings: fragment host tag, title and back button visibility.
 */
namespace Jalnotec.Commerce.Droid.Presenters
{
	public interface IFragmentPresentationAttributeExtention
	{
		string FragmentHostTag { get; set; }

		string Title { get; set; }

		bool ShowBackButton { get; set; }
	}
}
