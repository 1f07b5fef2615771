using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Each dictionary is keyed by identifier and starts as null. Adding under an existing key
    /// throws, so callers need to replace entries by index or check the key first.
    /// </summary>
    public class GuidanceParameters
    {
        /// <summary>
        /// Géométrie de guidage
        /// </summary>
        public Dictionary<Guid, GuidanceGeometries> GuidanceGeometries { get; set; }
        /// <summary>
        /// Géométrie de guidage : lignes de reférences
        /// </summary>
        public Dictionary<Guid, PVMapObjectCollection> ReferenceLineGeometries { get; set; }
        /// <summary>
        /// Géométrie de guidage : points de guidages
        /// </summary>
        public Dictionary<Guid, PVMapObjectCollection> GuidancePointGeometries { get; set; }
    }
}
