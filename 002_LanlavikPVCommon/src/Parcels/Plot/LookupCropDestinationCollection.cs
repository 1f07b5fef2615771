/*
 * A named List of LookupCropDestination; the second constructor copies the given items in order
 * and throws on a null sequence.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupCropDestinationCollection : List<LookupCropDestination>
    {
        public LookupCropDestinationCollection()
        {
        }

        public LookupCropDestinationCollection(IEnumerable<LookupCropDestination> items) : base(items)
        {
        }
    }
}
