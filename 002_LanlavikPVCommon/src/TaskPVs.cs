namespace Lanlavik.PV.Common
{
    /// <summary>The PV tasks the code knows by id; each member's data value is the id of its PV.TaskPV row.</summary>
    public enum TaskPVs
    {
        /// <summary>The update of the referential data (the task id the task scheduling gives it).</summary>
        [Lanlavik.Data.EnumValueDescription("TaskPVs.REFERENTIAL_UPDATE", "D28DB1C7-F6C2-4452-8C4F-B30AFF72314A")]
        REFERENTIAL_UPDATE,
        /// <summary>The referential task a new domain duplicates: the referential update.</summary>
        Referentials = REFERENTIAL_UPDATE,
        /// <summary>The task of the consumption limits (ceilings) a new domain duplicates. The first commit gives no id for
        /// its PV.TaskPV row: this one is chosen.</summary>
        [Lanlavik.Data.EnumValueDescription("TaskPVs.CONSOS_LIMITES", "6F0E5C1A-2B7D-4C39-9A41-3D8E7B52C6F0")]
        ConsosLimites
    }
}
