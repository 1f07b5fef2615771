namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Work sheet setting: whether anti-drift nozzles are used; stored by name in the work sheet printing settings (no value is named by the code).</summary>
    public enum UsingAntiDriftNozzles
    {
    }
}
