namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// How actions are deleted: the DAL removes every given action (DeleteActionsOnly, with the guidances they lead to
    /// for DeleteActionsAndCorrespondingGuidances) or turns the advised ones back to advised (ToAdvisedActionStatus);
    /// the other names say who asks for the delete (the screen, the sync, a farm or support delete, an import).
    /// </summary>
    public enum ActionDeleteMode
    {
        Standard,
        DeleteActionsOnly,
        DeleteActionsAndCorrespondingGuidances,
        ToAdvisedActionStatus,
        DeleteSupports,
        Sync,
        Entirety,
        ExCulture,
        Connection,
        ActionOperation,
        AdvisedOrActionOperation,
        DoNotDeleteGroup,
        All,
    }
}
