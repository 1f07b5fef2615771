// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.FeatureTypeList: the FeatureTypeList section of WFS capabilities.
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Web.Wfs
{
    public class FeatureTypeList
    {
        public List<FeatureType> FeatureTypes { get; set; } = new List<FeatureType>();
    }
}
