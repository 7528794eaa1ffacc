/*
 * Marker attribute with no members, applied to LinkerPreserve.
 */
using System;

namespace Jalnotec.Commerce.Core
{
    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }
    }
}
