using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Common
{
    /// <summary>The answer of a streamed deletion: its violations and how many items it deleted.</summary>
    public class PVStreamResponse : StreamResponse
    {
        public int DeletedCount { get; set; }
    }
}
