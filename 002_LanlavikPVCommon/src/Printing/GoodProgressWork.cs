namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Work sheet setting: how the good progress of the work is ensured; stored by name in the work sheet printing settings (no value is named by the code).</summary>
    public enum GoodProgressWork
    {
    }
}
