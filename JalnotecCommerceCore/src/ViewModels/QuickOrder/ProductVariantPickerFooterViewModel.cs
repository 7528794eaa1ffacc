/*
 * Holds the state bound by a product variant picker's footer: a done command and the done button's
 * enabled flag and label. Each setter stores the value, then raises a change notification so bound
 * views refresh.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.QuickOrder
{
  public class ProductVariantPickerFooterViewModel : MvxViewModel
  {
    public MvxAsyncCommand DoneCommand { get; set; }

    private bool isButtonEnabled;
    public bool IsButtonEnabled
    {
      get { return isButtonEnabled; }
      set
      {
        isButtonEnabled = value;
        RaisePropertyChanged(() => IsButtonEnabled);
      }
    }

    private string doneButtonText;
    public string DoneButtonText
    {
      get { return doneButtonText; }
      set
      {
        doneButtonText = value;
        RaisePropertyChanged(() => DoneButtonText);
      }
    }
  }
}
