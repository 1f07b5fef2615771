using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>Action statuses as the farm-labour report binds them (the stored ActionStatusId): an executed action is a realized one.</summary>
    public enum ActivityStatus
    {
        Execute = ActionStatus.Realized
    }
}
