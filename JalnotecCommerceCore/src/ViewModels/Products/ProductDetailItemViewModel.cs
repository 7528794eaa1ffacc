/*
 * Base view model for a titled product detail section that carries HTML content and a numeric
 * position; the documents view model derives from it. Id is a plain auto-property with no change
 * notification, unlike the other members.
 */
using MvvmCross.ViewModels;
using System;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailItemViewModel : MvxViewModel {
        // Properties
        public Guid Id { get; set; }

        private string title;
        public string Title {
            get { return title; }
            set {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string htmlContent;
        public string HtmlContent {
            get { return htmlContent; }
            set { 
                htmlContent = value;
                RaisePropertyChanged(() => HtmlContent);
            }
        }

        private double position;
        /// <summary>
        /// Stored as a double with no range check; this class never sorts or compares by it.
        /// </summary>
        public double Position {
            get { return position; }
            set {
                position = value;
                RaisePropertyChanged(() => Position);
            }
        }

        public ProductDetailItemViewModel() {
            
        }
    }
}
