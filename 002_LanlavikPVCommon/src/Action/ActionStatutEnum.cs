namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// The action statuses as the action cost graph compares them with an action's ActionStatusId: a potential action
    /// (advised, not yet taken up: its id is the advised status of <see cref="ActionStatuses"/>) has no history of costs
    /// to be compared with.
    /// </summary>
    public enum ActionStatutEnum
    {
        Potentiel = 4
    }
}
