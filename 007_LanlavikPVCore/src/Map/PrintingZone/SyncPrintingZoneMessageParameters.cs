using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Manage sync exception for printing zone object
    /// </summary>
    public class SyncPrintingZoneMessageParameters : SyncMessageParameters
    {
    }
}
