/*
 * Bindable holder for one image path; each assignment raises a change notification for bound
 * cells.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{
	public class SimpleImageCellViewModel : MvxViewModel
	{
		private string imagePath;

		public string ImagePath
		{
			get
			{
				return imagePath;
			}
			set
			{
				imagePath = value;
				RaisePropertyChanged(() => ImagePath);
			}
		}
	}
}
