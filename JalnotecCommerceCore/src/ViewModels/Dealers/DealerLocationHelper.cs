/*
 * Maps a Dealer model onto a DealerLocationViewModel cell: Create builds a new cell with the map
 * service and fills it through Update, which can also refresh an existing cell.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Dealers
{
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;

	public static class DealerLocationHelper
    {
        public static DealerLocationViewModel CreateDealerLocationViewModel(IMapService mapService, Dealer dealer)
        {
            var result = new DealerLocationViewModel(mapService);
            UpdateDealerLocationViewModel(result, dealer);
            return result;
        }

        public static void UpdateDealerLocationViewModel(DealerLocationViewModel dealerLocationViewModel, Dealer dealer)
        {
            // A null dealer leaves the cell untouched, so Create then returns a cell holding only
            // its constructor defaults.
            if (dealer == null)
            {
                return;
            }

            dealerLocationViewModel.Dealer = dealer;
            dealerLocationViewModel.DealerName = dealer.Name;
            // Address2 is added after a comma only when it contains non-whitespace text; the
            // second line always reads "City, State PostalCode", even when parts are empty.
            dealerLocationViewModel.ThreeLinesViewModel.FirstLineValue = string.IsNullOrWhiteSpace(dealer.Address2) ? dealer.Address1 : $"{dealer.Address1}, {dealer.Address2}";
            dealerLocationViewModel.ThreeLinesViewModel.SecondLineValue = $"{dealer.City}, {dealer.State} {dealer.PostalCode}";
            dealerLocationViewModel.ThreeLinesViewModel.ThirdLineValue = dealer.Phone;
            // A distance of zero or less shows nothing. For example, 3.456 gives "3.46 " plus the
            // localized unit.
            dealerLocationViewModel.Distance = dealer.Distance > 0
                ? $"{dealer.Distance:0.00} {LocalizationConstants.Keyword.DistanceUnit.Localized()}"
                : string.Empty;
            // The dealer's HTML content is passed through unchanged as the hours text.
            dealerLocationViewModel.HourTextHtml = dealer.HtmlContent;
        }
    }
}
