/*
 * Bundles a brand and one brand category into two public fields, with no check that they belong
 * together.
 */
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
	public class CategoryViewModelParameter
	{
		public Jalnotec.Commerce.API.Models.Brand Brand;
		public BrandCategory BrandCategory;
	}
}
