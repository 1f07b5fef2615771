using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>The country of a location as the PER loaders filter by it (PV_System.Country.ManagedCountryId).</summary>
    public static class Country
    {
        /// <summary>The managed countries by their stored id (those of <see cref="ManagedCountry"/>).</summary>
        public enum ManagedCountryEnum
        {
            France = ManagedCountry.France
        }
    }
}
