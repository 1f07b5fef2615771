namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// What actions are taken back into a fertilizing advice, and how: existing actions are kept (the advised copies
    /// are then hidden) or not. The numbers are chosen here.
    /// </summary>
    public enum RetakeActionData
    {
        /// <summary>The existing actions are kept; the advised copies made from them are not visible.</summary>
        KeepExistingAction = 1,

        /// <summary>Actions of an operation are converted to advised actions.</summary>
        Operation = 2,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        FertiBlock = 3,
        PreviousIntake = 4,
        RealizedIntake = 5
    }
}
