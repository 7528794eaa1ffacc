/*
 * Holds the attribute facets a product list can be filtered by, plus a flag and an info text for
 * when there are none. Each setter raises a change notification so bound views update. Assigning
 * the facet collection also recomputes NoFacetsFound.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.ViewModels;
using System.Collections.ObjectModel;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductListFiltersViewModel : MvxViewModel
    {
        private bool noFacetsFound;
        public bool NoFacetsFound
        {
            get
            {
                return noFacetsFound;
            }
            set
            {
                noFacetsFound = value;
                RaisePropertyChanged(() => NoFacetsFound);
            }
        }

        private string noFacetsFoundInfoText;
        public string NoFacetsFoundInfoText
        {
            get
            {
                return noFacetsFoundInfoText;
            }
            set
            {
                noFacetsFoundInfoText = value;
                RaisePropertyChanged(() => NoFacetsFoundInfoText);
            }
        }

        private ObservableCollection<AttributeType> attributeTypeFacets;
        public ObservableCollection<AttributeType> AttributeTypeFacets
        {
            get
            {
                return attributeTypeFacets;
            }
            set
            {
                attributeTypeFacets = value;
                // Null and empty both count as no facets. Items later added to or removed from the
                // same collection leave this flag unchanged; only reassigning the property updates
                // it.
                NoFacetsFound = attributeTypeFacets == null || attributeTypeFacets.Count == 0;
                RaisePropertyChanged(() => AttributeTypeFacets);
            }
        }

        public ProductListFiltersViewModel()
        {
        }
    }
}
