/*
 * Exposes a product's attribute types as an observable collection for binding, filled once from
 * the navigation parameter in Prepare.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailAttributesViewModel : MvxViewModel<IList<AttributeType>> {
        private readonly ITrackingService trackingService;

        public const int InitiallyVisibleAttributesCount = 3;

        // Properties

        private MvxObservableCollection<API.Models.AttributeType> productAttributes;
        public MvxObservableCollection<API.Models.AttributeType> ProductAttributes {
            get { return productAttributes; }
            set {
                productAttributes = value;
                RaisePropertyChanged(() => ProductAttributes);
            }
        }

        // Constructors
        public ProductDetailAttributesViewModel(ITrackingService trackingService) {
            this.trackingService = trackingService;
        }

        public override void Prepare(IList<AttributeType> attributeTypes) {
            // Copies the items of the passed list into a new observable collection, so later
            // changes to the caller's list do not reach the bound view.
            ProductAttributes = new MvxObservableCollection<AttributeType>(attributeTypes);
        }
    }
}
