using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common
{
    /// <summary>Action statuses as the harvest movement print names them (the stored ActionStatusId).</summary>
    public enum ActionStatusKind
    {
        Done = ActionStatuses.Done
    }
}
