using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>Action statuses as the harvest and operation-detail loads bind them (the stored ActionStatusId).</summary>
    public enum EActionStatus
    {
        Realized = ActionStatus.Realized,
        Validated = ActionStatus.Validated
    }
}
