namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Work sheet setting: who provides the supplies; stored by name in the work sheet printing settings (no value is named by the code).</summary>
    public enum SupplyProvider
    {
    }
}
