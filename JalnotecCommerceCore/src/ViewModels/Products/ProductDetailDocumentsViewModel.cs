/*
 * Lists a product's documents and opens the one the user selects through the platform service.
 * Paths relative to the server are turned into absolute ones using the client service's base URL.
 * Any exception raised while opening is sent to the tracking service with the file path and shown
 * to the user as a generic server-communication error alert.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailDocumentsViewModel : ProductDetailItemViewModel {
        private readonly IPlatformService platformService;
        private readonly IClientService clientService;
        private readonly ITrackingService trackingService;

        // Properties
        private MvxObservableCollection<Document> documents;
        public MvxObservableCollection<Document> Documents {
            get { return documents; }
            set {
                documents = value;
                RaisePropertyChanged(() => Documents);
            }
        }

        private MvxCommand<Document> selectDocumentCommand;
        /// <summary>
        /// Created on first access and reused afterwards, so every binding gets the same command
        /// instance.
        /// </summary>
        public MvxCommand<Document> SelectDocumentCommand => selectDocumentCommand ?? (selectDocumentCommand = new MvxCommand<Document>(SelectDocument));

        // Constructors
        public ProductDetailDocumentsViewModel(IPlatformService platformService, IClientService clientService, ITrackingService trackingService) {
            this.platformService = platformService;
            this.clientService = clientService;
            this.trackingService = trackingService;
        }

        // Methods
        private void SelectDocument(Document document) {
            try {
                // A null document, or one without a file path, is ignored without any message.
                if(string.IsNullOrEmpty(document?.FilePath))
                    return;

                var path = document.FilePath;

                // A path that starts with "/" is treated as relative to the server and gets the
                // client URL's AbsoluteUri put in front of it. Any other path is passed to
                // DisplayUrl unchanged.
                if(document.FilePath.StartsWith("/", StringComparison.Ordinal))
                    path = $"{clientService.Url.AbsoluteUri}{document.FilePath}";

                platformService.DisplayUrl(path);
            } catch(Exception ex) {
                // The failing file path travels with the exception report so it shows which
                // document could not be opened; document is checked for null again here.
                var properties = new Dictionary<string, string> {
                    ["path"] = document?.FilePath
                };

                trackingService.TrackException(ex, properties);

                platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(), LocalizationConstants.Keyword.OK.Localized());
            }
        }
    }
}
