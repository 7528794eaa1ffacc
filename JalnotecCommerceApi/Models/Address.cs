/*
 * Holds a postal address and the contact on it, and BillTo inherits all of these fields; since it
 * derives from BaseModel, Clone copies it through JSON.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A postal address with its contact (the common part of bill-tos and ship-tos).
    /// </summary>
    public class Address : BaseModel
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CompanyName { get; set; }

        public string Attention { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string Address3 { get; set; }

        public string Address4 { get; set; }

        public string City { get; set; }

        public string PostalCode { get; set; }

        /// <summary>
        /// State and Country are nested objects rather than text, so the JSON copy made by Clone
        /// duplicates them too instead of sharing them.
        /// </summary>
        public State State { get; set; }

        public Country Country { get; set; }

        public string Phone { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }
    }
}
