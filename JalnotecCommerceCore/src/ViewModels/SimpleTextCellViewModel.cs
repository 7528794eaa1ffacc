/*
 * Cell view model derived from BaseCellViewModel with a text value and a top-padding flag, each
 * setter raising a change notification even when the value is unchanged.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{
	public class SimpleTextCellViewModel : BaseCellViewModel
	{
		private bool shouldAddTopPadding;
		private string text;

		public bool ShouldAddTopPadding
		{
			get
			{
				return shouldAddTopPadding;
			}
			set
			{
				shouldAddTopPadding = value;
				RaisePropertyChanged(() => ShouldAddTopPadding);
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
				RaisePropertyChanged(() => Text);
			}
		}
	}
}
