/*
 * Defines the data passed into and out of the inventory count screen, and the cell view models
 * that screen lists. CountInventoryParameters carries the bin and submit mode in, and
 * CountInventoryResult carries cancellation, the bin and the entered quantity back out. The three
 * cell classes hold only display strings, a flag and a command. Each setter stores the value and
 * then raises PropertyChanged so bound views refresh. The owning screen fills the title properties
 * with localized text and the value properties with bin data, so labels can be relocalized without
 * touching the data.
 */
namespace Jalnotec.Commerce.Core.ViewModels.VMI {
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;

    /// <summary>
    /// Input for the count screen, read once in Prepare. A null instance leaves the screen with no
    /// bin and the default mode, so every bin-derived field shows empty.
    /// </summary>
    public class CountInventoryParameters {
        /// <summary>
        /// Bin whose product, last count and bin number are displayed and whose ids are posted with
        /// a count. The screen fills its cells through null-conditional access, so a null bin shows
        /// blank fields there.
        /// </summary>
        public VmiBinModel VmiBin { get; set; }

        /// <summary>
        /// Technical property to choose mode of the screen. In current implementation you can handle two possible cases: count and search. If value of this proeprty is equal Count, VmiBin should be populated with data.
        /// </summary>
        public SubmitMode Mode { get; set; }
    }

    /// <summary>
    /// Value handed back when the count screen closes. A cancel sets IsCanceled and returns the bin
    /// as received; a submit leaves IsCanceled false and fills both the bin and Quantity.
    /// </summary>
    public class CountInventoryResult {
        /// <summary>
        /// Determines if whether (window) screen where inventory with parameters is to be counted is canceled and the operation is to be interrupted.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Gets or sets the VMI bin with revised information.
        /// </summary>
        /// <value>The vmi bin with revised information.</value>
        public VmiBinModel VmiBin { get; set; }

        /// <summary>
        /// New quantity of product in the bin. It is to be used for the bin that has been updated by count operation.
        /// </summary>
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Header cell holding the image path, brand name and short description, copied from the bin's
    /// product. Each is left null when the bin, product or brand is absent.
    /// </summary>
    public class CountInventoryProductImageViewModel : BaseCellViewModel {
        private string imagePath;
        public string ImagePath {
            get => this.imagePath;
            set {
                imagePath = value;
                this.RaisePropertyChanged(() => this.ImagePath);
            }
        }

        private string brandName;
        public string BrandName {
            get => this.brandName;
            set {
                brandName = value;
                this.RaisePropertyChanged(() => this.BrandName);
            }
        }

        private string productTitle;
        public string ProductTitle {
            get => this.productTitle;
            set {
                productTitle = value;
                this.RaisePropertyChanged(() => this.ProductTitle);
            }
        }
    }

    /// <summary>
    /// Detail cell made of label/value string pairs. Titles come from localization keys, most with
    /// a trailing ": ", and values come from the bin. Previous order values are always set to empty
    /// by the screen, while previous count values come from the bin's last count.
    /// </summary>
    public class CountInventoryProductInfoViewModel : BaseCellViewModel {
        #region Previous Count Properties

        private string previousCountTitle;
        public string PreviousCountTitle {
            get => this.previousCountTitle;
            set {
                previousCountTitle = value;
                this.RaisePropertyChanged(() => this.PreviousCountTitle);
            }
        }

        private string previousOrderTitle;
        public string PreviousOrderTitle {
            get => this.previousOrderTitle;
            set {
                previousOrderTitle = value;
                this.RaisePropertyChanged(() => this.PreviousOrderTitle);
            }
        }

        private string previousCountDateTitle;
        public string PreviousCountDateTitle {
            get => this.previousCountDateTitle;
            set {
                previousCountDateTitle = value;
                this.RaisePropertyChanged(() => this.PreviousCountDateTitle);
            }
        }

        private string previousCountDateValue;
        public string PreviousCountDateValue {
            get => this.previousCountDateValue;
            set {
                previousCountDateValue = value;
                this.RaisePropertyChanged(() => this.PreviousCountDateValue);
            }
        }

        private string previousCountQtyTitle;
        public string PreviousCountQtyTitle {
            get => this.previousCountQtyTitle;
            set {
                previousCountQtyTitle = value;
                this.RaisePropertyChanged(() => this.PreviousCountQtyTitle);
            }
        }

        private string previousCountQtyValue;
        public string PreviousCountQtyValue {
            get => this.previousCountQtyValue;
            set {
                previousCountQtyValue = value;
                this.RaisePropertyChanged(() => this.PreviousCountQtyValue);
            }
        }

        private string previousOrderDateTitle;
        public string PreviousOrderDateTitle {
            get => this.previousOrderDateTitle;
            set {
                previousOrderDateTitle = value;
                this.RaisePropertyChanged(() => this.PreviousOrderDateTitle);
            }
        }

        private string previousOrderDateValue;
        public string PreviousOrderDateValue {
            get => this.previousOrderDateValue;
            set {
                previousOrderDateValue = value;
                this.RaisePropertyChanged(() => this.PreviousOrderDateValue);
            }
        }

        private string previousOrderQtyTitle;
        public string PreviousOrderQtyTitle {
            get => this.previousOrderQtyTitle;
            set {
                previousOrderQtyTitle = value;
                this.RaisePropertyChanged(() => this.PreviousOrderQtyTitle);
            }
        }

