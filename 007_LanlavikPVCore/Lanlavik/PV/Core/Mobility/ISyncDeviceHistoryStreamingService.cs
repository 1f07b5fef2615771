/*
 * Declares the sync device history streaming contract: two setters return ResponseBase,
 * GetSyncFile returns a SyncStreamResponse, and the JSON out calls return a StreamResponse.
 */
using Lanlavik.PV.Common.Mobility;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Contrat du service SyncDeviceHistoryStreamingService
    /// </summary>
    public interface ISyncDeviceHistoryStreamingService
    {
        ResponseBase SetSyncFile(SetSyncStreamParameters syncParameters);

        ResponseBase SetXmlFileIn(SetSyncStreamParameters syncParameters);

        SyncStreamResponse GetSyncFile(SyncStreamParameters syncParameters);

        StreamResponse GetJsonOut(GetJsonOutParameters parameters);

        StreamResponse AddJsonOut(AddJsonOutParameters parameters);
    }
}
