// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.StreamResponse: the answer of a streamed service call;
// disposing it closes its stream (as any ResponseBase).
namespace Lanlavik.ServiceModel.Streaming
{
    public class StreamResponse : ResponseBase
    {
    }
}