        private string previousOrderQtyValue;
        public string PreviousOrderQtyValue {
            get => this.previousOrderQtyValue;
            set {
                previousOrderQtyValue = value;
                this.RaisePropertyChanged(() => this.PreviousOrderQtyValue);
            }
        }

        private string previousOrderNumberTitle;
        public string PreviousOrderNumberTitle {
            get => this.previousOrderNumberTitle;
            set {
                previousOrderNumberTitle = value;
                this.RaisePropertyChanged(() => this.PreviousOrderNumberTitle);
            }
        }

        private string previousOrderNumberValue;
        public string PreviousOrderNumberValue {
            get => this.previousOrderNumberValue;
            set {
                previousOrderNumberValue = value;
                this.RaisePropertyChanged(() => this.PreviousOrderNumberValue);
            }
        }

        #endregion Previous Count Properties

        #region Product Info Properties

        private string partNumberTitle;
        public string PartNumberTitle {
            get => this.partNumberTitle;
            set {
                partNumberTitle = value;
                this.RaisePropertyChanged(() => this.PartNumberTitle);
            }
        }

        private string partNumberValue;
        public string PartNumberValue {
            get => this.partNumberValue;
            set {
                partNumberValue = value;
                this.RaisePropertyChanged(() => this.PartNumberValue);
            }
        }

        private string myPartNumberTitle;
        public string MyPartNumberTitle {
            get => this.myPartNumberTitle;
            set {
                myPartNumberTitle = value;
                this.RaisePropertyChanged(() => this.MyPartNumberTitle);
            }
        }

        private string myPartNumberValue;
        public string MyPartNumberValue {
            get => this.myPartNumberValue;
            set {
                myPartNumberValue = value;
                this.RaisePropertyChanged(() => this.MyPartNumberValue);
            }
        }

        private string manufactureTitle;
        public string ManufactureTitle {
            get => this.manufactureTitle;
            set {
                manufactureTitle = value;
                this.RaisePropertyChanged(() => this.ManufactureTitle);
            }
        }

        private string manufactureValue;
        public string ManufactureValue {
            get => this.manufactureValue;
            set {
                manufactureValue = value;
                this.RaisePropertyChanged(() => this.ManufactureValue);
            }
        }

        #endregion Product Info Properties

        #region Vmi Bin Properties

        private string binNumberTitle;
        public string BinNumberTitle
        {
            get => this.binNumberTitle;
            set {
                binNumberTitle = value;
                this.RaisePropertyChanged(() => this.BinNumberTitle);
            }
        }

        private string binNumberValue;
        public string BinNumberValue
        {
            get => this.binNumberValue;
            set {
                binNumberValue = value;
                this.RaisePropertyChanged(() => this.BinNumberValue);
            }
        }

        #endregion Vmi Bin Properties

        private bool isShowProductInfo;
        /// <summary>
        /// Driven by the History/Product info radio cell: true exactly when the second option,
        /// Product info, is on, letting the view switch which block it shows.
        /// </summary>
        public bool IsShowProductInfo {
            get => this.isShowProductInfo;
            set {
                isShowProductInfo = value;
                this.RaisePropertyChanged(() => this.IsShowProductInfo);
            }
        }
    }
    /// <summary>
    /// Bottom bar with the quantity entry and the submit button. Its QtyValue is what the screen
    /// validates and returns, and zero counts as no entry, so submitting with 0 is rejected.
    /// </summary>
    public class StaticActionBarViewModel : BaseCellViewModel
    {
        private string qtyTitle;
        public string QtyTitle {
            get => this.qtyTitle;
            set {
                qtyTitle = value;
                this.RaisePropertyChanged(() => this.QtyTitle);
            }
        }
        private int qtyValue;
        /// <summary>
        /// Whole-number quantity seeded from the bin's last count, with any fraction dropped by an
        /// int cast; for example, 12.7 becomes 12.
        /// </summary>
        public int QtyValue {
            get => this.qtyValue;
            set {
                qtyValue = value;
                this.RaisePropertyChanged(() => this.QtyValue);
            }
        }
        private string submitButtonTitle;
        public string SubmitButtonTitle {
            get => this.submitButtonTitle;
            set {
                submitButtonTitle = value;
                this.RaisePropertyChanged(() => this.SubmitButtonTitle);
            }
        }
        private bool shouldFocusOnQuantity;
        /// <summary>
        /// One-shot request for the view to focus the quantity field; it is set true when the bar
        /// is created.
        /// </summary>
        public bool ShouldFocusOnQuantity {
            get => this.shouldFocusOnQuantity;
            set {
                shouldFocusOnQuantity = value;
                this.RaisePropertyChanged(() => this.ShouldFocusOnQuantity);
            }
        }
        /// <summary>
        /// Assigned by the owning screen to its own submit command, so tapping this button runs the
        /// screen's validation and close logic.
        /// </summary>
        public IMvxCommand SubmitCommand { get; set; }

        /// <summary>
        /// Called by the view once focus has been taken. It clears the backing field directly, so
        /// no PropertyChanged is raised and a bound view keeps the last notified value until the
        /// property is set again.
        /// </summary>
        public void QuantityWasFocused() {
            shouldFocusOnQuantity = false;
        }
    }
}
