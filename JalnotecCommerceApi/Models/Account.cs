/*
 * Holds the signed-in user's identity and contact fields as the server sends them, along with
 * BaseModel's extra properties and JSON clone.
 */
namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// The signed-in user's account.
    /// </summary>
    public class Account : BaseModel
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool IsSalesPerson { get; set; }
    }
}
