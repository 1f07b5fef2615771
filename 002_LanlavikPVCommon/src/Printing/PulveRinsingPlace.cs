namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Work sheet setting: where the sprayer is rinsed; stored by name in the work sheet printing settings (no value is named by the code).</summary>
    public enum PulveRinsingPlace
    {
    }
}
