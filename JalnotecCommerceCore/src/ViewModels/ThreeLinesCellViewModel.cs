/*
 * Extends DefaultActionCellViewModel with three text lines and an error line. Each is a plain
 * bindable string whose setter raises its own change notification on every assignment.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels
{
	public class ThreeLinesCellViewModel : DefaultActionCellViewModel
	{
		private string firstLineValue;
		private string secondLineValue;
		private string thirdLineValue;
		/// <summary>
		/// Independent of the three lines; no code here fills or clears it when they change.
		/// </summary>
		private string errorLineValue;

		public string FirstLineValue
		{
			get
			{
				return firstLineValue;
			}
			set
			{
				firstLineValue = value;
				RaisePropertyChanged(() => FirstLineValue);
			}
		}

		public string SecondLineValue
		{
			get
			{
				return secondLineValue;
			}
			set
			{
				secondLineValue = value;
				RaisePropertyChanged(() => SecondLineValue);
			}
		}

		public string ThirdLineValue
		{
			get
			{
				return thirdLineValue;
			}
			set
			{
				thirdLineValue = value;
				RaisePropertyChanged(() => ThirdLineValue);
			}
		}

		public string ErrorLineValue
		{
			get
			{
				return errorLineValue;
			}
			set
			{
				errorLineValue = value;
				RaisePropertyChanged(() => ErrorLineValue);
			}
		}
	}
}
