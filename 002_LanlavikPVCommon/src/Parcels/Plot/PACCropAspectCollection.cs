/*
 * A named List of PACCropAspect; the second constructor copies the given items and throws on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class PACCropAspectCollection : List<PACCropAspect>
    {
        public PACCropAspectCollection()
        {
        }

        public PACCropAspectCollection(IEnumerable<PACCropAspect> items)
            : base(items)
        {
        }
    }
}
