using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>Fixed ids the equipment cost prints filter by: a validated action is a realized one (ActionStatusId).</summary>
    public enum IntValues
    {
        ValidatedAction = ActionStatuses.Realized
    }
}
