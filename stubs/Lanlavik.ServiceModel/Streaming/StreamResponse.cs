// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.StreamResponse: the answer of a streamed service call;
// disposing it closes its stream.
using System;

namespace Lanlavik.ServiceModel.Streaming
{
    public class StreamResponse : ResponseBase, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream?.Dispose();
            }
        }
    }
}
