namespace Lanlavik.PV.Common.Rules.EquipmentPlanning
{
    /// <summary>
    /// Use of an equipment by the actions of a harvest year: total duration and total worked surface.
    /// </summary>
    public class EquipmentActionUse
    {
        public decimal TotalDuration { get; set; }

        public decimal TotalSurface { get; set; }
    }
}
