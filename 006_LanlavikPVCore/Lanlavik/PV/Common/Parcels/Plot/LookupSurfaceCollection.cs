/*
 * An empty subclass of List<LookupSurface> that adds no members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupSurfaceCollection : List<LookupSurface>
    {
    }
}
