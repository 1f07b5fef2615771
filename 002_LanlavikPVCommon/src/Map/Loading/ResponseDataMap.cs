using Lanlavik.Data;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Common.Map.Loading
{
    /// <summary>Answer of a load of map objects, a streamed answer: the stream of the objects (open on the database reader while it is read; disposing the answer closes it, which releases the reader and its connection), whether there is data, and the violations met.</summary>
    public class ResponseDataMap : StreamResponse
    {
        public ResponseDataMap()
        {
            Br = new BusinessResult();
        }

        public bool HasData { get; set; }
    }
}
