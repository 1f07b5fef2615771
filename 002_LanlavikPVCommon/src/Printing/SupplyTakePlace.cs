namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Work sheet setting: where the supplies are taken; stored by name in the work sheet printing settings (no value is named by the code).</summary>
    public enum SupplyTakePlace
    {
    }
}
