/*
 * Holds the figures and captions that a cart header view binds to. These are a title and paired
 * caption and amount strings for subtotal, estimated tax, shipping, handling, miscellaneous
 * charges, surcharges, savings and estimated total, plus a loading flag, an error cell and two
 * promotion code lists. Amounts arrive as formatted strings, so no arithmetic or currency
 * formatting happens here. Each setter stores its value and raises a change notification named by
 * a lambda, which lets MvvmCross take the property name from the expression instead of a string
 * literal. Nothing in the class keeps captions and amounts consistent with one another or with
 * ShouldShowTaxAndShipping; the code that fills the class owns that.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
    public class CartViewHeaderViewModel : MvxViewModel
    {
        /// <summary>
        /// Error content shown in the header; replacing the instance notifies bindings, but changes
        /// made inside the held object raise no notification from this class.
        /// </summary>
        private DefaultErrorMessageCellViewModel errorCartView;
        private string title;
        private string subtotalTitle;
        private string subtotalAmount;
        private bool shouldShowTaxAndShipping;
        private string estimatedTotalTitle;
        private string estimatedTotalAmount;
        private string estimatedTaxTitle;
        private string estimatedTaxAmount;
        private string shippingTitle;
        private string shippingAmount;
        private string shippingHandlingTitle;
        private string shippingHandlingAmount;
        private bool isLoading;
        /// <summary>
        /// Both promotion code lists are plain List&lt;T&gt;, which raises no collection change
        /// events, so adding or removing items in place leaves bound views stale; assign a new list
        /// so that the setter notifies.
        /// </summary>
        private List<PromotionCodeViewModel> orderPromotionCodes;
        private List<PromotionCodeViewModel> shippingPromotionCodes;
        private string handlingTitle;
        private string handlingAmount;
        private string miscChargeTitle;
        private string miscChargeAmount;
        private string youSavedTitle;
        private string youSavedAmount;
        private string totalSurchargesTitle;
        private string totalSurchargesAmount;

        public DefaultErrorMessageCellViewModel ErrorCartView
        {
            get => this.errorCartView;
            set
            {
                this.errorCartView = value;
                RaisePropertyChanged(() => this.ErrorCartView);
            }
        }

        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                RaisePropertyChanged(() => this.Title);
            }
        }

        public string SubtotalTitle
        {
            get => this.subtotalTitle;
            set
            {
                this.subtotalTitle = value;
                RaisePropertyChanged(() => this.SubtotalTitle);
            }
        }

        /// <summary>
        /// This is a string, not a number: callers pass text already formatted for display, and an
        /// empty or null string is stored and notified as given.
        /// </summary>
        public string SubtotalAmount
        {
            get => this.subtotalAmount;
            set
            {
                this.subtotalAmount = value;
                RaisePropertyChanged(() => this.SubtotalAmount);
            }
        }

        /// <summary>
        /// This is only a flag; setting it false does not clear the tax, shipping or handling
        /// strings, so they keep their last values for when it turns true again.
        /// </summary>
        public bool ShouldShowTaxAndShipping
        {
            get => this.shouldShowTaxAndShipping;
            set
            {
                this.shouldShowTaxAndShipping = value;
                RaisePropertyChanged(() => this.ShouldShowTaxAndShipping);
            }
        }

        public string EstimatedTotalTitle
        {
            get => this.estimatedTotalTitle;
            set
            {
                this.estimatedTotalTitle = value;
                RaisePropertyChanged(() => this.EstimatedTotalTitle);
            }
        }

        public string EstimatedTotalAmount
        {
            get => this.estimatedTotalAmount;
            set
            {
                this.estimatedTotalAmount = value;
                RaisePropertyChanged(() => this.EstimatedTotalAmount);
            }
        }

        public string EstimatedTaxTitle
        {
            get => this.estimatedTaxTitle;
            set
            {
                this.estimatedTaxTitle = value;
                RaisePropertyChanged(() => this.EstimatedTaxTitle);
            }
        }

        public string EstimatedTaxAmount
        {
            get => this.estimatedTaxAmount;
            set
            {
                this.estimatedTaxAmount = value;
                RaisePropertyChanged(() => this.EstimatedTaxAmount);
            }
        }

        public string ShippingTitle
        {
            get => this.shippingTitle;
            set
            {
                this.shippingTitle = value;
                RaisePropertyChanged(() => this.ShippingTitle);
            }
        }

        public string ShippingAmount
        {
            get => this.shippingAmount;
            set
            {
                this.shippingAmount = value;
                RaisePropertyChanged(() => this.ShippingAmount);
            }
        }

        /// <summary>
        /// Shipping and handling has its own caption and amount pair beside the separate shipping
        /// pair and handling pair; the three are independent fields and none is derived from the
        /// others.
        /// </summary>
        public string ShippingHandlingTitle
        {
            get => this.shippingHandlingTitle;
            set
            {
                this.shippingHandlingTitle = value;
                RaisePropertyChanged(() => this.ShippingHandlingTitle);
            }
        }

        public string ShippingHandlingAmount
        {
            get => this.shippingHandlingAmount;
            set
            {
                this.shippingHandlingAmount = value;
                RaisePropertyChanged(() => this.ShippingHandlingAmount);
            }
        }

        /// <summary>
        /// Notifies on every assignment, including setting true twice in a row, so views tied to it
        /// refresh each time.
        /// </summary>
        public bool IsLoading
        {
            get => this.isLoading;
            set
            {
                this.isLoading = value;
                RaisePropertyChanged(() => this.IsLoading);
            }
        }

        /// <summary>
        /// Setting null is accepted and notified; a bound list view then receives null rather than
        /// an empty list.
        /// </summary>
        public List<PromotionCodeViewModel> OrderPromotionCodes
        {
            get => this.orderPromotionCodes;
            set
            {
                this.orderPromotionCodes = value;
                RaisePropertyChanged(() => this.OrderPromotionCodes);
            }
        }

        public List<PromotionCodeViewModel> ShippingPromotionCodes
        {
            get => this.shippingPromotionCodes;
            set
            {
                this.shippingPromotionCodes = value;
                RaisePropertyChanged(() => this.ShippingPromotionCodes);
            }
        }

        public string HandlingTitle
        {
            get => this.handlingTitle;
            set
            {
                this.handlingTitle = value;
                RaisePropertyChanged(() => this.HandlingTitle);
            }
        }

        public string HandlingAmount
        {
            get => this.handlingAmount;
            set
            {
                this.handlingAmount = value;
                RaisePropertyChanged(() => this.HandlingAmount);
            }
        }

        public string MiscChargeTitle
        {
            get => this.miscChargeTitle;
            set
            {
                this.miscChargeTitle = value;
                RaisePropertyChanged(() => this.MiscChargeTitle);

            }
        }

        public string MiscChargeAmount
        {
            get => this.miscChargeAmount;
            set
            {
                this.miscChargeAmount = value;
                RaisePropertyChanged(() => this.MiscChargeAmount);
            }
        }

        /// <summary>
        /// The savings caption and amount are stored as given; nothing here checks that the amount
        /// agrees with the subtotal or total strings.
        /// </summary>
        public string YouSavedTitle
        {
            get => this.youSavedTitle;
            set
            {
                this.youSavedTitle = value;
                RaisePropertyChanged(() => this.YouSavedTitle);
            }
        }

        public string YouSavedAmount
        {
            get => this.youSavedAmount;
            set
            {
                this.youSavedAmount = value;
                RaisePropertyChanged(() => this.YouSavedAmount);
            }
        }

        public string TotalSurchargesTitle
        {
            get => this.totalSurchargesTitle;
            set
            {
                this.totalSurchargesTitle = value;
                RaisePropertyChanged(() => this.TotalSurchargesTitle);
            }
        }

        /// <summary>
        /// Uses this.RaisePropertyChanged where the other setters omit this; both forms call the
        /// same inherited method.
        /// </summary>
        public string TotalSurchargesAmount
        {
            get => this.totalSurchargesAmount;
            set
            {
                this.totalSurchargesAmount = value;

                this.RaisePropertyChanged(() => this.TotalSurchargesAmount);
            }
        }
    }
}
