// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.Capabilities: a WFS capabilities document.
namespace Lanlavik.IC.Core.Web.Wfs
{
    public class Capabilities
    {
        /// <summary>Null when the service lists no feature types.</summary>
        public FeatureTypeList FeatureTypeList { get; set; }
    }
}
