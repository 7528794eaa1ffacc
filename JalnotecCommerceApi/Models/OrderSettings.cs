/*
 * Which order fields the order history shows, and whether past order items can be reordered.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Order history display rules.
    /// </summary>
    public class OrderSettings : BaseModel
    {
        /// <summary>
        /// The app copies these three flags onto the Order flags of the same names.
        /// </summary>
        public bool ShowWebOrderNumber { get; set; }

        public bool ShowPoNumber { get; set; }

        public bool ShowTermsCode { get; set; }

        public bool CanReorderItems { get; set; }
    }
}
