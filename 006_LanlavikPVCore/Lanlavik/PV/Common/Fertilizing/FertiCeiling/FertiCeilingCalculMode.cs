namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>How a fertilization ceiling is checked (PV_System.FertiCeilingCalculMode.Id, FertiCeiling.FertiCeilingCalculModeId;
    /// 0 is no mode): against the average dose of the plots it covers, or against each plot's total dose.</summary>
    public enum FertiCeilingCalculMode
    {
        None = 0,
        Average = 1,
        Total = 2,
    }
}
