namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Status of an action by its stored id (ActionStatusId), as the prints filter actions by it: the same numbers as
    /// <see cref="Lanlavik.PV.Common.Action.ActionStatuses"/>; done, completed and validated actions are the realized ones.
    /// </summary>
    public enum ActionStatus
    {
        Realized = 1,
        Planned = 2,
        /// <summary>Waiting for confirmation; its id is not in the first commit, the number is chosen here.</summary>
        ToBeConfirmed = 3,
        Completed = Realized,
        Done = Realized,
        Validated = Realized,
        Closed = Realized,
        ValidAction = Realized,
        Valid = Realized,
        /// <summary>Advised (recommended), the id of <see cref="Lanlavik.PV.Common.Action.ActionStatuses.Advised"/>.</summary>
        Advised = 4,
        /// <summary>An action under way (the crop dates read sowings and harvests in progress or completed): the id of
        /// <see cref="Lanlavik.PV.Common.Action.ActionStatuses.ONGOING"/>.</summary>
        InProgress = 16
    }
}
