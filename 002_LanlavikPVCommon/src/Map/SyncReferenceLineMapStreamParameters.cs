using System.Collections.Generic;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// The reference lines a device sent with the map objects of a reference line stream: read from the PC format with
    /// their map objects, then checked and written with them by the map sync.
    /// </summary>
    public class SyncReferenceLineMapStreamParameters : SyncStreamParameters
    {
        public List<ReferenceLineDescription> ReferenceLineDescriptions { get; set; }
    }
}
