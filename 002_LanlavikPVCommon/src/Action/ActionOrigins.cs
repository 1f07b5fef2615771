namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Where an action was last changed by a user (stored as ActionOriginId): the desktop product (Pv) and the other
    /// origins the code names. The numbers are chosen here; 0 is the none read when no origin is stored.
    /// </summary>
    public enum ActionOrigins
    {
        None = 0,
        Pv = 1,
        // Where an action's last change came from (ActionDescription.LastUserModificationOrigin); numbers chosen.
        User = 2,
        Staff = 3,
        Import = 4,
        Manual = 5,
        Phone = 6,
        AdviceModel = 7,
        Pocket = 8,
        Unknown = 9
    }
}
