/*
 * Pairs a subtitle cell view model with a ThreeLinesCellViewModel for one cell. Replacing either
 * child raises a notification here, while edits inside a child are announced only by that child.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{
	public class ThreeLinesSubtitleCellViewModel : BaseCellViewModel
	{
		private DefaultSubtitleCellViewModel subtitleViewModel;
		private ThreeLinesCellViewModel threeLinesViewModel;

		public DefaultSubtitleCellViewModel SubtitleViewModel
		{
			get
			{
				return subtitleViewModel;
			}
			set
			{
				subtitleViewModel = value;
				RaisePropertyChanged(() => SubtitleViewModel);
			}
		}

		public ThreeLinesCellViewModel ThreeLinesViewModel
		{
			get
			{
				return threeLinesViewModel;
			}
			set
			{
				threeLinesViewModel = value;
				RaisePropertyChanged(() => ThreeLinesViewModel);
			}
		}
	}
}
