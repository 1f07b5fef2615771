// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.FeatureCollection: the features a map service gave.
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Web.Wfs
{
    public class FeatureCollection
    {
        public List<Feature> Members { get; } = new List<Feature>();

        /// <summary>How many features the request matched on the service.</summary>
        public int NumberMatched { get; set; }

        /// <summary>How many features the service gave.</summary>
        public int NumberReturned { get; set; }
    }
}
