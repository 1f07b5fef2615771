using System.Collections.Generic;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// The guidances a device sent with the map objects of a guidance stream: read from the PC format with their map
    /// objects, then written with them by the map sync.
    /// </summary>
    public class SyncGuidanceMapStreamParameters : SyncStreamParameters
    {
        public List<GuidanceDescription> GuidanceDescriptions { get; set; }
    }
}
