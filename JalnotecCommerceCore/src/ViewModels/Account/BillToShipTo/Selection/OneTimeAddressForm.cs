namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.ViewModels.Checkout.Validators;

    /// <summary>
    /// The text cells of an address typed for one order only: a one-time ship-to, or the billing
    /// address of a card. Required fields carry the store's "is required" messages; a billing
    /// address also needs a valid e-mail address.
    /// </summary>
    public class OneTimeAddressForm
    {
        private readonly OneTimeAddressType type;

        private DefaultTextCellViewModel nameCell;
        private DefaultTextCellViewModel address1Cell;
        private DefaultTextCellViewModel address2Cell;
        private DefaultTextCellViewModel cityCell;
        private DefaultTextCellViewModel stateCell;
        private DefaultTextCellViewModel postalCodeCell;
        private DefaultTextCellViewModel countryCell;
        private DefaultTextCellViewModel phoneCell;
        private DefaultTextCellViewModel emailCell;

        public OneTimeAddressForm(OneTimeAddressType type)
        {
            this.type = type;
        }

        /// <summary>
        /// The cells in the order they are shown; empty until LoadAsync has run.
        /// </summary>
        public IList<object> Cells { get; private set; } = new List<object>();

        /// <summary>
        /// Builds the cells, filled from the given address (null for an empty form). The checks are
        /// attached after the values, so the form opens without error marks.
        /// </summary>
        public async Task LoadAsync(IWebsiteService websiteService, Address address)
        {
            // One name field; an address read back shows its first and last name together.
            var name = string.Join(" ", new[] { address?.FirstName, address?.LastName }).Trim();
            this.nameCell = CreateCell("Name", LocalizationConstants.Keyword.Name, string.IsNullOrEmpty(name) ? null : name,
                await websiteService.GetSiteMessage(SiteMessageConstants.NameAddressInfoNameRequired, SiteMessageConstants.DefaultValueAddressNameRequired));
            this.address1Cell = CreateCell("Address1", LocalizationConstants.Keyword.AddressOne, address?.Address1,
                await websiteService.GetSiteMessage(SiteMessageConstants.NameAddressInfoAddressOneRequired, SiteMessageConstants.DefaultValueAddressAddressOneRequired));
            this.address2Cell = CreateCell("Address2", LocalizationConstants.Keyword.AddressTwo, address?.Address2, null);
            this.cityCell = CreateCell("City", LocalizationConstants.Keyword.City, address?.City,
                await websiteService.GetSiteMessage(SiteMessageConstants.NameAddressInfoCityRequired, SiteMessageConstants.DefaultValueAddressCityRequired));
            this.stateCell = CreateCell("State", LocalizationConstants.Keyword.State, address?.State?.Abbreviation ?? address?.State?.Name,
                await websiteService.GetSiteMessage(SiteMessageConstants.NameAddressInfoStateRequired, SiteMessageConstants.DefaultValueAddressStateRequired));
            this.postalCodeCell = CreateCell("PostalCode", LocalizationConstants.Keyword.Zip, address?.PostalCode,
                await websiteService.GetSiteMessage(SiteMessageConstants.NameAddressInfoZipRequired, SiteMessageConstants.DefaultValueAddressZipRequired));
            this.countryCell = CreateCell("Country", LocalizationConstants.Keyword.Country, address?.Country?.Abbreviation ?? address?.Country?.Name,
                await websiteService.GetSiteMessage(SiteMessageConstants.NameAddressInfoCountryRequired, SiteMessageConstants.DefaultValueAddressCountryRequired));
            this.phoneCell = CreateCell("Phone", LocalizationConstants.Keyword.PhoneNumber, address?.Phone, null);
            this.phoneCell.KeyboardType = KeyboardType.NumbersAndPunctuation;
            this.emailCell = CreateCell("Email", LocalizationConstants.Keyword.EmailAddress, address?.Email, null);

            if (this.type == OneTimeAddressType.Billing)
            {
                this.emailCell.Validator = new EmailValidator();
                this.emailCell.DefaultErrorMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameAddressEmailInvalid, SiteMessageConstants.DefaultValueAddressEmailInvalid);
            }

            this.Cells = new List<object>
            {
                this.nameCell,
                this.address1Cell,
                this.address2Cell,
                this.cityCell,
                this.stateCell,
                this.postalCodeCell,
                this.countryCell,
                this.phoneCell,
                this.emailCell
            };
        }

        /// <summary>
        /// Marks every field that stops the address from being used and returns whether there is
        /// none.
        /// </summary>
        public bool Validate()
        {
            var isValid = true;
            foreach (var cell in this.Cells)
            {
                if (cell is DefaultTextCellViewModel textCell && textCell.Validator != null)
                {
                    textCell.ValidateValue();
                    isValid &= textCell.IsValid;
                }
            }

            return isValid;
        }

        /// <summary>
        /// A one-time ship-to is a new ShipTo, which checkout saves under the bill-to before the
        /// order is placed; a billing address is a BillTo without an id.
        /// </summary>
        public Address ToAddress()
        {
            Address address;
            if (this.type == OneTimeAddressType.Shipping)
            {
                address = new ShipTo { IsNew = true };
            }
            else
            {
                address = new BillTo();
            }

            // The last word of the name is taken as the last name, e.g. "Ann Lee Smith" gives
            // "Ann Lee" and "Smith"; a single word is the first name only.
            var name = this.nameCell.Value?.Trim() ?? string.Empty;
            var lastSpace = name.LastIndexOf(' ');
            address.FirstName = lastSpace > 0 ? name.Substring(0, lastSpace).Trim() : name;
            address.LastName = lastSpace > 0 ? name.Substring(lastSpace + 1) : string.Empty;
            address.Address1 = this.address1Cell.Value?.Trim();
            address.Address2 = this.address2Cell.Value?.Trim();
            address.City = this.cityCell.Value?.Trim();
            address.State = string.IsNullOrWhiteSpace(this.stateCell.Value) ? null : new State { Abbreviation = this.stateCell.Value.Trim() };
            address.PostalCode = this.postalCodeCell.Value?.Trim();
            address.Country = string.IsNullOrWhiteSpace(this.countryCell.Value) ? null : new Country { Abbreviation = this.countryCell.Value.Trim() };
            address.Phone = this.phoneCell.Value?.Trim();
            address.Email = this.emailCell.Value?.Trim();

            return address;
        }

        /// <summary>
        /// A required field gets the empty-value check and the given error text.
        /// </summary>
        private static DefaultTextCellViewModel CreateCell(string testLabel, string hint, string value, string requiredErrorMessage)
        {
            var cell = new DefaultTextCellViewModel
            {
                TestLabel = testLabel,
                Hint = hint.Localized(),
                Value = value
            };

            if (requiredErrorMessage != null)
            {
                cell.Validator = new EmptyValueValidator();
                cell.DefaultErrorMessage = requiredErrorMessage;
            }

            return cell;
        }
    }
}
