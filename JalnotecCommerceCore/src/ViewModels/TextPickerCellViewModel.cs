/*
 * Combines a text cell view model and a picker cell view model into one cell. Both children are
 * assigned from outside, and this class raises a notification only when a child reference is
 * replaced.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{
	public class TextPickerCellViewModel : BaseCellViewModel
	{
		private DefaultTextCellViewModel textViewModel;
		private DefaultPickerTextCellViewModel pickerTextCellViewModel;

		public DefaultTextCellViewModel TextViewModel
		{
			get
			{
				return textViewModel;
			}
			set
			{
				textViewModel = value;
				RaisePropertyChanged(() => TextViewModel);
			}
		}

		public DefaultPickerTextCellViewModel PickerTextCellViewModel
		{
			get
			{
				return pickerTextCellViewModel;
			}
			set
			{
				pickerTextCellViewModel = value;
				RaisePropertyChanged(() => PickerTextCellViewModel);
			}
		}
	}
}
