/*
 * Parameter object that holds one public VmiLocation field for the order list.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using static Jalnotec.Commerce.Core.Services.Constants.AnalyticsConstants;
using static Jalnotec.Commerce.Core.Services.Constants.LocalizationConstants;

namespace Jalnotec.Commerce.Core.ViewModels.Order
{
    public class OrderListParameter
    {
        /// <summary>
        /// This is a field, not a property, and it stays null unless set.
        /// </summary>
        public VmiLocationModel VmiLocation;
    }
}
