namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// How dates are written in an import/export file. The names spell the pattern: DD/MM/YY the parts, a
    /// double underscore a dot (D_D__M_M__Y_Y is DD.MM.YY), Slash and Dash the separators.
    /// </summary>
    public enum FormatDate
    {
        /// <summary>No format chosen yet.</summary>
        Undefined = 0,
        DD_MM_YY,
        DD_MM_YYYY,
        MM_DD_YY,
        MM_DD_YYYY,
        YY_MM_DD,
        YYYY_MM_DD,
        D_D__M_M__Y_Y,
        D_D__M_M__Y_Y_Y_Y,
        M_M__D_D__Y_Y,
        M_M__D_D__Y_Y_Y_Y,
        Y_Y__M_M__D_D,
        Y_Y_Y_Y__M_M__D_D,
        /// <summary>YY-MM-DD.</summary>
        Y_Y__M_M__D_D_D,
        DDSlashMMSlashYYYY,
        MMSlashDDSlashYYYY,
        DDDashMMDashYYYY,
        MMDashDDDashYYYY,
        YYYYSlashMMSlashDD,
        YYYYDashMMDashDD,
        DDSlashMMSlashYY,
        MMSlashDDSlashYY,
        DDDashMMDashYY,
        MMDashDDDashYY,
        YYSlashMMSlashDD,
        MMddyyyy = 25,
        ddMMyyyy = 26
    }
}
