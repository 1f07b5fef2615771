namespace Lanlavik.PV.Common.Action
{
    /// <summary>The ids of the action statuses (PV.Action.ActionStatusId) the export filters the actions on; numbers chosen.</summary>
    public enum ActionStatusId
    {
        Done = 1,
        Validated = 2,
        InProgress = 3
    }
}
