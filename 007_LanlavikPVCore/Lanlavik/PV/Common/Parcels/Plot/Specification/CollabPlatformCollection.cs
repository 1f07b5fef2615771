/*
 * A List of CollabPlatform entries with no members of its own.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    public class CollabPlatformCollection : List<CollabPlatform>
    {
    }
}
