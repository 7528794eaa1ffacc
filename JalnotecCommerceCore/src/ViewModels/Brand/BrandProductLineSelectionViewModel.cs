/*
 * Holds the bindable state of a brand's product line strip: a title, the product lines, a loading
 * flag, a shop-all button's text and command, and a command for picking one line. Every property
 * raises a change notification when it is set. The owning screen can therefore fill or swap any of
 * them after the view has bound.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    /// <summary>
    /// State for a brand product line strip on the brand detail screen. Nothing is created here:
    /// the commands and collection stay null until assigned from outside.
    /// </summary>
    public class BrandProductLineSelectionViewModel : MvxViewModel
    {
        private string title;
        /// <summary>
        /// Replacing this collection raises BrandProductLines. Adding to or removing from it raises
        /// only the collection's own change events.
        /// </summary>
        private MvxObservableCollection<BrandProductLine> brandProductLines;
        /// <summary>
        /// Raises a change notification on every set, even when the value is the same.
        /// </summary>
        private bool isLoading;
        private string shopAllButtonTitle;
        /// <summary>
        /// Stays null until the owning screen assigns a command.
        /// </summary>
        private MvxAsyncCommand shopAllCommand;
        /// <summary>
        /// Receives the tapped BrandProductLine as its parameter.
        /// </summary>
        private MvxAsyncCommand<BrandProductLine> selectProductLineCommand;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public MvxObservableCollection<BrandProductLine> BrandProductLines
        {
            get => brandProductLines;
            set
            {
                brandProductLines = value;
                RaisePropertyChanged(() => BrandProductLines);
            }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public string ShopAllButtonTitle
        {
            get => shopAllButtonTitle;
            set
            {
                shopAllButtonTitle = value;
                RaisePropertyChanged(() => ShopAllButtonTitle);
            }
        }

        public MvxAsyncCommand ShopAllCommand
        {
            get => shopAllCommand;
            set
            {
                shopAllCommand = value;
                RaisePropertyChanged(() => ShopAllCommand);
            }
        }

        public MvxAsyncCommand<BrandProductLine> SelectProductLineCommand
        {
            get => selectProductLineCommand;
            set
            {
                selectProductLineCommand = value;
                RaisePropertyChanged(() => SelectProductLineCommand);
            }
        }
    }
}
