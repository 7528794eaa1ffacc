/*
 * Shows a product's images in a full gallery. Prepare stores the product id and starting image
 * index, Initialize fetches the product and turns its images into item view models, and the Done
 * command closes the screen. Images are ordered by sort order, and each path is turned into an
 * image URL. A product without an image list gets a single item built from its own small, medium
 * and large paths. HasMultipleImages is true only when more than one item results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    public class ProductImageGalleryViewModel : ViewModelBase<ProductImageGalleryViewModel.ProductImageGalleryViewModelParameter>
    {
        /// <summary>
        /// Stays null until Prepare runs, and Initialize loads nothing while it is null.
        /// </summary>
        private ProductImageGalleryViewModelParameter infoParameter;
        private readonly IProductService productService;
        private List<ProductImageViewModel> productImages;
        private int initiallySelectedImageIndex;
        private bool hasMultipleImages;
        private MvxAsyncCommand doneButtonCommand;

        public ProductImageGalleryViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService,
            IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService,
            ILocalStorageService localStorageService, IProductService productService, ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService,
            deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.productService = productService;
        }

        public override void Prepare(ProductImageGalleryViewModelParameter parameter)
        {
            infoParameter = parameter;
        }

        /// <summary>
        /// Loads the images after the base initialization. When there is no parameter, or the
        /// service returns no product details, ProductImages, the index and HasMultipleImages keep
        /// their defaults, and IsLoading still ends false.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            IsLoading = true;

            if (infoParameter != null)
            {
                var product = await productService.GetProduct(infoParameter.ProductId);
                if (product?.Product != null)
                {
                    ProductImages = MakeProductImagesViewModels(product.Product);

                    // The index is passed on unchanged from the parameter.
                    InitiallySelectedImageIndex = infoParameter.SelectedImageIndex;

                    HasMultipleImages = ProductImages?.Count > 1;
                }
            }

            IsLoading = false;
        }

        /// <summary>
        /// Always returns a non-null list. The else branch yields exactly one item even when the
        /// product's own paths are empty. The first branch rewrites the paths on the fetched
        /// ProductImage objects themselves before wrapping them.
        /// </summary>
        private List<ProductImageViewModel> MakeProductImagesViewModels(Commerce.API.Models.Product product)
        {
            List<ProductImageViewModel> productImageViewModels = null;

            // A null image list fails this test through the null-conditional and takes the
            // single-image branch.
            if (product.ProductImages?.Count > 0)
            {
                productImageViewModels = new List<ProductImageViewModel>(product.ProductImages.OrderBy(o => o.SortOrder).Select(s =>
                {
                    s.SmallImagePath = s.SmallImagePath.MakeImageUrl(true);
                    s.MediumImagePath = s.MediumImagePath.MakeImageUrl(true);
                    s.LargeImagePath = s.LargeImagePath.MakeImageUrl(true);

                    var imageViewModel = new ProductImageViewModel
                    {
                        ProductImage = s,
                    };
                    return imageViewModel;
                }));
            }
            else
            {
                // A ProductImage is built here only to carry the product-level paths, so the view
                // binds to both cases the same way.
                var productImage = new Commerce.API.Models.ProductImage
                {
                    SmallImagePath = product.SmallImagePath.MakeImageUrl(true),
                    MediumImagePath = product.MediumImagePath.MakeImageUrl(true),
                    LargeImagePath = product.LargeImagePath.MakeImageUrl(true)
                };

                var imageViewModel = new ProductImageViewModel
                {
                    ProductImage = productImage
                };

                productImageViewModels = new List<ProductImageViewModel>() { imageViewModel };
            }

            return productImageViewModels;
        }

        public List<ProductImageViewModel> ProductImages
        {
            get
            {
                return productImages;
            }
            set
            {
                productImages = value;
                RaisePropertyChanged(() => ProductImages);
            }
        }

        public int InitiallySelectedImageIndex
        {
            get
            {
                return initiallySelectedImageIndex;
            }
            set
            {
                initiallySelectedImageIndex = value;
                RaisePropertyChanged(() => InitiallySelectedImageIndex);
            }
        }

        public bool HasMultipleImages
        {
            get
            {
                return hasMultipleImages;
            }
            set
            {
                hasMultipleImages = value;
                RaisePropertyChanged(() => HasMultipleImages);
            }
        }

        public MvxAsyncCommand DoneButtonCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always get the same
                // command instance.
                doneButtonCommand = doneButtonCommand ?? new MvxAsyncCommand(DoneButton);
                return doneButtonCommand;
            }
        }

        private async Task DoneButton()
        {
            await navigationService.Close(this);
        }

        /// <summary>
        /// Navigation parameter naming the product to fetch and the image to show first.
        /// </summary>
        public class ProductImageGalleryViewModelParameter
        {
            public System.Guid ProductId { get; set; }
            public int SelectedImageIndex { get; set; }
        }
    }
}
