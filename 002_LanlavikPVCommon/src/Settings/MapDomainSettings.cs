using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Map settings of a domain (PV.MapDomainSettings): the spatial reference system its map objects are stored in.</summary>
    public class MapDomainSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public int SpatialRefSystemId { get; set; }
    }
}
