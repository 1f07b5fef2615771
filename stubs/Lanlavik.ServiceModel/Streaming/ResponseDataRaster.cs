// Stand-in for Lanlavik.ServiceModel.Streaming.ResponseDataRaster: the answer of a raster tile load, the tile's stream and the violations met.
namespace Lanlavik.ServiceModel.Streaming
{
    public class ResponseDataRaster : ResponseBase
    {
    }
}
