/*
 * Menu option with a switch whose IsEnabled raises a change notification on every set, even an
 * unchanged one.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Settings
{

	public class SettingsSwitchItemViewModel : DefaultMenuOptionViewModel
	{
		private bool isEnabled;
		public bool IsEnabled
		{
			get => isEnabled;
			set
			{
				isEnabled = value;
				RaisePropertyChanged(() => IsEnabled);
			}
		}
	}
}
