// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.FeatureResponse: the answer of a GetFeature request.
namespace Lanlavik.IC.Core.Web.Wfs
{
    public class FeatureResponse
    {
        public FeatureResponse(WebResponseErrors status, string message, FeatureCollection featureCollection)
        {
            Status = status;
            Message = message;
            FeatureCollection = featureCollection ?? new FeatureCollection();
        }

        public WebResponseErrors Status { get; }

        public string Message { get; }

        public FeatureCollection FeatureCollection { get; }
    }
}
