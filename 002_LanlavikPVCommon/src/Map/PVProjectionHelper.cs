using System;
using System.Linq;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>The stored projection of a spatial reference system's code (a map object's SrsId).</summary>
    public static class PVProjectionHelper
    {
        /// <summary>
        /// The projection whose code is the given SrsId (compared without regard to case); an SrsId no projection has
        /// throws, since its number is what gets stored.
        /// </summary>
        public static PVProjection GetProjection(this string srsId)
        {
            foreach (PVProjection projection in Enum.GetValues(typeof(PVProjection)).Cast<PVProjection>())
            {
                if (string.Equals(EnumHelper.GetDataValue(projection), srsId?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return projection;
                }
            }

            throw new ArgumentException("Unknown spatial reference system '" + srsId + "'.", nameof(srsId));
        }
    }
}
