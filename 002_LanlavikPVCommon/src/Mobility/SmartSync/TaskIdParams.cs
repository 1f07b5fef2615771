using System;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Parameter of the mobility calls about a synchronisation task: the task run's id.</summary>
    public class TaskIdParams
    {
        public Guid TaskPVInstanceId { get; set; }
    }
}
