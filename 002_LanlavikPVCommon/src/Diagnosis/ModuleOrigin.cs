namespace Lanlavik.PV.Common.Diagnosis
{
    /// <summary>
    /// The screen an action input was opened from, which tells the action's diagnosis which specification check setting
    /// applies (the phyto application form's or the fertilizing action form's). The numbers are chosen here.
    /// </summary>
    public enum ModuleOrigin
    {
        Plot = 1,
        Fertilizing = 2,
        EventOnPlot = 3,
        IpApplicationSprayingForm = 4,
        PvActionFertiForm = 5
    }
}
