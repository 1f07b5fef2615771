namespace Lanlavik.PV.Common
{
    /// <summary>The PV tasks the code knows by id; each member's data value is the id of its PV.TaskPV row.</summary>
    public enum TaskPVs
    {
        /// <summary>The update of the referential data (the task id the task scheduling gives it).</summary>
        [Lanlavik.Data.EnumValueDescription("TaskPVs.REFERENTIAL_UPDATE", "D28DB1C7-F6C2-4452-8C4F-B30AFF72314A")]
        REFERENTIAL_UPDATE
    }
}
