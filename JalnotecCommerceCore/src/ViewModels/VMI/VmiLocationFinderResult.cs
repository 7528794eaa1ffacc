/*
 * Holds one VmiLocationModel as a location finder result.
 */
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.VMI {
    public class VmiLocationFinderResult {
        /// <summary>
        /// Public field, null until assigned.
        /// </summary>
        public VmiLocationModel VmiLocation;
    }
}
