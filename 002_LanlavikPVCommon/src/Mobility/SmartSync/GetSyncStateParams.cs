using System;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Parameter of the synchronisation state call: the task run's id.</summary>
    public class GetSyncStateParams
    {
        public Guid TaskPVInstanceId { get; set; }
    }
}
