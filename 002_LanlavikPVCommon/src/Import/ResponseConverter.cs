using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>The import/export converters loaded, as a stream of their rows, and the violations met.</summary>
    public class ResponseConverter : StreamResponse
    {
    }
}
