/*
 * Holds the bindable state for a product variant picker's header: title, subtitle, product image
 * path and a cancel command. Every setter stores the value and then raises a change notification
 * for that property. Because of that, any of them, including the command, can be assigned after a
 * view has bound and the view still updates.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.QuickOrder
{
  public class ProductVariantPickerHeaderViewModel : MvxViewModel
  {
    private string title;
    public string Title
    {
      get { return title; }
      set
      {
        title = value;
        RaisePropertyChanged(() => Title);
      }
    }

    private string subTitle;
    public string SubTitle
    {
      get { return subTitle; }
      set
      {
        subTitle = value;
        RaisePropertyChanged(() => SubTitle);
      }
    }

    private MvxAsyncCommand cancelButtonCommand;
    public MvxAsyncCommand CancelButtonCommand
    {
      get { return cancelButtonCommand; }
      set
      {
        cancelButtonCommand = value;
        RaisePropertyChanged(() => CancelButtonCommand);
      }
    }

    private string productImagePath;
    public string ProductImagePath
    {
      get { return productImagePath; }
      set
      {
        productImagePath = value;
        RaisePropertyChanged(() => ProductImagePath);
      }
    }
  }
}
