/*
 * Holds one entry of an order detail screen: a title, a kind from
 * OrderDetailViewModel.OrderDetailItemType and an arbitrary payload. Each setter stores the value
 * and raises a property-changed notification so bound views refresh.
 */
using System;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Order
{
    public class OrderDetailBaseItemViewModel : MvxViewModel
    {
        private string title;
        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
             
        private OrderDetailViewModel.OrderDetailItemType type;
        public OrderDetailViewModel.OrderDetailItemType Type
        {
            get => type;
            set
            {
                type = value;
                RaisePropertyChanged(() => Type);
            }
        }

        /// <summary>
        /// Typed as object, so readers must cast it to whatever type was stored.
        /// </summary>
        private object viewModel;
        public object ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                RaisePropertyChanged(() => ViewModel);
            }
        }
    }
}
