/*
 * Backs the general information block of a product detail screen: name, part, manufacturer and
 * pack numbers, brand name or logo, and a swipeable image carousel. Prepare copies fields from the
 * product passed in at navigation, and the carousel collection is padded with wrap-around copies
 * of the first and last image. Tapping an image logs an analytics event with the product number
 * captured in Prepare. It then opens the full image gallery, translating the tapped carousel index
 * back to an index in the unpadded image list.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Linq;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailsGeneralInfoViewModel : MvxViewModel<Product> {
        private readonly IMvxNavigationService navigationService;
        protected readonly IAppConfigurationService appConfigurationService;
        private readonly ITrackingService trackingService;

        /// <summary>
        /// Assigned from outside and forwarded to the gallery when an image is selected; Prepare
        /// does not fill it.
        /// </summary>
        public Guid ProductId { get; set; }
        
        /// <summary>
        /// Captured in Prepare and used only for the analytics event in SelectProductImage.
        /// </summary>
        private string productNumber;
        private MvxObservableCollection<ProductImage> thumbnails;
        public MvxObservableCollection<ProductImage> Thumbnails {
            get { return thumbnails; }
            set {
                // A null assignment is ignored: the current thumbnails stay in place and no
                // notification is raised.
                if(value == null) return;

                // With more than one image, the stored list becomes the last image, then all
                // images, then the first, so a looping carousel can scroll past either end: for A,
                // B, C it stores C, A, B, C, A. A single image is stored as given.
                if(value.Count > 1) {
                    var tempThumbnails = new MvxObservableCollection<ProductImage> {value.ElementAt(value.Count - 1)};
                    tempThumbnails.AddRange(value);
                    tempThumbnails.Add(value.ElementAt(0));

                    thumbnails = tempThumbnails;
                }
                else
                    thumbnails = value;

                RaisePropertyChanged(() => Thumbnails);
            }
        }

        /// <summary>
        /// Subtracts the two wrap-around copies, so the five-item example gives 3; with no
        /// thumbnails the result is 0.
        /// </summary>
        public int ImageCount => Thumbnails?.Count - 2 ?? 0;

        private string productName;
        public string ProductName {
            get { return productName; }
            set {
                productName = value;
                RaisePropertyChanged(() => ProductName);
            }
        }

        private string originalPartNumberValue;
        public string OriginalPartNumberValue {
            get { return originalPartNumberValue; }
            set {
                originalPartNumberValue = value;
                RaisePropertyChanged(() => OriginalPartNumberValue);
            }
        }

        public string MyPartNumberTitle => LocalizationConstants.Keyword.MyPartNumberSign.Localized() + ":";

        private string myPartNumberValue;
        public string MyPartNumberValue {
            get { return myPartNumberValue; }
            set {
                myPartNumberValue = value;
                RaisePropertyChanged(() => MyPartNumberValue);
            }
        }

        public string MFGNumberTitle => LocalizationConstants.Keyword.MFGNumberSign.Localized() + ":";

        private string mFGNumberValue;
        public string MFGNumberValue {
            get { return mFGNumberValue; }
            set {
                mFGNumberValue = value;
                RaisePropertyChanged(() => MFGNumberValue);
            }
        }

        public string PackDescriptionTitle => LocalizationConstants.Keyword.PackDescription.Localized() + ":";

        private string packDescriptionValue;
        public string PackDescriptionValue {
            get { return packDescriptionValue; }
            set {
                packDescriptionValue = value;
                RaisePropertyChanged(() => PackDescriptionValue);
            }
        }

        private MvxCommand<ProductImage> selectProductImageCommand;
        public MvxCommand<ProductImage> SelectProductImageCommand => selectProductImageCommand ?? (selectProductImageCommand = new MvxCommand<ProductImage>(SelectProductImage));

        private bool hasMultipleImages;
        public bool HasMultipleImages {
            get { return hasMultipleImages; }
            set {
                hasMultipleImages = value;
                RaisePropertyChanged(() => HasMultipleImages);
            }
        }

        private bool productInformationWasUpdated;
        public bool ProductInformationWasUpdated {
            get { return productInformationWasUpdated; }
            set {
                productInformationWasUpdated = value;
                RaisePropertyChanged(() => ProductInformationWasUpdated);
            }
        }

        private string brandName;
        public string BrandName {
            get { return brandName; }
            set {
                brandName = value;
                RaisePropertyChanged(() => BrandName);
            }
        }

        private string brandImage;
        public string BrandImage {
            get { return brandImage; }
            set {
                brandImage = value;
                RaisePropertyChanged(() => BrandImage);
            }
        }

        public ProductDetailsGeneralInfoViewModel(IMvxNavigationService navigationService, IAppConfigurationService appConfigurationService, ITrackingService trackingService) {
            this.navigationService = navigationService;
            this.trackingService = trackingService;
            this.appConfigurationService = appConfigurationService;
        }

        public override void Prepare(Product parameter) {
            if(parameter != null) {
                // Which product field supplies the number depends on the
                // CustomUseProductCodeForProductNumber configuration flag.
                productNumber = parameter.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);

                MyPartNumberValue = parameter.CustomerName;
                MFGNumberValue = parameter.ManufacturerItem;
                PackDescriptionValue = parameter.PackDescription;

                // Only one of BrandName and BrandImage is set: the logo URL when a small logo path
                // exists, otherwise the brand name, which is null when the product has no brand.
                if(string.IsNullOrEmpty(parameter.Brand?.LogoSmallImagePath)) {
                    BrandName = parameter.Brand?.Name;
                }  else {
                    BrandImage = parameter.Brand?.LogoSmallImagePath.MakeImageUrl();
                }
            }
        }

        private void SelectProductImage(ProductImage productImage) {
            // The event is sent before navigation and uses productNumber, which stays null if
            // Prepare received a null product.
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventPropertyViewProductGallery, AnalyticsConstants.ScreenNameProductDetail)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, productNumber);
            
            trackingService.TrackEvent(analyticsEvent);
            
            // Index of the tapped item within the padded collection.
            var position = (int)Thumbnails?.IndexOf(productImage);

            // Maps padded indexes back to unpadded ones. For C, A, B, C, A, index 2 (B) becomes 1,
            // and index 0, the leading copy of the last image, becomes ImageCount - 1, which is 2.
            // Unpadded collections keep the raw index.
            if(ImageCount > 1) {
                position = position > 0 ? position - 1 : ImageCount - 1; 
            }

            // The gallery receives the product id and the adjusted starting index.
            navigationService.Navigate<ProductImageGalleryViewModel, ProductImageGalleryViewModel.ProductImageGalleryViewModelParameter>(new ProductImageGalleryViewModel.ProductImageGalleryViewModelParameter { ProductId = ProductId, SelectedImageIndex = position });
        }
    }
}
