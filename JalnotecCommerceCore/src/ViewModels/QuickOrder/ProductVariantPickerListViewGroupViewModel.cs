/*
 * Holds the header, section and footer view models for one group of a variant picker list. Each
 * setter stores the new value and raises a change notification so bound views refresh.
 */
using MvvmCross.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Products;

namespace Jalnotec.Commerce.Core.ViewModels.QuickOrder
{
    public class ProductVariantPickerListViewGroupViewModel : ListViewGroupViewModel
    {
		private ProductVariantPickerHeaderViewModel headerViewModel;
		public ProductVariantPickerHeaderViewModel HeaderViewModel
		{
			get => headerViewModel;
			set
			{
				headerViewModel = value;
				// The notification fires on every assignment, even when the same instance is set
				// again.
				RaisePropertyChanged(() => HeaderViewModel);
			}
		}

		/// <summary>
		/// Replacing the collection notifies through SectionViewModels; items added or removed
		/// later are reported by the collection's own change events.
		/// </summary>
		private MvxObservableCollection<ProductDetailStyleTraitViewModel> sectionViewModels;
		public MvxObservableCollection<ProductDetailStyleTraitViewModel> SectionViewModels
		{
			get => sectionViewModels;
			set
			{
				sectionViewModels = value;
				RaisePropertyChanged(() => SectionViewModels);
			}
		}

		private ProductVariantPickerFooterViewModel footerViewModel;
		public ProductVariantPickerFooterViewModel FooterViewModel
		{
			get => footerViewModel;
			set
			{
				footerViewModel = value;
				RaisePropertyChanged(() => FooterViewModel);
			}
		}
	}
}
