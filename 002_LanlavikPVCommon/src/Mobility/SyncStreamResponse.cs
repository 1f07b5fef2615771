using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// A synchronisation file of a device synchronisation, as read back.
    /// </summary>
    public class SyncStreamResponse : StreamResponse
    {
    }
}
