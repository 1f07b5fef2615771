// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.FeatureType: a feature type a WFS service offers.
namespace Lanlavik.IC.Core.Web.Wfs
{
    public class FeatureType
    {
        /// <summary>The (usually prefixed) name to request the features by.</summary>
        public string Name { get; set; }

        public string Title { get; set; }

        public string Abstract { get; set; }
    }
}
