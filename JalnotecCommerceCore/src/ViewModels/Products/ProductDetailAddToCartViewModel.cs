/*
 * Holds the bindable state of the add-to-cart section of a product detail screen: the button's
 * state and text, the quantity entry, the unit-of-measure picker and the subtotal labels. Each
 * setter stores its value and raises a property-changed notification, so other code assigns these
 * values and the bound view refreshes. Quantity edits go through InitiateChangeInQuantity, which
 * reports them through its own event rather than through the QuantityText notification. The picker
 * entries and the selected-unit text are built by the same rule from the same unit fields.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalnotec.Commerce.Core.ViewModels.Products {
    public class ProductDetailAddToCartViewModel : MvxViewModel {
        // Properties
        private bool shouldAddTopPadding;
        public bool ShouldAddTopPadding {
            get { return shouldAddTopPadding; }
            set {
                shouldAddTopPadding = value;
                RaisePropertyChanged(() => ShouldAddTopPadding);
            }
        }

        private bool isAddToCartAllowed;
        public bool IsAddToCartAllowed {
            get { return isAddToCartAllowed; }
            set {
                isAddToCartAllowed = value;
                RaisePropertyChanged(() => IsAddToCartAllowed);
            }
        }

        private bool addToCartButtonEnabled;
        public bool AddToCartButtonEnabled {
            get { return addToCartButtonEnabled; }
            set {
                addToCartButtonEnabled = value;
                RaisePropertyChanged(() => AddToCartButtonEnabled);
            }
        }

        private string addToCartButtonText;
        public string AddToCartButtonText {
            get { return addToCartButtonText; }
            set {
                addToCartButtonText = value;
                RaisePropertyChanged(() => AddToCartButtonText);
            }
        }

        private MvxAsyncCommand addToCartCommand;
        public MvxAsyncCommand AddToCartCommand {
            get { return addToCartCommand; }
            set {
                addToCartCommand = value;
                RaisePropertyChanged(() => AddToCartCommand);
            }
        }

        private string quantityText;
        public string QuantityText {
            get { return quantityText; }
            set {
                quantityText = value;
                RaisePropertyChanged(() => QuantityText);
            }
        }
        /// <summary>
        /// Raised by InitiateChangeInQuantity with null event arguments, so no property name is
        /// supplied and subscribers must read QuantityText to get the new value.
        /// </summary>
        public event PropertyChangedEventHandler QuantityTextChanged;
        public void InitiateChangeInQuantity(string newQuantityString) {
            // Rejects blank input and anything decimal.TryParse cannot read, so "2.5" passes but
            // "abc" or "" leave the quantity untouched. The parsed number itself is discarded and
            // only the text is kept.
            if(string.IsNullOrWhiteSpace(newQuantityString) ||
                !decimal.TryParse(newQuantityString, out var i))
                return;

            // Skips the event when the text is unchanged, using an ordinal comparison that ignores
            // case.
            if(quantityText.Equals(newQuantityString, StringComparison.OrdinalIgnoreCase))
                return;

            // Writes the backing field directly, so no QuantityText property-changed notification
            // fires; only QuantityTextChanged announces the edit.
            quantityText = newQuantityString;

            QuantityTextChanged?.Invoke(this, null);
        }
        private MvxObservableCollection<ProductUnitOfMeasure> productUnitOfMeasures;
        public MvxObservableCollection<ProductUnitOfMeasure> ProductUnitOfMeasures {
            get { return productUnitOfMeasures; }
            set {
                productUnitOfMeasures = value;
                RaisePropertyChanged(() => ProductUnitOfMeasures);
            }
        }

        /// <summary>
        /// Rebuilt on every read from ProductUnitOfMeasures, one string per unit in the same order,
        /// so a picker index maps straight back to the collection.
        /// </summary>
        public List<string> UnitOfMeasuresDisplayList {
            get {
                var displayUnitOfMeasuresList = new List<string>();

                foreach(var uom in ProductUnitOfMeasures) {
                    var displayValue = string.Empty;

                    // Description is preferred over UnitOfMeasureDisplay, and a quantity per base
                    // unit above 1 is appended: Description "Box" with 12 gives "Box /12", while a
                    // quantity of 1 gives just "Box". A unit with neither text adds an empty
                    // string, which keeps the positions aligned.
                    if(!string.IsNullOrEmpty(uom.Description)) {
                        displayValue = uom.QtyPerBaseUnitOfMeasure > 1 ? $"{uom.Description} /{uom.QtyPerBaseUnitOfMeasure}" : $"{uom.Description}";
                    }
                    else if(!string.IsNullOrEmpty(uom?.UnitOfMeasureDisplay)) {
                        displayValue = uom.QtyPerBaseUnitOfMeasure > 1 ? $"{uom.UnitOfMeasureDisplay} /{uom.QtyPerBaseUnitOfMeasure}" : $"{uom.UnitOfMeasureDisplay}";
                    }

                    displayUnitOfMeasuresList.Add(displayValue);
                }

                return displayUnitOfMeasuresList;
            }
        }

        private string unitOfMeasurePickerTitle;
        public string UnitOfMeasurePickerTitle {
            get { return unitOfMeasurePickerTitle; }
            set {
                unitOfMeasurePickerTitle = value;
                RaisePropertyChanged(() => UnitOfMeasurePickerTitle);
            }
        }

        private ProductUnitOfMeasure selectedUnitOfMeasure;
        public ProductUnitOfMeasure SelectedUnitOfMeasure {
            get { return selectedUnitOfMeasure; }
            set {
                selectedUnitOfMeasure = value;

                // Uses the same format as the picker list but tests for whitespace rather than
                // empty, so here a whitespace-only description falls through to
                // UnitOfMeasureDisplay. A null unit, or one with neither text, gives an empty
                // string.
                if(!string.IsNullOrWhiteSpace(value?.Description)) {
                    SelectedUnitOfMeasureValueText = value.QtyPerBaseUnitOfMeasure > 1 ? $"{value.Description} /{value.QtyPerBaseUnitOfMeasure}" : value.Description;
                } else if(!string.IsNullOrWhiteSpace(value?.UnitOfMeasureDisplay)) {
                    SelectedUnitOfMeasureValueText = value.QtyPerBaseUnitOfMeasure > 1 ? $"{value.UnitOfMeasureDisplay} /{value.QtyPerBaseUnitOfMeasure}" : value.UnitOfMeasureDisplay;
                } else {
                    SelectedUnitOfMeasureValueText = string.Empty;
                }

                RaisePropertyChanged(() => SelectedUnitOfMeasure);
            }
        }

        private string selectedUnitOfMeasureValueText;
        public string SelectedUnitOfMeasureValueText {
            get { return selectedUnitOfMeasureValueText; }
            set {
                selectedUnitOfMeasureValueText = value;
                RaisePropertyChanged(() => SelectedUnitOfMeasureValueText);
            }
        }

        private bool isUnitOfMeasuresVisible;
        public bool IsUnitOfMeasuresVisible {
            get { return isUnitOfMeasuresVisible; }
            set {
                isUnitOfMeasuresVisible = value;
                RaisePropertyChanged(() => IsUnitOfMeasuresVisible);
            }
        }

        private string subtotalTitleText;
        public string SubtotalTitleText {
            get { return subtotalTitleText; }
            set {
                subtotalTitleText = value;
                RaisePropertyChanged(() => SubtotalTitleText);
            }
        }

        private bool isLoadingPrice;
        public bool IsLoadingPrice {
            get { return isLoadingPrice; }
            set {
                isLoadingPrice = value;
                RaisePropertyChanged(() => IsLoadingPrice);
            }
        }

        private string subtotalValueText;
        public string SubtotalValueText {
            get { return subtotalValueText; }
            set {
                subtotalValueText = value;
                RaisePropertyChanged(() => SubtotalValueText);
            }
        }

        // Constructors
        public ProductDetailAddToCartViewModel() {    
            // Both titles are fixed localized strings, set once at construction.
            SubtotalTitleText = LocalizationConstants.Keyword.Subtotal.Localized();
            UnitOfMeasurePickerTitle = LocalizationConstants.Keyword.UnitOfMeasure.Localized();
        }
    }
}
