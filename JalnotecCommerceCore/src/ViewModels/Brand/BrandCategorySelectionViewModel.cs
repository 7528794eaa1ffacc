/*
 * Holds the bindable state for a brand-category picker: a title, the category collection, a
 * loading flag, a caption for the shop-all button and two async commands. Each setter stores the
 * value and raises a change notification so bound views refresh. Nothing here loads data or builds
 * the commands, so the code that creates this view model has to assign them.
 */
using System.Linq.Expressions;
using Jalnotec.Commerce.API.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
	public class BrandCategorySelectionViewModel : MvxViewModel
	{
		private string title;
		/// <summary>
		/// Replacing the whole collection raises BrandCategories; adding or removing items in place
		/// relies on the observable collection's own change events.
		/// </summary>
		private MvxObservableCollection<BrandCategory> brandCategories;
		private bool isLoading;
		private string shopAllButtonTitle;
		private MvxAsyncCommand shopAllCommand;
		/// <summary>
		/// Receives the tapped BrandCategory as its parameter.
		/// </summary>
		private MvxAsyncCommand<BrandCategory> selectBrandCommand;
		
		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				RaisePropertyChanged(() => Title);
			}
		}
		
		public MvxObservableCollection<BrandCategory> BrandCategories
		{
			get => brandCategories;
			set
			{
				brandCategories = value;
				RaisePropertyChanged(() => BrandCategories);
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
		
		public MvxAsyncCommand<BrandCategory> SelectBrandCommand
		{
			get => selectBrandCommand;
			set
			{
				selectBrandCommand = value;
				RaisePropertyChanged(() => SelectBrandCommand);
			}
		}
	}
}
